using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Events
{
    /// <summary>
    /// Event service DeleteEventBroker: remove an MQTT broker from the device.
    /// </summary>
    public class OnvifDeleteEventBroker : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tev:DeleteEventBroker.
        /// </summary>
        [XmlRoot("DeleteEventBroker", Namespace = EventServiceNamespace)]
        [XmlType("OnvifDeleteEventBrokerBody", Namespace = EventServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the address of the broker.
            /// </summary>
            public string Address { get; set; }
        }

        /// <summary>
        /// The constructor is private, so instances come only from CreateObject or SendMessage.
        /// </summary>
        private OnvifDeleteEventBroker(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.DeleteEventBrokerRequest, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifDeleteEventBroker CreateObject(OnvifLogger logger, string rawstring)
        {
            // A request parsed from text carries no credentials. Null is returned when the body
            // cannot be read.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            return body == null ? null : new OnvifDeleteEventBroker(null, body);
        }

        /// <summary>
        /// Send tev:DeleteEventBroker to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string address, int timeout = OnvifCamera.MessageTimeOut)
        {
            // The broker to remove is named only by its address.
            var request = new OnvifDeleteEventBroker(credentials, new RequestBody() { Address = address });
            // The error code is discarded, so a failure reaches the caller only as null.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            // The generic OnvifResponse is built with the expected element name.
            return OnvifResponse.CreateObject(logger, OnvifMessageType.DeleteEventBrokerRequestResponse, "DeleteEventBrokerResponse", response);
        }
    }
}
