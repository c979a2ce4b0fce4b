/*
 * Parses a raw Media service GetAudioEncoderConfiguration SOAP envelope into a typed request that
 * carries one configuration token; CreateObject reads the body and wraps it as a message without
 * credentials.
 */
using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service GetAudioEncoderConfiguration.
    /// </summary>
    public class OnvifGetAudioEncoderConfiguration : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetAudioEncoderConfiguration.
        /// </summary>
        [XmlRoot("GetAudioEncoderConfiguration", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetAudioEncoderConfigurationBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Only a ConfigurationToken element in the Media service namespace fills this
            /// property.
            /// </summary>
            [XmlElement("ConfigurationToken", Namespace = MediaServiceNamespace)]
            public string ConfigurationToken { get; set; }
        }

        /// <summary>
        /// Being private, instances come only through CreateObject.
        /// </summary>
        private OnvifGetAudioEncoderConfiguration(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetAudioEncoderConfiguration, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetAudioEncoderConfiguration CreateObject(OnvifLogger logger, string rawstring)
        {
            // A null body marks a parse failure and becomes a null result.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A parsed request carries no credentials, so null is passed.
            return body == null ? null : new OnvifGetAudioEncoderConfiguration(null, body);
        }
    }
}
