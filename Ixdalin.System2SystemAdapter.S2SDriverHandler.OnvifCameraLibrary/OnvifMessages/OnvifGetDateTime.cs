using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Device service GetSystemDateAndTime: the clock of the device (asked without credentials).
    /// </summary>
    public class OnvifGetDateTime : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tds:GetSystemDateAndTime.
        /// </summary>
        [XmlRoot("GetSystemDateAndTime", Namespace = DeviceServiceNamespace)]
        [XmlType("OnvifGetDateTimeBody", Namespace = DeviceServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private: built only by CreateObject or SendMessage, and both pass null credentials.
        /// </summary>
        private OnvifGetDateTime(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetDateTime, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetDateTime CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null when the envelope does not parse.
            return body == null ? null : new OnvifGetDateTime(null, body);
        }

        /// <summary>
        /// Send tds:GetSystemDateAndTime to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetDateTimeResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, Uri url, out OnvifCommunicationError errorCode, int timeout = OnvifCamera.MessageTimeOut)
        {
            // No credentials are sent. ONVIF allows this operation without authentication, so the
            // clock can be read before any login.
            var request = new OnvifGetDateTime(null, new RequestBody());
            // The error code is passed out, so a caller can tell a failed exchange from an answer
            // that did not parse.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out errorCode, timeout);
            return OnvifGetDateTimeResponse.CreateObject(logger, response);
        }
    }
}
