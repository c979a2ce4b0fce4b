using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Device service SetRelayOutputState: set a relay output active or inactive.
    /// </summary>
    public class OnvifSetRelayOutputState : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tds:SetRelayOutputState.
        /// </summary>
        [XmlRoot("SetRelayOutputState", Namespace = DeviceServiceNamespace)]
        [XmlType("OnvifSetRelayOutputStateBody", Namespace = DeviceServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the token of the relay output.
            /// </summary>
            public string RelayOutputToken { get; set; }

            /// <summary>
            /// Gets or sets the logical state, "active" or "inactive".
            /// </summary>
            public string LogicalState { get; set; }
        }

        /// <summary>
        /// Private, so instances come only from CreateObject, which parses an envelope, or from
        /// SendMessage.
        /// </summary>
        private OnvifSetRelayOutputState(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.SetRelayOutputState, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifSetRelayOutputState CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A parsed request keeps only its body. Credentials are null, so GetString on it
            // writes no Security header.
            return body == null ? null : new OnvifSetRelayOutputState(null, body);
        }

        /// <summary>
        /// Send tds:SetRelayOutputState to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string relayOutputToken, string logicalState, int timeout = OnvifCamera.MessageTimeOut)
        {
            // Both values go out as given. The logical state is not checked against "active" or
            // "inactive" here, so the device decides what it accepts.
            var request = new OnvifSetRelayOutputState(credentials, new RequestBody() { RelayOutputToken = relayOutputToken, LogicalState = logicalState });
            // The second output of GetWebResponse is discarded. Only the body of the answer is
            // examined.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            // An empty, unreadable or wrong answer, including a SOAP fault as first body element,
            // yields null.
            return OnvifResponse.CreateObject(logger, OnvifMessageType.SetRelayOutputStateResponse, "SetRelayOutputStateResponse", response);
        }
    }
}
