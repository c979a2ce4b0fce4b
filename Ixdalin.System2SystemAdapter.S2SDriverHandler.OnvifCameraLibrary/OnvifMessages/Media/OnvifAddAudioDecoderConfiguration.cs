using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service AddAudioDecoderConfiguration: add an audio decoder configuration to a profile.
    /// </summary>
    public class OnvifAddAudioDecoderConfiguration : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:AddAudioDecoderConfiguration.
        /// </summary>
        [XmlRoot("AddAudioDecoderConfiguration", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifAddAudioDecoderConfigurationBody", Namespace = MediaServiceNamespace)]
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
        private OnvifAddAudioDecoderConfiguration(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.AddAudioDecoderConfiguration, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifAddAudioDecoderConfiguration CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A request parsed from text gets no credentials.
            return body == null ? null : new OnvifAddAudioDecoderConfiguration(null, body);
        }

        /// <summary>
        /// Send trt:AddAudioDecoderConfiguration to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string configurationToken, string profileToken, out OnvifCommunicationError errorCode, int timeout = OnvifCamera.MessageTimeOut)
        {
            // configurationToken comes before profileToken here, which is the reverse of the
            // AddAudioOutputConfiguration sender. Positional callers must keep the two apart.
            var request = new OnvifAddAudioDecoderConfiguration(credentials, new RequestBody() { ProfileToken = profileToken, ConfigurationToken = configurationToken });
            // Unlike the event senders, this one hands the error code back to the caller.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out errorCode, timeout);
            // No dedicated answer class is used. The generic OnvifResponse gets the expected
            // element name, and that name must stay in step with the message type passed beside
            // it.
            return OnvifResponse.CreateObject(logger, OnvifMessageType.AddAudioDecoderConfigurationResponse, "AddAudioDecoderConfigurationResponse", response);
        }
    }
}
