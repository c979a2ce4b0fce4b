using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Answer to GetDigitalInputs.
    /// </summary>
    public class OnvifGetDigitalInputsResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tmd:GetDigitalInputsResponse.
        /// </summary>
        [XmlRoot("GetDigitalInputsResponse", Namespace = IOServiceNamespace)]
        [XmlType("OnvifGetDigitalInputsResponseBody", Namespace = IOServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the DigitalInputs items.
            /// </summary>
            [XmlElement("DigitalInputs", Namespace = IOServiceNamespace)]
            public List<TokenItem> Items { get; set; } = new List<TokenItem>();
        }

        /// <summary>
        /// An item that is known by its token.
        /// </summary>
        [XmlType("OnvifGetDigitalInputsResponseItem", Namespace = SchemaNamespace)]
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
        /// Only constructor, and it takes a ResponseBody, so the cast in Response always holds. No
        /// credentials are attached to an answer.
        /// </summary>
        private OnvifGetDigitalInputsResponse(ResponseBody body)
            : base(OnvifMessageType.GetDigitalInputsResponse, null, body)
        {
        }

        /// <summary>
        /// Items starts as an empty list, so an answer without DigitalInputs elements gives an
        /// empty token list, not null. An input without a token attribute gives a null entry. Order
        /// follows the document.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the tokens of the digital inputs.
        /// </summary>
        public List<string> DigitalInputs => Response.Items.ConvertAll(item => item.token);

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetDigitalInputsResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            // The answer is rejected only when the body cannot be read.
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            // Null body gives a null response.
            return body == null ? null : new OnvifGetDigitalInputsResponse(body);
        }
    }
}
