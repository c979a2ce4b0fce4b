using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// PTZ service GetConfigurations.
    /// </summary>
    public class OnvifGetConfigurations : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:GetConfigurations.
        /// </summary>
        [XmlRoot("GetConfigurations", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifGetConfigurationsBody", Namespace = PtzServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// This message is only parsed, never sent, so its credentials are always null.
        /// </summary>
        private OnvifGetConfigurations(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetConfigurations, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetConfigurations CreateObject(OnvifLogger logger, string rawstring)
        {
            // The body has no fields. A null from ReadBody still yields null, so callers must
            // check for it.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            return body == null ? null : new OnvifGetConfigurations(null, body);
        }
    }
}
