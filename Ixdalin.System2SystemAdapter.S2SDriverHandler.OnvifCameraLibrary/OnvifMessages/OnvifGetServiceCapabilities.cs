using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Device service GetServiceCapabilities: the capabilities of the device service (among them the auxiliary commands).
    /// </summary>
    public class OnvifGetServiceCapabilities : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tds:GetServiceCapabilities.
        /// </summary>
        [XmlRoot("GetServiceCapabilities", Namespace = DeviceServiceNamespace)]
        [XmlType("OnvifGetServiceCapabilitiesBody", Namespace = DeviceServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Only constructor. Parsed requests get null credentials; sent requests get the caller's.
        /// </summary>
        private OnvifGetServiceCapabilities(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetServiceCapabilities, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetServiceCapabilities CreateObject(OnvifLogger logger, string rawstring)
        {
            // The request body is empty, so reading it only checks for the operation element.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null body gives a null message.
            return body == null ? null : new OnvifGetServiceCapabilities(null, body);
        }

        /// <summary>
        /// Send tds:GetServiceCapabilities to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetServiceCapabilitiesResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, int timeout = OnvifCamera.MessageTimeOut)
        {
            // The request uses the device service namespace, so url must point at the device
            // service.
            var request = new OnvifGetServiceCapabilities(credentials, new RequestBody());
            // The error code is discarded, so callers see only null on failure and cannot tell a
            // timeout from a bad answer.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            return OnvifGetServiceCapabilitiesResponse.CreateObject(logger, response);
        }
    }
}
