using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Device service GetNetworkProtocols.
    /// </summary>
    public class OnvifGetNetworkProtocols : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tds:GetNetworkProtocols.
        /// </summary>
        [XmlRoot("GetNetworkProtocols", Namespace = DeviceServiceNamespace)]
        [XmlType("OnvifGetNetworkProtocolsBody", Namespace = DeviceServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Only constructor; CreateObject is its one caller, and it passes null credentials.
        /// </summary>
        private OnvifGetNetworkProtocols(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetNetworkProtocols, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetNetworkProtocols CreateObject(OnvifLogger logger, string rawstring)
        {
            // This class only parses a received request; it has no method to send one.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null body gives a null message.
            return body == null ? null : new OnvifGetNetworkProtocols(null, body);
        }
    }
}
