using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Answer to GetAudioOutputs.
    /// </summary>
    public class OnvifGetAudioOutputsResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetAudioOutputsResponse.
        /// </summary>
        [XmlRoot("GetAudioOutputsResponse", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetAudioOutputsResponseBody", Namespace = MediaServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the AudioOutputs items.
            /// </summary>
            [XmlElement("AudioOutputs", Namespace = MediaServiceNamespace)]
            public List<TokenItem> Items { get; set; } = new List<TokenItem>();
        }

        /// <summary>
        /// An item that is known by its token.
        /// </summary>
        [XmlType("OnvifGetAudioOutputsResponseItem", Namespace = SchemaNamespace)]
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
        /// Private, so only CreateObject builds this, always with a non-null body and no
        /// credentials.
        /// </summary>
        private OnvifGetAudioOutputsResponse(ResponseBody body)
            : base(OnvifMessageType.GetAudioOutputsResponse, null, body)
        {
        }

        /// <summary>
        /// Outputs builds a new list from these items on every read. It keeps duplicates and null
        /// tokens as they came, unlike the token maps of the other answers.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the tokens of the audio outputs.
        /// </summary>
        public List<string> Outputs => Response.Items.ConvertAll(item => item.token);

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetAudioOutputsResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            // AudioOutputs elements are matched in the media namespace given on the XmlElement,
            // not in the schema namespace of TokenItem. With none present, Outputs is empty.
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            return body == null ? null : new OnvifGetAudioOutputsResponse(body);
        }
    }
}
