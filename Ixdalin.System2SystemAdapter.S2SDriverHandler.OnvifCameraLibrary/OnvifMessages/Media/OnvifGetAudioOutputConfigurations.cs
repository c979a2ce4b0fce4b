using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service GetAudioOutputConfigurations: the audio output configurations.
    /// </summary>
    public class OnvifGetAudioOutputConfigurations : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetAudioOutputConfigurations.
        /// </summary>
        [XmlRoot("GetAudioOutputConfigurations", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetAudioOutputConfigurationsBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private, so instances come only from CreateObject, with no credentials, or from
        /// SendMessage, with the caller's credentials.
        /// </summary>
        private OnvifGetAudioOutputConfigurations(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetAudioOutputConfigurations, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetAudioOutputConfigurations CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A request read from raw text carries no credentials. A failed read gives null rather
            // than an object with no body.
            return body == null ? null : new OnvifGetAudioOutputConfigurations(null, body);
        }

        /// <summary>
        /// Send trt:GetAudioOutputConfigurations to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetAudioOutputConfigurationsResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, out OnvifCommunicationError errorCode, int timeout = OnvifCamera.MessageTimeOut)
        {
            var request = new OnvifGetAudioOutputConfigurations(credentials, new RequestBody());
            // errorCode is whatever GetWebResponse reports. The answer text is parsed even then,
            // so a null result alone does not tell a send failure from an unreadable answer.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out errorCode, timeout);
            return OnvifGetAudioOutputConfigurationsResponse.CreateObject(logger, response);
        }
    }
}
