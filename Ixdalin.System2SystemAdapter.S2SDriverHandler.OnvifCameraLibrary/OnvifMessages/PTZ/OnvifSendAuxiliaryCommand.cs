using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// PTZ service SendAuxiliaryCommand.
    /// </summary>
    public class OnvifSendAuxiliaryCommand : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:SendAuxiliaryCommand.
        /// </summary>
        [XmlRoot("SendAuxiliaryCommand", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifSendAuxiliaryCommandBody", Namespace = PtzServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Private: only CreateObject builds instances, always with the SendAuxiliaryCommandPTZ
        /// message type.
        /// </summary>
        private OnvifSendAuxiliaryCommand(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.SendAuxiliaryCommandPTZ, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifSendAuxiliaryCommand CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null when the body fails to parse. RequestBody has no members, so the operation's
            // child elements are not kept.
            return body == null ? null : new OnvifSendAuxiliaryCommand(null, body);
        }
    }
}
