using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Events
{
    /// <summary>
    /// Answer to Unsubscribe.
    /// </summary>
    public class OnvifPullPointUnsubscribeResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element wsnt:UnsubscribeResponse.
        /// </summary>
        [XmlRoot("UnsubscribeResponse", Namespace = WsntNamespace)]
        [XmlType("OnvifPullPointUnsubscribeResponseBody", Namespace = WsntNamespace)]
        public class ResponseBody
        {

        }

        /// <summary>
        /// ResponseBody maps no fields. A non-null instance therefore means only that a
        /// wsnt:UnsubscribeResponse element parsed.
        /// </summary>
        private OnvifPullPointUnsubscribeResponse(ResponseBody body)
            : base(OnvifMessageType.PullPointUnsubscribeRequestResponse, null, body)
        {
        }

        private ResponseBody Response => (ResponseBody)Body;



        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifPullPointUnsubscribeResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            // OnvifPullPointUnsubscribeRequest.SendMessage returns this value unchanged, so a null
            // there also covers a parse failure.
            return body == null ? null : new OnvifPullPointUnsubscribeResponse(body);
        }
    }
}
