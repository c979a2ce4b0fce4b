using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service GetStreamUri: the RTSP uri (RTP unicast) of a profile.
    /// </summary>
    public class OnvifGetStreamUri : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetStreamUri.
        /// </summary>
        [XmlRoot("GetStreamUri", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetStreamUriBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the stream setup.
            /// </summary>
            public StreamSetupType StreamSetup { get; set; }

            /// <summary>
            /// Gets or sets the token of the media profile.
            /// </summary>
            public string ProfileToken { get; set; }
        }

        /// <summary>
        /// The stream setup (tt:StreamSetup).
        /// </summary>
        [XmlType("StreamSetup", Namespace = SchemaNamespace)]
        public class StreamSetupType
        {
            /// <summary>
            /// Gets or sets the stream type, e.g. "RTP-Unicast".
            /// </summary>
            public string Stream { get; set; }

            /// <summary>
            /// Gets or sets the transport.
            /// </summary>
            public TransportType Transport { get; set; }
        }

        /// <summary>
        /// The transport (tt:Transport).
        /// </summary>
        [XmlType("Transport", Namespace = SchemaNamespace)]
        public class TransportType
        {
            /// <summary>
            /// Gets or sets the protocol, e.g. "RTSP".
            /// </summary>
            public string Protocol { get; set; }
        }

        /// <summary>
        /// Private: built only by CreateObject, with null credentials, or by SendMessage, with the
        /// caller's credentials.
        /// </summary>
        private OnvifGetStreamUri(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetStreamUri, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetStreamUri CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null when the envelope does not parse. Parsed requests carry no credentials.
            return body == null ? null : new OnvifGetStreamUri(null, body);
        }

        /// <summary>
        /// Send trt:GetStreamUri to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetStreamUriResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string profileToken, out OnvifCommunicationError errorCode, int timeout = OnvifCamera.MessageTimeOut)
        {
            // The stream setup is fixed to RTP unicast over RTSP, so no caller can ask for another
            // stream type or transport. XmlSerializer writes elements in declaration order, which
            // keeps StreamSetup ahead of ProfileToken as the trt:GetStreamUri sequence requires.
            // Members of StreamSetupType and TransportType take SchemaNamespace, giving tt:Stream,
            // tt:Transport and tt:Protocol.
            var request = new OnvifGetStreamUri(credentials, new RequestBody() { StreamSetup = new StreamSetupType() { Stream = "RTP-Unicast", Transport = new TransportType() { Protocol = "RTSP" } }, ProfileToken = profileToken });
            // Unlike GetSnapshotUri, the error code is passed out, so a caller can tell why a null
            // came back.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out errorCode, timeout);
            // Any answer that does not parse as a GetStreamUriResponse body yields null.
            return OnvifGetStreamUriResponse.CreateObject(logger, response);
        }
    }
}
