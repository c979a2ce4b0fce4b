using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// PTZ service RemovePreset.
    /// </summary>
    public class OnvifRemovePreset : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:RemovePreset.
        /// </summary>
        [XmlRoot("RemovePreset", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifRemovePresetBody", Namespace = PtzServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private: only CreateObject builds instances, always with the RemovePreset message type.
        /// </summary>
        private OnvifRemovePreset(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.RemovePreset, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifRemovePreset CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null when the body fails to parse. RequestBody has no members, so the operation's
            // child elements are not kept.
            return body == null ? null : new OnvifRemovePreset(null, body);
        }
    }
}
