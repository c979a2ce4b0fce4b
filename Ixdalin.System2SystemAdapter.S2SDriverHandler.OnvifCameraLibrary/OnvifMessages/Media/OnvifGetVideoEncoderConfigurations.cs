using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service GetVideoEncoderConfigurations.
    /// </summary>
    public class OnvifGetVideoEncoderConfigurations : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetVideoEncoderConfigurations.
        /// </summary>
        [XmlRoot("GetVideoEncoderConfigurations", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetVideoEncoderConfigurationsBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private, so only CreateObject builds it, and Body is always a RequestBody.
        /// </summary>
        private OnvifGetVideoEncoderConfigurations(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetVideoEncoderConfigurations, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetVideoEncoderConfigurations CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null when the envelope does not parse. A parsed request carries no credentials.
            return body == null ? null : new OnvifGetVideoEncoderConfigurations(null, body);
        }
    }
}
