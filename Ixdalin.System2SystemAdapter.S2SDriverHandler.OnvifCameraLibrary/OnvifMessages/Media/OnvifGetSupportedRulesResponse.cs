using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Answer to GetSupportedRules: the rule types with the type of their data.
    /// </summary>
    public class OnvifGetSupportedRulesResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tan:GetSupportedRulesResponse.
        /// </summary>
        [XmlRoot("GetSupportedRulesResponse", Namespace = AnalyticsServiceNamespace)]
        [XmlType("OnvifGetSupportedRulesResponseBody", Namespace = AnalyticsServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the supported rules.
            /// </summary>
            public SupportedRulesType SupportedRules { get; set; }
        }

        /// <summary>
        /// A supported rule: its name (the rule type) and the type of its data without the prefix (e.g. "boolean").
        /// </summary>
        public class SupportedRule
        {
            /// <summary>
            /// Built only from a parsed RuleDescription. It copies the values, so later changes to
            /// the description do not reach it.
            /// </summary>
            internal SupportedRule(RuleDescription description)
            {
                Name = description.Name;
                // If any of Messages, Data or SimpleItemDescription is missing, type is null, and
                // DataType stays null too.
                string type = description.Messages?.Data?.SimpleItemDescription?.Type;
                // Only the text before the first colon is dropped: "xs:boolean" gives "boolean"
                // and "a:b:c" gives "b:c". With no colon, IndexOf returns -1, so Substring(0)
                // keeps the whole text.
                DataType = type == null ? null : type.Substring(type.IndexOf(':') + 1);
            }

            /// <summary>
            /// Gets the name of the rule type.
            /// </summary>
            public string Name { get; }

            /// <summary>
            /// Gets the type of the data of the rule's messages.
            /// </summary>
            public string DataType { get; }
        }

        /// <summary>
        /// tt:SupportedRules.
        /// </summary>
        [XmlType("SupportedRules", Namespace = SchemaNamespace)]
        public class SupportedRulesType
        {
            /// <summary>
            /// Gets or sets the descriptions.
            /// </summary>
            [XmlElement("RuleDescription")]
            public List<RuleDescription> RuleDescriptions { get; set; } = new List<RuleDescription>();
        }

        /// <summary>
        /// tt:ConfigDescription.
        /// </summary>
        [XmlType("ConfigDescription", Namespace = SchemaNamespace)]
        public class RuleDescription
        {
            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            [XmlAttribute]
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the (first) message description.
            /// </summary>
            public Events.OnvifGetEventPropertiesResponse.MessageDescription Messages { get; set; }
        }

        /// <summary>
        /// Private, so CreateObject is the only way in and Body is always a ResponseBody.
        /// </summary>
        private OnvifGetSupportedRulesResponse(ResponseBody body)
            : base(OnvifMessageType.GetSupportedRulesResponse, null, body)
        {
        }

        /// <summary>
        /// The cast relies on the private constructor. SupportedRules builds a new list on every
        /// get, and a missing SupportedRules element gives an empty list, not null.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the supported rules.
        /// </summary>
        public List<SupportedRule> SupportedRules => (Response.SupportedRules?.RuleDescriptions ?? new List<RuleDescription>()).ConvertAll(description => new SupportedRule(description));

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetSupportedRulesResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            // Null when the answer does not parse.
            return body == null ? null : new OnvifGetSupportedRulesResponse(body);
        }
    }
}
