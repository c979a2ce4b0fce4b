using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.DataTypes
{
    /// <summary>
    /// One notification of a pull point (wsnt:NotificationMessage): its topic and the ONVIF event message
    /// with its source and data items.
    /// </summary>
    [XmlType("NotificationMessage", Namespace = WsntNamespace)]
    public class OnvifNotificationMessage
    {
        /// <summary>
        /// The element names come from the property names (Topic, Message, Data); the XmlType names
        /// below only identify the types to the serializer.
        /// </summary>
        private const string WsntNamespace = "http://docs.oasis-open.org/wsn/b-2";
        /// <summary>
        /// Namespace of tt:Message, tt:Source, tt:Data and tt:SimpleItem. Source reads the
        /// SimpleItem children of tt:Source into a list; when tt:Source is missing the list stays
        /// null.
        /// </summary>
        private const string SchemaNamespace = "http://www.onvif.org/ver10/schema";

        /// <summary>
        /// Gets or sets the topic of the notification.
        /// </summary>
        [XmlElement(Namespace = WsntNamespace)]
        public TopicExpression Topic { get; set; }

        /// <summary>
        /// Gets or sets the message holder of the notification.
        /// </summary>
        [XmlElement(Namespace = WsntNamespace)]
        public NotificationMessageHolder Message { get; set; }

        /// <summary>
        /// The topic (wsnt:Topic), e.g. "tns1:VideoSource/MotionAlarm".
        /// </summary>
        [XmlType("NotificationTopicExpression", Namespace = WsntNamespace)]
        public class TopicExpression
        {
            /// <summary>
            /// Backing field so the setter can trim.
            /// </summary>
            private string m_value;

            /// <summary>
            /// Gets or sets the dialect of the topic expression.
            /// </summary>
            [XmlAttribute]
            public string Dialect { get; set; }

            /// <summary>
            /// Gets or sets the topic, without surrounding white space.
            /// </summary>
            [XmlText]
            public string Value
            {
                get { return m_value; }
                // Topic text may carry white space or line breaks around it; trimming lets it
                // match the topic constants exactly. Null stays null.
                set { m_value = value?.Trim(); }
            }
        }

        /// <summary>
        /// The wsnt:Message element that holds the ONVIF message.
        /// </summary>
        [XmlType("NotificationMessageHolder", Namespace = WsntNamespace)]
        public class NotificationMessageHolder
        {
            /// <summary>
            /// Gets or sets the ONVIF event message (tt:Message).
            /// </summary>
            [XmlElement(Namespace = SchemaNamespace)]
            public EventMessage Message { get; set; }
        }

        /// <summary>
        /// The ONVIF event message (tt:Message).
        /// </summary>
        [XmlType("NotificationEventMessage", Namespace = SchemaNamespace)]
        public class EventMessage
        {
            /// <summary>
            /// Gets or sets the time of the event.
            /// </summary>
            [XmlAttribute]
            public string UtcTime { get; set; }

            /// <summary>
            /// Gets or sets the property operation (Initialized, Changed, Deleted).
            /// </summary>
            [XmlAttribute]
            public string PropertyOperation { get; set; }

            /// <summary>
            /// Gets or sets the items that tell the source of the event.
            /// </summary>
            [XmlArray(Namespace = SchemaNamespace)]
            [XmlArrayItem("SimpleItem", Namespace = SchemaNamespace)]
            public List<OnvifSimpleItem> Source { get; set; }

            /// <summary>
            /// Gets or sets the data of the event.
            /// </summary>
            [XmlElement(Namespace = SchemaNamespace)]
            public EventData Data { get; set; }
        }

        /// <summary>
        /// The data of an event message (tt:Data).
        /// </summary>
        [XmlType("NotificationEventData", Namespace = SchemaNamespace)]
        public class EventData
        {
            /// <summary>
            /// Gets or sets the data item.
            /// </summary>
            [XmlElement(Namespace = SchemaNamespace)]
            public OnvifSimpleItem SimpleItem { get; set; }
        }
    }
}
