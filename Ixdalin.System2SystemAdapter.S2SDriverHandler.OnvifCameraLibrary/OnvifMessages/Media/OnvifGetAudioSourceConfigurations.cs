using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service GetAudioSourceConfigurations.
    /// </summary>
    public class OnvifGetAudioSourceConfigurations : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetAudioSourceConfigurations.
        /// </summary>
        [XmlRoot("GetAudioSourceConfigurations", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetAudioSourceConfigurationsBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private, so instances come only from CreateObject. The message type is always
        /// GetAudioSourceConfigurations.
        /// </summary>
        private OnvifGetAudioSourceConfigurations(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetAudioSourceConfigurations, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetAudioSourceConfigurations CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A request read from raw text has no credentials. An unreadable body gives null.
            return body == null ? null : new OnvifGetAudioSourceConfigurations(null, body);
        }
    }
}
