using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service GetVideoSourceConfigurations.
    /// </summary>
    public class OnvifGetVideoSourceConfigurations : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetVideoSourceConfigurations.
        /// </summary>
        [XmlRoot("GetVideoSourceConfigurations", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetVideoSourceConfigurationsBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private, so only CreateObject builds it, and Body is always a RequestBody.
        /// </summary>
        private OnvifGetVideoSourceConfigurations(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetVideoSourceConfigurations, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetVideoSourceConfigurations CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null when the envelope does not parse. A parsed request carries no credentials.
            return body == null ? null : new OnvifGetVideoSourceConfigurations(null, body);
        }
    }
}
