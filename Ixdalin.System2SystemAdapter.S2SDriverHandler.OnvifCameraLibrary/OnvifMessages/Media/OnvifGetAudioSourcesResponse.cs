using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Answer to GetAudioSources.
    /// </summary>
    public class OnvifGetAudioSourcesResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetAudioSourcesResponse.
        /// </summary>
        [XmlRoot("GetAudioSourcesResponse", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetAudioSourcesResponseBody", Namespace = MediaServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the audio sources.
            /// </summary>
            [XmlElement("AudioSources")]
            public List<AudioSource> AudioSources { get; set; } = new List<AudioSource>();
        }

        /// <summary>
        /// tt:AudioSource.
        /// </summary>
        [XmlType("AudioSource", Namespace = SchemaNamespace)]
        public class AudioSource
        {
        #pragma warning disable IDE1006
            /// <summary>
            /// Gets or sets the token.
            /// </summary>
            [XmlAttribute]
            public string token { get; set; }
        #pragma warning restore IDE1006

            /// <summary>
            /// Gets or sets the number of channels.
            /// </summary>
            public int Channels { get; set; }
        }

        /// <summary>
        /// Private, so only CreateObject builds this, always with a non-null body and no
        /// credentials.
        /// </summary>
        private OnvifGetAudioSourcesResponse(ResponseBody body)
            : base(OnvifMessageType.GetAudioSourcesResponse, null, body)
        {
        }

        /// <summary>
        /// The cast holds as long as Body is the ResponseBody handed to the constructor.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the number of channels of each audio source by its token.
        /// </summary>
        public Dictionary<string, int> AudioChannels
        {
            get
            {
                // A new dictionary is built on every read. Changing it leaves the parsed sources
                // untouched.
                var channels = new Dictionary<string, int>();
                foreach (AudioSource source in Response.AudioSources)
                {
                    // Sources without a token are left out. A null key would make the dictionary
                    // throw, and an empty one names no source.
                    if (!string.IsNullOrEmpty(source.token))
                    {
                        // A repeated token keeps the last value: tokens A and A with 1 and 2
                        // channels give {A: 2}. A source without a Channels element reads as 0.
                        channels[source.token] = source.Channels;
                    }
                }
                return channels;
            }
        }

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetAudioSourcesResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            return body == null ? null : new OnvifGetAudioSourcesResponse(body);
        }
    }
}
