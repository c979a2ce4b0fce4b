using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// PTZ service AbsoluteMove: move the camera to a position.
    /// </summary>
    public class OnvifAbsoluteMove : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:AbsoluteMove.
        /// </summary>
        [XmlRoot("AbsoluteMove", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifAbsoluteMoveBody", Namespace = PtzServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the token of the media profile.
            /// </summary>
            public string ProfileToken { get; set; }

            /// <summary>
            /// Gets or sets the position.
            /// </summary>
            public OnvifPtzVector Position { get; set; }
        }

        /// <summary>
        /// Private so that instances come only from CreateObject or SendMessage, which always
        /// supply a body.
        /// </summary>
        private OnvifAbsoluteMove(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.AbsoluteMove, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifAbsoluteMove CreateObject(OnvifLogger logger, string rawstring)
        {
            // A null body from ReadBody yields null rather than a message without a body. The
            // parsed request carries no credentials.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            return body == null ? null : new OnvifAbsoluteMove(null, body);
        }

        /// <summary>
        /// Send tptz:AbsoluteMove to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string profileToken, float x, float y, float z, int timeout = OnvifCamera.MessageTimeOut)
        {
            // GetStatusResponse reads x and y back from PanTilt and z from Zoom.
            var request = new OnvifAbsoluteMove(credentials, new RequestBody() { ProfileToken = profileToken, Position = OnvifPtzVector.Create(x, y, z) });
            // The out value is discarded. Only the answer text is parsed.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            // The element name must match the answer's operation element.
            return OnvifResponse.CreateObject(logger, OnvifMessageType.AbsoluteMoveResponse, "AbsoluteMoveResponse", response);
        }
    }
}
