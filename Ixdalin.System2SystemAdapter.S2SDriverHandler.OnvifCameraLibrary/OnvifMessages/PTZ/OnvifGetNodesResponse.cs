using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// Answer to GetNodes.
    /// </summary>
    public class OnvifGetNodesResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:GetNodesResponse.
        /// </summary>
        [XmlRoot("GetNodesResponse", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifGetNodesResponseBody", Namespace = PtzServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the PTZNode items.
            /// </summary>
            [XmlElement("PTZNode", Namespace = PtzServiceNamespace)]
            public List<TokenItem> Items { get; set; } = new List<TokenItem>();
        }

        /// <summary>
        /// An item that is known by its token.
        /// </summary>
        [XmlType("OnvifGetNodesResponseItem", Namespace = SchemaNamespace)]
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
        /// Answers carry no credentials, so null is passed.
        /// </summary>
        private OnvifGetNodesResponse(ResponseBody body)
            : base(OnvifMessageType.GetNodesResponse, null, body)
        {
        }

        /// <summary>
        /// The cast holds because the only constructor takes a ResponseBody. Tokens builds a new
        /// list on each call, in the order of the PTZNode elements. A node without a token
        /// attribute gives a null entry, and no nodes gives an empty list.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the tokens of the PTZ nodes.
        /// </summary>
        public List<string> Tokens => Response.Items.ConvertAll(item => item.token);

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetNodesResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            // A null body from ReadBody yields null, so a response object always has a body.
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            return body == null ? null : new OnvifGetNodesResponse(body);
        }
    }
}
