using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Events
{
    /// <summary>
    /// Event service CreatePullPointSubscription: a pull point for the events of the device.
    /// </summary>
    public class OnvifCreatePullPointSubscriptionRequest : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tev:CreatePullPointSubscription.
        /// </summary>
        [XmlRoot("CreatePullPointSubscription", Namespace = EventServiceNamespace)]
        [XmlType("OnvifCreatePullPointSubscriptionRequestBody", Namespace = EventServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the time after which the subscription ends unless it is renewed (an xs:duration such as "PT60S").
            /// </summary>
            public string InitialTerminationTime { get; set; }
        }

        /// <summary>
        /// The constructor is private, so instances come only from CreateObject or SendMessage.
        /// </summary>
        private OnvifCreatePullPointSubscriptionRequest(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.CreatePullPointSubscriptionRequest, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifCreatePullPointSubscriptionRequest CreateObject(OnvifLogger logger, string rawstring)
        {
            // A request parsed from text carries no credentials. Null is returned when the body
            // cannot be read.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            return body == null ? null : new OnvifCreatePullPointSubscriptionRequest(null, body);
        }

        /// <summary>
        /// Send tev:CreatePullPointSubscription to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifCreatePullPointSubscriptionResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string initialTerminationTime, int timeout = OnvifCamera.MessageTimeOut)
        {
            // The duration is sent as given, e.g. "PT60S". A null value leaves
            // InitialTerminationTime out of the body.
            var request = new OnvifCreatePullPointSubscriptionRequest(credentials, new RequestBody() { InitialTerminationTime = initialTerminationTime });
            // The error code is discarded here.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            // A failed call and an unreadable answer both end as null.
            return OnvifCreatePullPointSubscriptionResponse.CreateObject(logger, response);
        }
    }
}
