using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Events
{
    /// <summary>
    /// Answer to GetEventBrokers: the MQTT brokers of the device.
    /// </summary>
    public class OnvifGetEventBrokersResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tev:GetEventBrokersResponse.
        /// </summary>
        [XmlRoot("GetEventBrokersResponse", Namespace = EventServiceNamespace)]
        [XmlType("OnvifGetEventBrokersResponseBody", Namespace = EventServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the brokers.
            /// </summary>
            [XmlElement("EventBroker")]
            public List<EventBrokerConfig> EventBrokers { get; set; } = new List<EventBrokerConfig>();
        }

        /// <summary>
        /// tt:EventBrokerConfig.
        /// </summary>
        [XmlType("EventBrokerConfig", Namespace = SchemaNamespace)]
        public class EventBrokerConfig
        {
            public string Address { get; set; }

            public string TopicPrefix { get; set; }

            /// <summary>
            /// This type reads no password, so none is kept from the device's answer.
            /// </summary>
            public string UserName { get; set; }

            /// <summary>
            /// A QoS outside 0 to 255, or one that is not a number, cannot be read into a byte, and
            /// reading the answer fails.
            /// </summary>
            public byte QoS { get; set; }

            /// <summary>
            /// Status is kept as the device's text and is not checked.
            /// </summary>
            public string Status { get; set; }
        }

        private OnvifGetEventBrokersResponse(ResponseBody body)
            : base(OnvifMessageType.GetEventBrokersRequestResponse, null, body)
        {
        }

        /// <summary>
        /// The cast holds because the only constructor passes a ResponseBody.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the brokers.
        /// </summary>
        public List<OnvifMqttBroker> Brokers => Response.EventBrokers.ConvertAll(broker => new OnvifMqttBroker()
        {
            Address = broker.Address,
            TopicPrefix = broker.TopicPrefix,
            UserName = broker.UserName,
            Status = broker.Status,
            QoS = broker.QoS
        });

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetEventBrokersResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            // Null is returned when the body cannot be read.
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            return body == null ? null : new OnvifGetEventBrokersResponse(body);
        }
    }
}
