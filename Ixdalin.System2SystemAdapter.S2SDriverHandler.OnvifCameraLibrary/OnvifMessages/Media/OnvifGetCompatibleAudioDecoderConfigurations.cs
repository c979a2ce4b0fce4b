using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service GetCompatibleAudioDecoderConfigurations: the audio decoder configurations that fit a profile.
    /// </summary>
    public class OnvifGetCompatibleAudioDecoderConfigurations : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetCompatibleAudioDecoderConfigurations.
        /// </summary>
        [XmlRoot("GetCompatibleAudioDecoderConfigurations", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetCompatibleAudioDecoderConfigurationsBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the token of the media profile.
            /// </summary>
            public string ProfileToken { get; set; }
        }

        /// <summary>
        /// Private, so instances come only from CreateObject, without credentials, or from
        /// SendMessage, with them.
        /// </summary>
        private OnvifGetCompatibleAudioDecoderConfigurations(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetCompatibleAudioDecoderConfigurations, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetCompatibleAudioDecoderConfigurations CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A request read from raw text has no credentials. An unreadable body gives null.
            return body == null ? null : new OnvifGetCompatibleAudioDecoderConfigurations(null, body);
        }

        /// <summary>
        /// Send trt:GetCompatibleAudioDecoderConfigurations to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetCompatibleAudioDecoderConfigurationsResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string profileToken, out OnvifCommunicationError errorCode, int timeout = OnvifCamera.MessageTimeOut)
        {
            // A null profileToken is written with no ProfileToken element at all, because
            // XmlSerializer leaves out null strings.
            var request = new OnvifGetCompatibleAudioDecoderConfigurations(credentials, new RequestBody() { ProfileToken = profileToken });
            // errorCode is whatever GetWebResponse reports. The answer is parsed regardless, so
            // null alone does not say which step failed.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out errorCode, timeout);
            return OnvifGetCompatibleAudioDecoderConfigurationsResponse.CreateObject(logger, response);
        }
    }
}
