using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Device service GetNetworkInterfaces.
    /// </summary>
    public class OnvifGetNetworkInterfaces : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tds:GetNetworkInterfaces.
        /// </summary>
        [XmlRoot("GetNetworkInterfaces", Namespace = DeviceServiceNamespace)]
        [XmlType("OnvifGetNetworkInterfacesBody", Namespace = DeviceServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Only constructor; CreateObject is its one caller, and it passes null credentials.
        /// </summary>
        private OnvifGetNetworkInterfaces(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetNetworkInterfaces, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetNetworkInterfaces CreateObject(OnvifLogger logger, string rawstring)
        {
            // This class only parses a received request; it has no method to send one.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null body gives a null message.
            return body == null ? null : new OnvifGetNetworkInterfaces(null, body);
        }
    }
}
