using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service GetVideoSources.
    /// </summary>
    public class OnvifGetVideoSources : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetVideoSources.
        /// </summary>
        [XmlRoot("GetVideoSources", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetVideoSourcesBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private, so only CreateObject builds it, and Body is always a RequestBody.
        /// </summary>
        private OnvifGetVideoSources(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetVideoSources, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetVideoSources CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null when the envelope does not parse. Parsed requests carry no credentials.
            return body == null ? null : new OnvifGetVideoSources(null, body);
        }
    }
}
