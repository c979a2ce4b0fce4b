using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service GetVideoAnalyticsConfigurations.
    /// </summary>
    public class OnvifGetVideoAnalyticsConfigurations : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetVideoAnalyticsConfigurations.
        /// </summary>
        [XmlRoot("GetVideoAnalyticsConfigurations", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetVideoAnalyticsConfigurationsBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private, so CreateObject is the only way in, and Body is always a RequestBody.
        /// </summary>
        private OnvifGetVideoAnalyticsConfigurations(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetVideoAnalyticsConfigurations, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetVideoAnalyticsConfigurations CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null when the envelope does not parse. A parsed request carries no credentials.
            return body == null ? null : new OnvifGetVideoAnalyticsConfigurations(null, body);
        }
    }
}
