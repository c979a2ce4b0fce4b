using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Device service GetCapabilities.
    /// </summary>
    public class OnvifGetCapabilities : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tds:GetCapabilities.
        /// </summary>
        [XmlRoot("GetCapabilities", Namespace = DeviceServiceNamespace)]
        [XmlType("OnvifGetCapabilitiesBody", Namespace = DeviceServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private, so only CreateObject builds it, and Body is always a RequestBody.
        /// </summary>
        private OnvifGetCapabilities(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetCapabilities, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetCapabilities CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null when the envelope does not parse. Parsed requests carry no credentials.
            return body == null ? null : new OnvifGetCapabilities(null, body);
        }
    }
}
