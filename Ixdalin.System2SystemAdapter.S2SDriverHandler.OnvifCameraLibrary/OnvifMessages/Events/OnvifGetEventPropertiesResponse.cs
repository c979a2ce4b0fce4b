using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Events
{
    /// <summary>
    /// Answer to GetEventProperties: the topics of the device's topic set, each with the description of its message.
    /// </summary>
    public class OnvifGetEventPropertiesResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tev:GetEventPropertiesResponse.
        /// </summary>
        [XmlRoot("GetEventPropertiesResponse", Namespace = EventServiceNamespace)]
        [XmlType("OnvifGetEventPropertiesResponseBody", Namespace = EventServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the topic set (wstop:TopicSet).
            /// </summary>
            [XmlElement(Namespace = WstopNamespace)]
            public TopicSetType TopicSet { get; set; }
        }

        /// <summary>
        /// This is the namespace of wstop:TopicSet. The topic roots below it are read as raw
        /// elements.
        /// </summary>
        private const string WstopNamespace = "http://docs.oasis-open.org/wsn/t-1";
        /// <summary>
        /// Roots in this namespace are always named with the prefix "tns1", whatever prefix the
        /// device declared.
        /// </summary>
        private const string OnvifTopicNamespace = "http://www.onvif.org/ver10/topics";

        /// <summary>
        /// wstop:TopicSet: a tree of topics.
        /// </summary>
        [XmlType("TopicSet", Namespace = WstopNamespace)]
        public class TopicSetType
        {
            /// <summary>
            /// Gets or sets the roots of the topic tree.
            /// </summary>
            [XmlAnyElement]
            public XmlElement[] Topics { get; set; }
        }

        /// <summary>
        /// tt:MessageDescription of a topic.
        /// </summary>
        [XmlType("MessageDescription", Namespace = SchemaNamespace)]
        public class MessageDescription
        {
            /// <summary>
            /// Gets or sets the description of the data items.
            /// </summary>
            public ItemListDescription Data { get; set; }
        }

        /// <summary>
        /// tt:ItemListDescription.
        /// </summary>
        [XmlType("ItemListDescription", Namespace = SchemaNamespace)]
        public class ItemListDescription
        {
            /// <summary>
            /// Gets or sets the (first) simple item.
            /// </summary>
            public SimpleItemDescriptionType SimpleItemDescription { get; set; }
        }

        /// <summary>
        /// tt:SimpleItemDescription: name and type (e.g. "xs:boolean") of an item.
        /// </summary>
        [XmlType("SimpleItemDescription", Namespace = SchemaNamespace)]
        public class SimpleItemDescriptionType
        {
            /// <summary>
            /// Gets or sets the name of the item.
            /// </summary>
            [XmlAttribute]
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the type of the item.
            /// </summary>
            [XmlAttribute]
            public string Type { get; set; }
        }

        private OnvifGetEventPropertiesResponse(ResponseBody body)
            : base(OnvifMessageType.GetEventPropertiesResponse, null, body)
        {
        }

        /// <summary>
        /// The cast holds because the only constructor passes a ResponseBody.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the topics, e.g. "tns1:VideoSource/MotionAlarm", each with the description of its message.
        /// The prefix of a topic is "tns1" for the ONVIF topic namespace and the device's own prefix otherwise.
        /// </summary>
        public Dictionary<string, MessageDescription> Topics
        {
            get
            {
                // Each get builds a new dictionary and walks the whole tree again.
                var topics = new Dictionary<string, MessageDescription>();
                // Without a topic set the result is an empty dictionary, never null.
                if (Response.TopicSet?.Topics != null)
                {
                    foreach (XmlElement root in Response.TopicSet.Topics)
                    {
                        // The prefix is fixed for ONVIF topics so that paths compare equal across
                        // devices, e.g. a root "ns2:VideoSource" in the ONVIF namespace becomes
                        // "tns1:VideoSource".
                        string prefix = root.NamespaceURI == OnvifTopicNamespace ? "tns1" : root.Prefix;
                        AddTopics(topics, root, prefix + ":" + root.LocalName);
                    }
                }
                return topics;
            }
        }

        private static void AddTopics(Dictionary<string, MessageDescription> topics, XmlElement topic, string path)
        {
            // Text, comment and other non-element nodes are skipped.
            foreach (XmlNode node in topic.ChildNodes)
            {
                if (node is XmlElement child)
                {
                    // tt:MessageDescription marks the current path as an event topic. Its sibling
                    // elements are still walked as subtopics.
                    if (child.LocalName == "MessageDescription" && child.NamespaceURI == SchemaNamespace)
                    {
                        // The indexer is used, so a path that occurs twice keeps the last
                        // description.
                        topics[path] = ReadMessageDescription(child);
                    }
                    else
                    {
                        // Child names are appended without prefix, e.g. "tns1:VideoSource" with
                        // child MotionAlarm gives "tns1:VideoSource/MotionAlarm". The recursion
                        // goes as deep as the tree.
                        AddTopics(topics, child, path + "/" + child.LocalName);
                    }
                }
            }
        }

        /// <summary>
        /// The serializer is cached because XmlSerializer constructors taking a root attribute
        /// build a new assembly on each call. Concurrent first calls may each build one, and the
        /// last one stays.
        /// </summary>
        private static XmlSerializer messageDescriptionSerializer;

        private static MessageDescription ReadMessageDescription(XmlElement element)
        {
            MessageDescription description = null;
            try
            {
                // The explicit root lets the element tt:MessageDescription be read as the root of
                // this type.
                var serializer = messageDescriptionSerializer ?? (messageDescriptionSerializer = new XmlSerializer(typeof(MessageDescription), new XmlRootAttribute("MessageDescription") { Namespace = SchemaNamespace }));
                // XmlNodeReader reads the element in place, so it is not written back to text.
                using (var reader = new XmlNodeReader(element))
                {
                    description = serializer.Deserialize(reader) as MessageDescription;
                }
            }
            catch (InvalidOperationException)
            {
            }
            // XmlSerializer reports bad content as InvalidOperationException. Such a topic is
            // still listed, with a null description.
            return description;
        }

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetEventPropertiesResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            // Null is returned when the body cannot be read.
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            return body == null ? null : new OnvifGetEventPropertiesResponse(body);
        }
    }
}
