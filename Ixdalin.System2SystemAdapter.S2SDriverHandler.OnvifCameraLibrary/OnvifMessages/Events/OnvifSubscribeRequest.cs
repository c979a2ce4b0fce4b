using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Events
{
    /// <summary>
    /// Notification producer Subscribe (deprecated in ONVIF core >= 2.4).
    /// </summary>
    public class OnvifSubscribeRequest : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element wsnt:Subscribe.
        /// </summary>
        [XmlRoot("Subscribe", Namespace = WsntNamespace)]
        [XmlType("OnvifSubscribeRequestBody", Namespace = WsntNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// Only parsing builds this message, because the class has no SendMessage.
        /// </summary>
        private OnvifSubscribeRequest(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.SubscribeRequest, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifSubscribeRequest CreateObject(OnvifLogger logger, string rawstring)
        {
            // RequestBody maps no children, so whatever wsnt:Subscribe contains is dropped. Only
            // the presence of the element decides success.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            return body == null ? null : new OnvifSubscribeRequest(null, body);
        }
    }
}
