using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service GetAudioEncoderConfigurationOptions.
    /// </summary>
    public class OnvifGetAudioEncoderConfigurationOptions : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetAudioEncoderConfigurationOptions.
        /// </summary>
        [XmlRoot("GetAudioEncoderConfigurationOptions", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetAudioEncoderConfigurationOptionsBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// RequestBody maps nothing, so any content of the parsed request is dropped. Only
        /// CreateObject calls this constructor.
        /// </summary>
        private OnvifGetAudioEncoderConfigurationOptions(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetAudioEncoderConfigurationOptions, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetAudioEncoderConfigurationOptions CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A parsed request gets no credentials. Returns null on a parse failure.
            return body == null ? null : new OnvifGetAudioEncoderConfigurationOptions(null, body);
        }
    }
}
