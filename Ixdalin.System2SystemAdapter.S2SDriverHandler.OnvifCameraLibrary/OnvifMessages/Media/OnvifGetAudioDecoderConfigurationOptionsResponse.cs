using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Answer to GetAudioDecoderConfigurationOptions.
    /// </summary>
    public class OnvifGetAudioDecoderConfigurationOptionsResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetAudioDecoderConfigurationOptionsResponse.
        /// </summary>
        [XmlRoot("GetAudioDecoderConfigurationOptionsResponse", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetAudioDecoderConfigurationOptionsResponseBody", Namespace = MediaServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the options.
            /// </summary>
            public DecoderOptions Options { get; set; }
        }

        /// <summary>
        /// tt:AudioDecoderConfigurationOptions.
        /// </summary>
        [XmlType("AudioDecoderConfigurationOptions", Namespace = SchemaNamespace)]
        public class DecoderOptions
        {
            /// <summary>
            /// Gets or sets the G.711 options.
            /// </summary>
            [XmlAnyElement("G711DecOptions", Namespace = SchemaNamespace)]
            public XmlElement G711DecOptions { get; set; }
        }

        /// <summary>
        /// XmlAnyElement keeps G711DecOptions as a raw XmlElement, so its children are not mapped.
        /// Callers read them from the element itself.
        /// </summary>
        private OnvifGetAudioDecoderConfigurationOptionsResponse(ResponseBody body)
            : base(OnvifMessageType.GetAudioDecoderConfigurationOptionsResponse, null, body)
        {
        }

        /// <summary>
        /// This cast holds because the private constructor accepts only a ResponseBody. G711Options
        /// is also null when the Options element is missing.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the G.711 decoding options; null if the configuration cannot decode G.711.
        /// </summary>
        public XmlElement G711Options => Response.Options?.G711DecOptions;

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetAudioDecoderConfigurationOptionsResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            // Returns null only on a parse failure. An answer without Options still yields an
            // instance.
            return body == null ? null : new OnvifGetAudioDecoderConfigurationOptionsResponse(body);
        }
    }
}
