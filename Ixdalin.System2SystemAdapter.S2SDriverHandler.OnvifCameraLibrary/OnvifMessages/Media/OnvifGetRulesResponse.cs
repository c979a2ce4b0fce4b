using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Answer to GetRules: the rules of a video analytics configuration.
    /// </summary>
    public class OnvifGetRulesResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tan:GetRulesResponse.
        /// </summary>
        [XmlRoot("GetRulesResponse", Namespace = AnalyticsServiceNamespace)]
        [XmlType("OnvifGetRulesResponseBody", Namespace = AnalyticsServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the rules.
            /// </summary>
            [XmlElement("Rule")]
            public List<Rule> Rules { get; set; } = new List<Rule>();
        }

        /// <summary>
        /// tt:Config.
        /// </summary>
        [XmlType("Config", Namespace = SchemaNamespace)]
        public class Rule
        {
            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            [XmlAttribute]
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the type.
            /// </summary>
            [XmlAttribute]
            public string Type { get; set; }
        }

        /// <summary>
        /// Private, so only CreateObject builds this, always with a non-null body and no
        /// credentials.
        /// </summary>
        private OnvifGetRulesResponse(ResponseBody body)
            : base(OnvifMessageType.GetRulesResponse, null, body)
        {
        }

        /// <summary>
        /// The cast holds as long as Body is the ResponseBody handed to the constructor.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the rule types by the names of the rules.
        /// </summary>
        public Dictionary<string, string> RuleNames
        {
            get
            {
                // A new dictionary is built on every read. Name and Type are read from attributes
                // of each Rule element.
                var names = new Dictionary<string, string>();
                foreach (Rule rule in Response.Rules)
                {
                    // Rules without a Name are skipped. A null key would make the dictionary
                    // throw.
                    if (!string.IsNullOrEmpty(rule.Name))
                    {
                        // A repeated name keeps the last type: rules R and R of types X then Y
                        // give {R: Y}. A rule without a Type attribute maps to null.
                        names[rule.Name] = rule.Type;
                    }
                }
                return names;
            }
        }

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetRulesResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            return body == null ? null : new OnvifGetRulesResponse(body);
        }
    }
}
