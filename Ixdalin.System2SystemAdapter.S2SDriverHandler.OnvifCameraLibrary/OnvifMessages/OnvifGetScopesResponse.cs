using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Answer to GetScopes.
    /// </summary>
    public class OnvifGetScopesResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tds:GetScopesResponse.
        /// </summary>
        [XmlRoot("GetScopesResponse", Namespace = DeviceServiceNamespace)]
        [XmlType("OnvifGetScopesResponseBody", Namespace = DeviceServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the scopes.
            /// </summary>
            [XmlElement("Scopes")]
            public List<Scope> ScopeList { get; set; } = new List<Scope>();
        }

        /// <summary>
        /// tt:Scope.
        /// </summary>
        [XmlType("Scope", Namespace = SchemaNamespace)]
        public class Scope
        {
            /// <summary>
            /// Gets or sets the scope item (an uri).
            /// </summary>
            public string ScopeItem { get; set; }
        }

        /// <summary>
        /// Only constructor, and it takes a ResponseBody, so the cast in Response always holds.
        /// </summary>
        private OnvifGetScopesResponse(ResponseBody body)
            : base(OnvifMessageType.GetScopesResponse, null, body)
        {
        }

        /// <summary>
        /// ScopeList starts empty, so no Scopes elements gives an empty list. A Scopes element
        /// without ScopeItem gives a null entry. Duplicates are kept as sent.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the scope items.
        /// </summary>
        public List<string> Scopes => Response.ScopeList.ConvertAll(scope => scope.ScopeItem);

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetScopesResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            // The answer is rejected only when the body cannot be read.
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            // Null body gives a null response.
            return body == null ? null : new OnvifGetScopesResponse(body);
        }
    }
}
