/*
 * Turns a raw SOAP envelope holding a Media service GetVideoEncoderConfiguration request into a
 * typed message: CreateObject parses the nested RequestBody with ReadBody and wraps it, with no
 * credentials, in the private constructor.
 */
using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service GetVideoEncoderConfiguration.
    /// </summary>
    public class OnvifGetVideoEncoderConfiguration : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetVideoEncoderConfiguration.
        /// </summary>
        [XmlRoot("GetVideoEncoderConfiguration", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetVideoEncoderConfigurationBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// If the envelope lacks this element, XmlSerializer leaves ConfigurationToken null
            /// instead of failing the parse.
            /// </summary>
            [XmlElement("ConfigurationToken", Namespace = MediaServiceNamespace)]
            public string ConfigurationToken { get; set; }
        }

        /// <summary>
        /// Private, so instances come only from CreateObject.
        /// </summary>
        private OnvifGetVideoEncoderConfiguration(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetVideoEncoderConfiguration, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetVideoEncoderConfiguration CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // When ReadBody yields null, null is returned instead of a message, so callers must
            // check the result.
            return body == null ? null : new OnvifGetVideoEncoderConfiguration(null, body);
        }
    }
}
