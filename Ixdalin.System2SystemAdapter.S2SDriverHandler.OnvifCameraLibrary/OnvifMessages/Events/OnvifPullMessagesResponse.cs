using System;
using System.Collections.Generic;
using Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.DataTypes;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Events
{
    /// <summary>
    /// Answer to PullMessages: the notifications.
    /// </summary>
    public class OnvifPullMessagesResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tev:PullMessagesResponse.
        /// </summary>
        [XmlRoot("PullMessagesResponse", Namespace = EventServiceNamespace)]
        [XmlType("OnvifPullMessagesResponseBody", Namespace = EventServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the notifications.
            /// </summary>
            [XmlElement("NotificationMessage", Namespace = WsntNamespace)]
            public List<OnvifNotificationMessage> Notifications { get; set; } = new List<OnvifNotificationMessage>();
        }

        /// <summary>
        /// Private, so CreateObject is the only way to build an instance, and it never passes a
        /// null body. No credentials are kept, because a parsed answer carries none.
        /// </summary>
        private OnvifPullMessagesResponse(ResponseBody body)
            : base(OnvifMessageType.PullMessagesRequestResponse, null, body)
        {
        }

        /// <summary>
        /// This cast holds because the only constructor accepts only a ResponseBody.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the notifications.
        /// </summary>
        public List<OnvifNotificationMessage> Notifications => Response.Notifications;

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifPullMessagesResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            // When the answer has no NotificationMessage elements, Notifications is an empty list,
            // not null, because the property initializer creates the list first.
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            return body == null ? null : new OnvifPullMessagesResponse(body);
        }
    }
}
