using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// PTZ service GetNodes: the PTZ nodes of the device.
    /// </summary>
    public class OnvifGetNodes : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:GetNodes.
        /// </summary>
        [XmlRoot("GetNodes", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifGetNodesBody", Namespace = PtzServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private so that instances come only from CreateObject or SendMessage.
        /// </summary>
        private OnvifGetNodes(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetNodes, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetNodes CreateObject(OnvifLogger logger, string rawstring)
        {
            // A null body from ReadBody yields null. The parsed request carries no credentials.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            return body == null ? null : new OnvifGetNodes(null, body);
        }

        /// <summary>
        /// Send tptz:GetNodes to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetNodesResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, int timeout = OnvifCamera.MessageTimeOut)
        {
            // The request has no fields.
            var request = new OnvifGetNodes(credentials, new RequestBody());
            // The out value is discarded. Only the answer text is parsed.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            // A null from OnvifGetNodesResponse.CreateObject is passed straight on.
            return OnvifGetNodesResponse.CreateObject(logger, response);
        }
    }
}
