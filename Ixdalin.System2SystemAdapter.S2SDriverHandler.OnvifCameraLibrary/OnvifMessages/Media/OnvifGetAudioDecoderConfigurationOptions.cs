using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service GetAudioDecoderConfigurationOptions: the decoding options of an audio decoder configuration.
    /// </summary>
    public class OnvifGetAudioDecoderConfigurationOptions : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetAudioDecoderConfigurationOptions.
        /// </summary>
        [XmlRoot("GetAudioDecoderConfigurationOptions", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetAudioDecoderConfigurationOptionsBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the token of the configuration.
            /// </summary>
            public string ConfigurationToken { get; set; }

            /// <summary>
            /// Gets or sets the token of the media profile.
            /// </summary>
            public string ProfileToken { get; set; }
        }

        /// <summary>
        /// This constructor is private. CreateObject passes null credentials, and SendMessage
        /// passes the caller's credentials.
        /// </summary>
        private OnvifGetAudioDecoderConfigurationOptions(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetAudioDecoderConfigurationOptions, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetAudioDecoderConfigurationOptions CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A parsed request gets no credentials.
            return body == null ? null : new OnvifGetAudioDecoderConfigurationOptions(null, body);
        }

        /// <summary>
        /// Send trt:GetAudioDecoderConfigurationOptions to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetAudioDecoderConfigurationOptionsResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string configurationToken, string profileToken, out OnvifCommunicationError errorCode, int timeout = OnvifCamera.MessageTimeOut)
        {
            // The arguments follow the body order: configurationToken, then profileToken. Neither
            // Add sender uses this order.
            var request = new OnvifGetAudioDecoderConfigurationOptions(credentials, new RequestBody() { ConfigurationToken = configurationToken, ProfileToken = profileToken });
            // errorCode is set by this transport call only, and the parse step below leaves it as
            // it is.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out errorCode, timeout);
            // Returns null when the exchange fails or the answer does not parse.
            return OnvifGetAudioDecoderConfigurationOptionsResponse.CreateObject(logger, response);
        }
    }
}
