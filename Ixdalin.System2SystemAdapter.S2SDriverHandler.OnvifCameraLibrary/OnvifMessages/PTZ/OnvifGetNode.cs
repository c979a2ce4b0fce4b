using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// PTZ service GetNode: one PTZ node with its home support and auxiliary commands.
    /// </summary>
    public class OnvifGetNode : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:GetNode.
        /// </summary>
        [XmlRoot("GetNode", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifGetNodeBody", Namespace = PtzServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the token of the node.
            /// </summary>
            public string NodeToken { get; set; }
        }

        /// <summary>
        /// Private so that instances come only from CreateObject or SendMessage.
        /// </summary>
        private OnvifGetNode(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetNode, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetNode CreateObject(OnvifLogger logger, string rawstring)
        {
            // A null body from ReadBody yields null. The parsed request carries no credentials.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            return body == null ? null : new OnvifGetNode(null, body);
        }

        /// <summary>
        /// Send tptz:GetNode to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetNodeResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string nodeToken, int timeout = OnvifCamera.MessageTimeOut)
        {
            // nodeToken is sent as given, whether null or empty.
            var request = new OnvifGetNode(credentials, new RequestBody() { NodeToken = nodeToken });
            // The out value is discarded. Only the answer text is parsed.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            // A null from OnvifGetNodeResponse.CreateObject is passed straight on to the caller.
            return OnvifGetNodeResponse.CreateObject(logger, response);
        }
    }
}
