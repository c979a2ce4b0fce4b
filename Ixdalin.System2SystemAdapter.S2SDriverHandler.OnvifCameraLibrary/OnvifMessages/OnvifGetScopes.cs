using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Device service GetScopes: the scopes of the device.
    /// </summary>
    public class OnvifGetScopes : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tds:GetScopes.
        /// </summary>
        [XmlRoot("GetScopes", Namespace = DeviceServiceNamespace)]
        [XmlType("OnvifGetScopesBody", Namespace = DeviceServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Only constructor. Parsed requests get null credentials; sent requests get the caller's.
        /// </summary>
        private OnvifGetScopes(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetScopes, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetScopes CreateObject(OnvifLogger logger, string rawstring)
        {
            // The request body is empty, so reading it only checks for the operation element.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null body gives a null message.
            return body == null ? null : new OnvifGetScopes(null, body);
        }

        /// <summary>
        /// Send tds:GetScopes to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetScopesResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, int timeout = OnvifCamera.MessageTimeOut)
        {
            // The request is built with the caller's credentials and an empty body.
            var request = new OnvifGetScopes(credentials, new RequestBody());
            // The error code is discarded, so a timeout and a bad answer both end as null.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            return OnvifGetScopesResponse.CreateObject(logger, response);
        }
    }
}
