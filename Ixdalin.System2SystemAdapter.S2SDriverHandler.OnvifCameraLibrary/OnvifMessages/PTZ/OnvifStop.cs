using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// PTZ service Stop: stop the pan and tilt and/or the zoom movement.
    /// </summary>
    public class OnvifStop : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:Stop.
        /// </summary>
        [XmlRoot("Stop", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifStopBody", Namespace = PtzServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the token of the media profile.
            /// </summary>
            public string ProfileToken { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether the pan and tilt movement stops.
            /// </summary>
            public bool PanTilt { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether the zoom movement stops.
            /// </summary>
            public bool Zoom { get; set; }
        }

        /// <summary>
        /// Private: instances come only from CreateObject or SendMessage, always with the Stop
        /// message type.
        /// </summary>
        private OnvifStop(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.Stop, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifStop CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A body that fails to parse yields null. A request built from parsed text carries no
            // credentials.
            return body == null ? null : new OnvifStop(null, body);
        }

        /// <summary>
        /// Send tptz:Stop to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string profileToken, bool panTilt, bool zoom, int timeout = OnvifCamera.MessageTimeOut)
        {
            // PanTilt and Zoom are plain bool, so both are always serialized, false included. Pass
            // true for each movement that should end.
            var request = new OnvifStop(credentials, new RequestBody() { ProfileToken = profileToken, PanTilt = panTilt, Zoom = zoom });
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            // The answer is read only if it contains a StopResponse element.
            return OnvifResponse.CreateObject(logger, OnvifMessageType.StopResponse, "StopResponse", response);
        }
    }
}
