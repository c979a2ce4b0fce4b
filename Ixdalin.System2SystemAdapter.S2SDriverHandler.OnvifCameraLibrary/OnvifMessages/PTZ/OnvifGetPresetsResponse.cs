using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// Answer to GetPresets.
    /// </summary>
    public class OnvifGetPresetsResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:GetPresetsResponse.
        /// </summary>
        [XmlRoot("GetPresetsResponse", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifGetPresetsResponseBody", Namespace = PtzServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the presets.
            /// </summary>
            [XmlElement("Preset")]
            public List<Preset> Presets { get; set; } = new List<Preset>();
        }

        /// <summary>
        /// tt:PTZPreset.
        /// </summary>
        [XmlType("PTZPreset", Namespace = SchemaNamespace)]
        public class Preset
        {
        #pragma warning disable IDE1006
            /// <summary>
            /// Gets or sets the token.
            /// </summary>
            [XmlAttribute]
            public string token { get; set; }
        #pragma warning restore IDE1006

            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            public string Name { get; set; }
        }

        /// <summary>
        /// Answers carry no credentials, so null is passed.
        /// </summary>
        private OnvifGetPresetsResponse(ResponseBody body)
            : base(OnvifMessageType.GetPresetsResponse, null, body)
        {
        }

        /// <summary>
        /// The cast holds because the only constructor takes a ResponseBody. Presets returns the
        /// body's own list, not a copy, so a caller's changes are seen by every later reader. No
        /// Preset elements give an empty list, and a missing name or token reads as null.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the presets.
        /// </summary>
        public List<Preset> Presets => Response.Presets;

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetPresetsResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            // A null body from ReadBody yields null, so a response object always has a body.
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            return body == null ? null : new OnvifGetPresetsResponse(body);
        }
    }
}
