using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Answer to GetAnalyticsConfigurations.
    /// </summary>
    public class OnvifGetAnalyticsConfigurationResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tr2:GetAnalyticsConfigurationsResponse.
        /// </summary>
        [XmlRoot("GetAnalyticsConfigurationsResponse", Namespace = Media2ServiceNamespace)]
        [XmlType("OnvifGetAnalyticsConfigurationResponseBody", Namespace = Media2ServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the Configurations items.
            /// </summary>
            [XmlElement("Configurations", Namespace = Media2ServiceNamespace)]
            public List<TokenItem> Items { get; set; } = new List<TokenItem>();
        }

        /// <summary>
        /// An item that is known by its token.
        /// </summary>
        [XmlType("OnvifGetAnalyticsConfigurationResponseItem", Namespace = SchemaNamespace)]
        public class TokenItem
        {
        #pragma warning disable IDE1006
            /// <summary>
            /// Gets or sets the token.
            /// </summary>
            [XmlAttribute]
            public string token { get; set; }
        #pragma warning restore IDE1006
        }

        /// <summary>
        /// Configurations elements sit in the Media2 namespace, while TokenItem is typed in the
        /// schema namespace. Only the token attribute is read, and the rest of each configuration
        /// is dropped.
        /// </summary>
        private OnvifGetAnalyticsConfigurationResponse(ResponseBody body)
            : base(OnvifMessageType.GetAnalyticsConfigurationsResponse, null, body)
        {
        }

        /// <summary>
        /// Tokens builds a new list on every read, with one entry per item. The list is empty when
        /// no Configurations elements came back, and an item without a token attribute gives a null
        /// entry.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the tokens of the video analytics configurations.
        /// </summary>
        public List<string> Tokens => Response.Items.ConvertAll(item => item.token);

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetAnalyticsConfigurationResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            return body == null ? null : new OnvifGetAnalyticsConfigurationResponse(body);
        }
    }
}
