using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Device service GetHostname: the host name of the device (asked without credentials).
    /// </summary>
    public class OnvifGetHostname : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tds:GetHostname.
        /// </summary>
        [XmlRoot("GetHostname", Namespace = DeviceServiceNamespace)]
        [XmlType("OnvifGetHostnameBody", Namespace = DeviceServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Only constructor. Both factories pass null credentials, so no instance of this class
        /// ever carries any.
        /// </summary>
        private OnvifGetHostname(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetHostname, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetHostname CreateObject(OnvifLogger logger, string rawstring)
        {
            // The request body is empty, so reading it only checks for the operation element.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null body gives a null message.
            return body == null ? null : new OnvifGetHostname(null, body);
        }

        /// <summary>
        /// Send tds:GetHostname to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetHostnameResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, Uri url, int timeout = OnvifCamera.MessageTimeOut)
        {
            // Sent without credentials whatever the caller holds; this method takes none.
            var request = new OnvifGetHostname(null, new RequestBody());
            // The error code is discarded, so a timeout and a bad answer both end as null.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            return OnvifGetHostnameResponse.CreateObject(logger, response);
        }
    }
}
