using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Answer to GetStreamUri.
    /// </summary>
    public class OnvifGetStreamUriResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetStreamUriResponse.
        /// </summary>
        [XmlRoot("GetStreamUriResponse", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetStreamUriResponseBody", Namespace = MediaServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the media uri.
            /// </summary>
            public MediaUriType MediaUri { get; set; }
        }

        /// <summary>
        /// tt:MediaUri.
        /// </summary>
        [XmlType("OnvifGetStreamUriResponseMediaUri", Namespace = SchemaNamespace)]
        public class MediaUriType
        {
            /// <summary>
            /// Gets or sets the uri.
            /// </summary>
            public string Uri { get; set; }
        }

        /// <summary>
        /// Private, so CreateObject is the only way in and Body is always a ResponseBody.
        /// </summary>
        private OnvifGetStreamUriResponse(ResponseBody body)
            : base(OnvifMessageType.GetStreamUriResponse, null, body)
        {
        }

        /// <summary>
        /// The cast relies on the private constructor. StreamUri trims the text and accepts only
        /// absolute uris, so a relative uri or a missing MediaUri gives null.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the uri; null if the device gave none or no valid one.
        /// </summary>
        public Uri StreamUri => Uri.TryCreate(Response.MediaUri?.Uri?.Trim(), UriKind.Absolute, out Uri uri) ? uri : null;

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetStreamUriResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            // Null when the answer does not parse.
            return body == null ? null : new OnvifGetStreamUriResponse(body);
        }
    }
}
