using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// PTZ service RelativeMove: move the camera by a translation.
    /// </summary>
    public class OnvifRelativeMove : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:RelativeMove.
        /// </summary>
        [XmlRoot("RelativeMove", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifRelativeMoveBody", Namespace = PtzServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the token of the media profile.
            /// </summary>
            public string ProfileToken { get; set; }

            /// <summary>
            /// Gets or sets the translation.
            /// </summary>
            public OnvifPtzVector Translation { get; set; }
        }

        /// <summary>
        /// Private: instances come only from CreateObject or SendMessage, so the message type is
        /// always RelativeMove.
        /// </summary>
        private OnvifRelativeMove(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.RelativeMove, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifRelativeMove CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A body that fails to parse yields null. A request built from parsed text carries no
            // credentials.
            return body == null ? null : new OnvifRelativeMove(null, body);
        }

        /// <summary>
        /// Send tptz:RelativeMove to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string profileToken, float x, float y, float z, int timeout = OnvifCamera.MessageTimeOut)
        {
            // x and y are the pan and tilt deltas and z is the zoom delta, all sent in one
            // Translation.
            var request = new OnvifRelativeMove(credentials, new RequestBody() { ProfileToken = profileToken, Translation = OnvifPtzVector.Create(x, y, z) });
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            // The answer is read only if it contains a RelativeMoveResponse element. The response
            // string from GetWebResponse is passed on as it is.
            return OnvifResponse.CreateObject(logger, OnvifMessageType.RelativeMoveResponse, "RelativeMoveResponse", response);
        }
    }
}
