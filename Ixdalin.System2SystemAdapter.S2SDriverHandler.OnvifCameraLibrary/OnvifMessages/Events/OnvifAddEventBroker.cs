using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Events
{
    /// <summary>
    /// Event service AddEventBroker: let the device publish its events to an MQTT broker.
    /// </summary>
    public class OnvifAddEventBroker : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tev:AddEventBroker.
        /// </summary>
        [XmlRoot("AddEventBroker", Namespace = EventServiceNamespace)]
        [XmlType("OnvifAddEventBrokerBody", Namespace = EventServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the broker.
            /// </summary>
            public EventBrokerConfig EventBroker { get; set; }
        }

        /// <summary>
        /// The broker (tt:EventBrokerConfig).
        /// </summary>
        [XmlType("EventBrokerConfig", Namespace = SchemaNamespace)]
        public class EventBrokerConfig
        {
            /// <summary>
            /// Gets or sets the address of the broker.
            /// </summary>
            public string Address { get; set; }

            /// <summary>
            /// Gets or sets the prefix of the topics.
            /// </summary>
            public string TopicPrefix { get; set; }

            /// <summary>
            /// Gets or sets the user name.
            /// </summary>
            public string UserName { get; set; }

            /// <summary>
            /// Gets or sets the password.
            /// </summary>
            public string Password { get; set; }
        }

        /// <summary>
        /// The constructor is private, so instances come only from CreateObject or SendMessage.
        /// </summary>
        private OnvifAddEventBroker(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.AddEventBrokerRequest, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifAddEventBroker CreateObject(OnvifLogger logger, string rawstring)
        {
            // A request parsed from text carries no credentials. Null is returned when the body
            // cannot be read.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            return body == null ? null : new OnvifAddEventBroker(null, body);
        }

        /// <summary>
        /// Send tev:AddEventBroker to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string address, string topicPrefix, string userName, string password, int timeout = OnvifCamera.MessageTimeOut)
        {
            // The four values go into tt:EventBrokerConfig unchanged. A null value leaves its
            // element out of the body, because XmlSerializer skips null members.
            var request = new OnvifAddEventBroker(credentials, new RequestBody() { EventBroker = new EventBrokerConfig() { Address = address, TopicPrefix = topicPrefix, UserName = userName, Password = password } });
            // The error code is discarded. A failed call and an unreadable answer both reach the
            // caller only as null.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            // No dedicated response type is used. The generic OnvifResponse is built with the
            // expected element name.
            return OnvifResponse.CreateObject(logger, OnvifMessageType.AddEventBrokerRequestResponse, "AddEventBrokerResponse", response);
        }
    }
}
