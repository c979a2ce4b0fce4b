using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service GetSnapshotUri: the uri of a JPEG snapshot of a profile.
    /// </summary>
    public class OnvifGetSnapshotUri : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetSnapshotUri.
        /// </summary>
        [XmlRoot("GetSnapshotUri", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetSnapshotUriBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the token of the media profile.
            /// </summary>
            public string ProfileToken { get; set; }
        }

        /// <summary>
        /// Private: built only by CreateObject, with no credentials, or by SendMessage, with the
        /// caller's credentials. So Body is always a RequestBody.
        /// </summary>
        private OnvifGetSnapshotUri(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetSnapshotUri, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetSnapshotUri CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null when the envelope does not parse. Parsed requests carry null credentials.
            return body == null ? null : new OnvifGetSnapshotUri(null, body);
        }

        /// <summary>
        /// Send trt:GetSnapshotUri to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetSnapshotUriResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string profileToken, int timeout = OnvifCamera.MessageTimeOut)
        {
            var request = new OnvifGetSnapshotUri(credentials, new RequestBody() { ProfileToken = profileToken });
            // The error code is discarded, so callers see a failed exchange only as a null return,
            // with no reason attached.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            // Whatever text came back is read as a GetSnapshotUriResponse body. Anything that does
            // not parse as one ends up as null from CreateObject.
            return OnvifGetSnapshotUriResponse.CreateObject(logger, response);
        }
    }
}
