using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media2 service GetProfiles.
    /// </summary>
    public class OnvifGetProfilesv2 : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tr2:GetProfiles.
        /// </summary>
        [XmlRoot("GetProfiles", Namespace = Media2ServiceNamespace)]
        [XmlType("OnvifGetProfilesv2Body", Namespace = Media2ServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private, so instances come only from CreateObject. The element name GetProfiles matches
        /// the media service one; only Media2ServiceNamespace tells them apart.
        /// </summary>
        private OnvifGetProfilesv2(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetProfilesv2, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetProfilesv2 CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A request read from raw text has no credentials. An unreadable body gives null.
            return body == null ? null : new OnvifGetProfilesv2(null, body);
        }
    }
}
