using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Events
{
    /// <summary>
    /// Event service GetEventBrokers: the MQTT brokers of the device.
    /// </summary>
    public class OnvifGetEventBrokers : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tev:GetEventBrokers.
        /// </summary>
        [XmlRoot("GetEventBrokers", Namespace = EventServiceNamespace)]
        [XmlType("OnvifGetEventBrokersBody", Namespace = EventServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// The constructor is private, so instances come only from CreateObject or SendMessage.
        /// </summary>
        private OnvifGetEventBrokers(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetEventBrokersRequest, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetEventBrokers CreateObject(OnvifLogger logger, string rawstring)
        {
            // A request parsed from text carries no credentials. Null is returned when the body
            // cannot be read.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            return body == null ? null : new OnvifGetEventBrokers(null, body);
        }

        /// <summary>
        /// Send tev:GetEventBrokers to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetEventBrokersResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, int timeout = OnvifCamera.MessageTimeOut)
        {
            // The body is the bare operation element with no children.
            var request = new OnvifGetEventBrokers(credentials, new RequestBody());
            // The error code is discarded here.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            // A failed call and an unreadable answer both end as null.
            return OnvifGetEventBrokersResponse.CreateObject(logger, response);
        }
    }
}
