using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// PTZ service GotoHomePosition: move the camera to its home position.
    /// </summary>
    public class OnvifGotoHomePosition : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:GotoHomePosition.
        /// </summary>
        [XmlRoot("GotoHomePosition", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifGotoHomePositionBody", Namespace = PtzServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the token of the media profile.
            /// </summary>
            public string ProfileToken { get; set; }
        }

        /// <summary>
        /// Private so that instances come only from CreateObject or SendMessage, which always
        /// supply a body.
        /// </summary>
        private OnvifGotoHomePosition(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GotoHomePosition, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGotoHomePosition CreateObject(OnvifLogger logger, string rawstring)
        {
            // A null body from ReadBody yields null rather than a message without a body. The
            // parsed request carries no credentials.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            return body == null ? null : new OnvifGotoHomePosition(null, body);
        }

        /// <summary>
        /// Send tptz:GotoHomePosition to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string profileToken, int timeout = OnvifCamera.MessageTimeOut)
        {
            // profileToken is sent as given. OnvifGetNodeResponse.HomeSupported tells whether the
            // node reports a home position.
            var request = new OnvifGotoHomePosition(credentials, new RequestBody() { ProfileToken = profileToken });
            // The out value is discarded. Only the answer text is parsed.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            // The element name must match the answer's operation element.
            return OnvifResponse.CreateObject(logger, OnvifMessageType.GotoHomePositionResponse, "GotoHomePositionResponse", response);
        }
    }
}
