using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// PTZ service GetServiceCapabilities.
    /// </summary>
    public class OnvifGetServiceCapabilities : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:GetServiceCapabilities.
        /// </summary>
        [XmlRoot("GetServiceCapabilities", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifGetServiceCapabilitiesBody", Namespace = PtzServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Many ONVIF services have an operation named GetServiceCapabilities, so the message type
        /// is the PTZ one, spelled as it stands.
        /// </summary>
        private OnvifGetServiceCapabilities(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetServiceCapabilitesPTZ, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetServiceCapabilities CreateObject(OnvifLogger logger, string rawstring)
        {
            // The body has no fields. A null from ReadBody still yields null, so callers must
            // check for it.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            return body == null ? null : new OnvifGetServiceCapabilities(null, body);
        }
    }
}
