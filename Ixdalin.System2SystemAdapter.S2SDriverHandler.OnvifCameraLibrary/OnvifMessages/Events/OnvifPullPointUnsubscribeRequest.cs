using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Events
{
    /// <summary>
    /// Subscription manager Unsubscribe: end a pull point subscription.
    /// </summary>
    public class OnvifPullPointUnsubscribeRequest : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element wsnt:Unsubscribe.
        /// </summary>
        [XmlRoot("Unsubscribe", Namespace = WsntNamespace)]
        [XmlType("OnvifPullPointUnsubscribeRequestBody", Namespace = WsntNamespace)]
        public class RequestBody
        {
        }

        private OnvifPullPointUnsubscribeRequest(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.PullPointUnsubscribeRequest, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifPullPointUnsubscribeRequest CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            return body == null ? null : new OnvifPullPointUnsubscribeRequest(null, body);
        }

        /// <summary>
        /// Send wsnt:Unsubscribe to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifPullPointUnsubscribeResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string subscriptionReferenceId, int timeout = OnvifCamera.MessageTimeOut)
        {
            var request = new OnvifPullPointUnsubscribeRequest(credentials, new RequestBody());
            request.AddressingTo = url;
            request.ReferenceParameters = subscriptionReferenceId;
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            return OnvifPullPointUnsubscribeResponse.CreateObject(logger, response);
        }
    }
}
