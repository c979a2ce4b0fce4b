using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service GetProfiles: the media profiles of the device.
    /// </summary>
    public class OnvifGetProfiles : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetProfiles.
        /// </summary>
        [XmlRoot("GetProfiles", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetProfilesBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private, so instances come only from CreateObject, without credentials, or from
        /// SendMessage, with them.
        /// </summary>
        private OnvifGetProfiles(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetProfiles, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetProfiles CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A request read from raw text has no credentials. An unreadable body gives null.
            return body == null ? null : new OnvifGetProfiles(null, body);
        }

        /// <summary>
        /// Send trt:GetProfiles to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetProfilesResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, out OnvifCommunicationError errorCode, int timeout = OnvifCamera.MessageTimeOut)
        {
            var request = new OnvifGetProfiles(credentials, new RequestBody());
            // errorCode comes from GetWebResponse. The answer is parsed either way, so null alone
            // does not tell a send failure from a bad answer.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out errorCode, timeout);
            return OnvifGetProfilesResponse.CreateObject(logger, response);
        }
    }
}
