using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service SetVideoEncoderConfiguration.
    /// </summary>
    public class OnvifSetVideoEncoderConfiguration : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:SetVideoEncoderConfiguration.
        /// </summary>
        [XmlRoot("SetVideoEncoderConfiguration", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifSetVideoEncoderConfigurationBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private, so only CreateObject builds it, and Body is always a RequestBody.
        /// </summary>
        private OnvifSetVideoEncoderConfiguration(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.SetVideoEncoderConfiguration, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifSetVideoEncoderConfiguration CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null when the envelope does not parse. A parsed request carries no credentials.
            return body == null ? null : new OnvifSetVideoEncoderConfiguration(null, body);
        }
    }
}
