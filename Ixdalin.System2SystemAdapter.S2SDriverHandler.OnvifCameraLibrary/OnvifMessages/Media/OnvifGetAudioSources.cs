using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service GetAudioSources: the audio sources of the device.
    /// </summary>
    public class OnvifGetAudioSources : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetAudioSources.
        /// </summary>
        [XmlRoot("GetAudioSources", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetAudioSourcesBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private, so instances come only from CreateObject, without credentials, or from
        /// SendMessage, with them.
        /// </summary>
        private OnvifGetAudioSources(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetAudioSources, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetAudioSources CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A request read from raw text has no credentials. An unreadable body gives null.
            return body == null ? null : new OnvifGetAudioSources(null, body);
        }

        /// <summary>
        /// Send trt:GetAudioSources to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetAudioSourcesResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, int timeout = OnvifCamera.MessageTimeOut)
        {
            var request = new OnvifGetAudioSources(credentials, new RequestBody());
            // The error code is discarded. Callers see only null on failure, with no reason.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            return OnvifGetAudioSourcesResponse.CreateObject(logger, response);
        }
    }
}
