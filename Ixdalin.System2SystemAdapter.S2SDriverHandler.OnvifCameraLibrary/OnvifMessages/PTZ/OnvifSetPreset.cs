using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// PTZ service SetPreset.
    /// </summary>
    public class OnvifSetPreset : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:SetPreset.
        /// </summary>
        [XmlRoot("SetPreset", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifSetPresetBody", Namespace = PtzServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private: only CreateObject builds instances, always with the SetPreset message type.
        /// </summary>
        private OnvifSetPreset(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.SetPreset, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifSetPreset CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null when the body fails to parse. RequestBody has no members, so the operation's
            // child elements are not kept.
            return body == null ? null : new OnvifSetPreset(null, body);
        }
    }
}
