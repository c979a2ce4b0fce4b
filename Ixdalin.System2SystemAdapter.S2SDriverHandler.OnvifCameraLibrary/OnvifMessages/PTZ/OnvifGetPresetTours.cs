using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// PTZ service GetPresetTours.
    /// </summary>
    public class OnvifGetPresetTours : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:GetPresetTours.
        /// </summary>
        [XmlRoot("GetPresetTours", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifGetPresetToursBody", Namespace = PtzServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// This message is only parsed, never sent, so its credentials are always null.
        /// </summary>
        private OnvifGetPresetTours(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetPresetTours, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetPresetTours CreateObject(OnvifLogger logger, string rawstring)
        {
            // The body has no fields. A null from ReadBody still yields null, so callers must
            // check for it.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            return body == null ? null : new OnvifGetPresetTours(null, body);
        }
    }
}
