using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// PTZ service ContinuousMove: move the camera with a velocity until Stop or the move timeout.
    /// </summary>
    public class OnvifContinuousMove : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:ContinuousMove.
        /// </summary>
        [XmlRoot("ContinuousMove", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifContinuousMoveBody", Namespace = PtzServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the token of the media profile.
            /// </summary>
            public string ProfileToken { get; set; }

            /// <summary>
            /// Gets or sets the velocity.
            /// </summary>
            public OnvifPtzVector Velocity { get; set; }

            /// <summary>
            /// Gets or sets the move timeout (xs:duration); null for none.
            /// </summary>
            public string Timeout { get; set; }
        }

        /// <summary>
        /// Private so that instances come only from CreateObject or SendMessage, which always
        /// supply a body.
        /// </summary>
        private OnvifContinuousMove(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.ContinuousMove, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifContinuousMove CreateObject(OnvifLogger logger, string rawstring)
        {
            // A null body from ReadBody yields null. The parsed request carries no credentials.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            return body == null ? null : new OnvifContinuousMove(null, body);
        }

        /// <summary>
        /// Send tptz:ContinuousMove to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string profileToken, float x, float y, float z, int moveTimeout, int timeout = OnvifCamera.MessageTimeOut)
        {
            // moveTimeout is in whole seconds and becomes an xs:duration, for example 5 gives
            // "PT5S". Zero or a negative value leaves Timeout null, so no timeout is sent. The
            // invariant culture keeps the digits in the plain form xs:duration needs.
            var request = new OnvifContinuousMove(credentials, new RequestBody() { ProfileToken = profileToken, Velocity = OnvifPtzVector.Create(x, y, z), Timeout = moveTimeout > 0 ? "PT" + moveTimeout.ToString(System.Globalization.CultureInfo.InvariantCulture) + "S" : null });
            // The out value is discarded. Only the answer text is parsed.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            return OnvifResponse.CreateObject(logger, OnvifMessageType.ContinuousMoveResponse, "ContinuousMoveResponse", response);
        }
    }
}
