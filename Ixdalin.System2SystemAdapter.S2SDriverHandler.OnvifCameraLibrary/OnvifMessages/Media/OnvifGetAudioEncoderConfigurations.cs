using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service GetAudioEncoderConfigurations.
    /// </summary>
    public class OnvifGetAudioEncoderConfigurations : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetAudioEncoderConfigurations.
        /// </summary>
        [XmlRoot("GetAudioEncoderConfigurations", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetAudioEncoderConfigurationsBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private, so instances come only from CreateObject. The message type is always
        /// GetAudioEncoderConfigurations, whatever the body holds.
        /// </summary>
        private OnvifGetAudioEncoderConfigurations(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetAudioEncoderConfigurations, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetAudioEncoderConfigurations CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A request read from raw text carries no credentials, so null is passed. A body
            // ReadBody could not read becomes a null result, never an object without a body.
            return body == null ? null : new OnvifGetAudioEncoderConfigurations(null, body);
        }
    }
}
