using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Answer to GetAudioOutputConfigurations.
    /// </summary>
    public class OnvifGetAudioOutputConfigurationsResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetAudioOutputConfigurationsResponse.
        /// </summary>
        [XmlRoot("GetAudioOutputConfigurationsResponse", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetAudioOutputConfigurationsResponseBody", Namespace = MediaServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the configurations.
            /// </summary>
            [XmlElement("Configurations")]
            public List<AudioOutputConfiguration> Configurations { get; set; } = new List<AudioOutputConfiguration>();
        }

        /// <summary>
        /// tt:AudioOutputConfiguration.
        /// </summary>
        [XmlType("AudioOutputConfiguration", Namespace = SchemaNamespace)]
        public class AudioOutputConfiguration
        {
        #pragma warning disable IDE1006
            /// <summary>
            /// Gets or sets the token.
            /// </summary>
            [XmlAttribute]
            public string token { get; set; }
        #pragma warning restore IDE1006

            /// <summary>
            /// Gets or sets the send primacy (half duplex mode).
            /// </summary>
            public string SendPrimacy { get; set; }
        }

        /// <summary>
        /// Private, so only CreateObject builds this, always with a non-null body and no
        /// credentials.
        /// </summary>
        private OnvifGetAudioOutputConfigurationsResponse(ResponseBody body)
            : base(OnvifMessageType.GetAudioOutputConfigurationsResponse, null, body)
        {
        }

        /// <summary>
        /// The cast holds as long as Body is the ResponseBody handed to the constructor.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the configurations.
        /// </summary>
        public List<AudioOutputConfiguration> Configurations => Response.Configurations;

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetAudioOutputConfigurationsResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            // An answer without Configurations elements keeps the initial empty list, so callers
            // get an empty list rather than null.
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            // Null means the text could not be read as GetAudioOutputConfigurationsResponse.
            return body == null ? null : new OnvifGetAudioOutputConfigurationsResponse(body);
        }
    }
}
