using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service GetAudioOutputs: the audio outputs of the device.
    /// </summary>
    public class OnvifGetAudioOutputs : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetAudioOutputs.
        /// </summary>
        [XmlRoot("GetAudioOutputs", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetAudioOutputsBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private, so instances come only from CreateObject, without credentials, or from
        /// SendMessage, with them.
        /// </summary>
        private OnvifGetAudioOutputs(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetAudioOutputs, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetAudioOutputs CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A request read from raw text has no credentials. An unreadable body gives null.
            return body == null ? null : new OnvifGetAudioOutputs(null, body);
        }

        /// <summary>
        /// Send trt:GetAudioOutputs to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetAudioOutputsResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, int timeout = OnvifCamera.MessageTimeOut)
        {
            var request = new OnvifGetAudioOutputs(credentials, new RequestBody());
            // The error code is discarded here. Callers see only a null result and cannot tell a
            // timeout from a bad answer.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            return OnvifGetAudioOutputsResponse.CreateObject(logger, response);
        }
    }
}
