using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Device IO service GetDigitalInputs: the digital inputs of the device.
    /// </summary>
    public class OnvifGetDigitalInputs : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tmd:GetDigitalInputs.
        /// </summary>
        [XmlRoot("GetDigitalInputs", Namespace = IOServiceNamespace)]
        [XmlType("OnvifGetDigitalInputsBody", Namespace = IOServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Only constructor. Parsed requests get null credentials; sent requests get the caller's.
        /// </summary>
        private OnvifGetDigitalInputs(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetDigitalInputs, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetDigitalInputs CreateObject(OnvifLogger logger, string rawstring)
        {
            // The request body is empty, so reading it only checks that the operation element is
            // there.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null body gives a null message.
            return body == null ? null : new OnvifGetDigitalInputs(null, body);
        }

        /// <summary>
        /// Send tmd:GetDigitalInputs to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetDigitalInputsResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, int timeout = OnvifCamera.MessageTimeOut)
        {
            // The request is built with the caller's credentials. It is sent to the given url,
            // which must point at a device IO service.
            var request = new OnvifGetDigitalInputs(credentials, new RequestBody());
            // The error code is discarded, so callers see only null on failure and cannot tell a
            // timeout from a bad answer.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            return OnvifGetDigitalInputsResponse.CreateObject(logger, response);
        }
    }
}
