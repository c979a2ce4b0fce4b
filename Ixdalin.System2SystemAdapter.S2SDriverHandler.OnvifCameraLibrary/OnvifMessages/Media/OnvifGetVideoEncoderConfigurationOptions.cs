using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service GetVideoEncoderConfigurationOptions.
    /// </summary>
    public class OnvifGetVideoEncoderConfigurationOptions : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetVideoEncoderConfigurationOptions.
        /// </summary>
        [XmlRoot("GetVideoEncoderConfigurationOptions", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetVideoEncoderConfigurationOptionsBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private, so only CreateObject builds it, and Body is always a RequestBody.
        /// </summary>
        private OnvifGetVideoEncoderConfigurationOptions(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetVideoEncoderConfigurationOptions, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetVideoEncoderConfigurationOptions CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null when the envelope does not parse. A parsed request carries no credentials.
            return body == null ? null : new OnvifGetVideoEncoderConfigurationOptions(null, body);
        }
    }
}
