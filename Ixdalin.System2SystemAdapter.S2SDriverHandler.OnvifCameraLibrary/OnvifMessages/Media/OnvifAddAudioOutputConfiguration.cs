using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service AddAudioOutputConfiguration: add an audio output configuration to a profile.
    /// </summary>
    public class OnvifAddAudioOutputConfiguration : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:AddAudioOutputConfiguration.
        /// </summary>
        [XmlRoot("AddAudioOutputConfiguration", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifAddAudioOutputConfigurationBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the token of the media profile.
            /// </summary>
            public string ProfileToken { get; set; }

            /// <summary>
            /// Gets or sets the token of the configuration.
            /// </summary>
            public string ConfigurationToken { get; set; }
        }

        /// <summary>
        /// This constructor is private. CreateObject passes null credentials, and SendMessage
        /// passes the caller's credentials.
        /// </summary>
        private OnvifAddAudioOutputConfiguration(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.AddAudioOutputConfiguration, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifAddAudioOutputConfiguration CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A parsed request has no credentials to reuse.
            return body == null ? null : new OnvifAddAudioOutputConfiguration(null, body);
        }

        /// <summary>
        /// Send trt:AddAudioOutputConfiguration to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifAddAudioOutputConfigurationResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string profileToken, string configurationToken, out OnvifCommunicationError errorCode, int timeout = OnvifCamera.MessageTimeOut)
        {
            // profileToken comes first here, which is the opposite of the
            // AddAudioDecoderConfiguration sender.
            var request = new OnvifAddAudioOutputConfiguration(credentials, new RequestBody() { ProfileToken = profileToken, ConfigurationToken = configurationToken });
            // errorCode is set by the transport step alone, and the parse step below does not
            // change it.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out errorCode, timeout);
            // This operation has its own, empty answer type, so a non-null result is the only
            // success signal.
            return OnvifAddAudioOutputConfigurationResponse.CreateObject(logger, response);
        }
    }
}
