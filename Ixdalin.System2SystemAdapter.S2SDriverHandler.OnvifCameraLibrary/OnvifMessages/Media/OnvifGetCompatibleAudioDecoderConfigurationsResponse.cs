using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Answer to GetCompatibleAudioDecoderConfigurations.
    /// </summary>
    public class OnvifGetCompatibleAudioDecoderConfigurationsResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetCompatibleAudioDecoderConfigurationsResponse.
        /// </summary>
        [XmlRoot("GetCompatibleAudioDecoderConfigurationsResponse", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetCompatibleAudioDecoderConfigurationsResponseBody", Namespace = MediaServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the configurations.
            /// </summary>
            [XmlElement("Configurations")]
            public List<AudioDecoderConfiguration> Configurations { get; set; } = new List<AudioDecoderConfiguration>();
        }

        /// <summary>
        /// tt:AudioDecoderConfiguration.
        /// </summary>
        [XmlType("AudioDecoderConfiguration", Namespace = SchemaNamespace)]
        public class AudioDecoderConfiguration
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
        private OnvifGetCompatibleAudioDecoderConfigurationsResponse(ResponseBody body)
            : base(OnvifMessageType.GetCompatibleAudioDecoderConfigurationsResponse, null, body)
        {
        }

        /// <summary>
        /// DecoderConfigurations returns this body's own list, so changes to it change this
        /// response.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the decoder configurations.
        /// </summary>
        public List<AudioDecoderConfiguration> DecoderConfigurations => Response.Configurations;

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetCompatibleAudioDecoderConfigurationsResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            // With no Configurations elements, the initial empty list remains instead of null.
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            return body == null ? null : new OnvifGetCompatibleAudioDecoderConfigurationsResponse(body);
        }
    }
}
