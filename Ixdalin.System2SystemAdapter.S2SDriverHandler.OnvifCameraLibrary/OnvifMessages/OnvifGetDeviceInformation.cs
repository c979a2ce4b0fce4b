using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Device service GetDeviceInformation: manufacturer, model, firmware, serial number and hardware id.
    /// </summary>
    public class OnvifGetDeviceInformation : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tds:GetDeviceInformation.
        /// </summary>
        [XmlRoot("GetDeviceInformation", Namespace = DeviceServiceNamespace)]
        [XmlType("OnvifGetDeviceInformationBody", Namespace = DeviceServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Only constructor. Instances come from CreateObject, which attaches no credentials, or
        /// from SendMessage, which attaches the caller's credentials.
        /// </summary>
        private OnvifGetDeviceInformation(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetDeviceInformation, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetDeviceInformation CreateObject(OnvifLogger logger, string rawstring)
        {
            // A parsed request never carries credentials.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // If the body cannot be read, the result is null rather than a message with an empty
            // body.
            return body == null ? null : new OnvifGetDeviceInformation(null, body);
        }

        /// <summary>
        /// Send tds:GetDeviceInformation to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetDeviceInformationResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, out OnvifCommunicationError errorCode, int timeout = OnvifCamera.MessageTimeOut)
        {
            var request = new OnvifGetDeviceInformation(credentials, new RequestBody());
            // errorCode is handed back to the caller, so a null result can be told apart by its
            // cause.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out errorCode, timeout);
            // The raw answer goes to the response parser unchecked; any failure shows up as a null
            // response.
            return OnvifGetDeviceInformationResponse.CreateObject(logger, response);
        }
    }
}
