using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Device service SendAuxiliaryCommand: an auxiliary command (e.g. "tt:Wiper|On") for the device.
    /// </summary>
    public class OnvifSendAuxiliaryCommand : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tds:SendAuxiliaryCommand.
        /// </summary>
        [XmlRoot("SendAuxiliaryCommand", Namespace = DeviceServiceNamespace)]
        [XmlType("OnvifSendAuxiliaryCommandBody", Namespace = DeviceServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the auxiliary command.
            /// </summary>
            public string AuxiliaryCommand { get; set; }
        }

        /// <summary>
        /// Private, so instances come only from CreateObject, which parses an envelope, or from
        /// SendMessage.
        /// </summary>
        private OnvifSendAuxiliaryCommand(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.SendAuxiliaryCommand, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifSendAuxiliaryCommand CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A parsed request keeps only its body. Credentials are null, so GetString on it
            // writes no Security header.
            return body == null ? null : new OnvifSendAuxiliaryCommand(null, body);
        }

        /// <summary>
        /// Send tds:SendAuxiliaryCommand to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string auxiliaryCommand, int timeout = OnvifCamera.MessageTimeOut)
        {
            var request = new OnvifSendAuxiliaryCommand(credentials, new RequestBody() { AuxiliaryCommand = auxiliaryCommand });
            // The second output of GetWebResponse is discarded. Success is judged only by the
            // answer holding SendAuxiliaryCommandResponse.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            // An empty, unreadable or wrong answer, including a SOAP fault as first body element,
            // yields null.
            return OnvifResponse.CreateObject(logger, OnvifMessageType.SendAuxiliaryCommandResponse, "SendAuxiliaryCommandResponse", response);
        }
    }
}
