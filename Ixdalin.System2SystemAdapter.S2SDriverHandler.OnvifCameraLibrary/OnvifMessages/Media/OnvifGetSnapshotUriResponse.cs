using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Answer to GetSnapshotUri.
    /// </summary>
    public class OnvifGetSnapshotUriResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetSnapshotUriResponse.
        /// </summary>
        [XmlRoot("GetSnapshotUriResponse", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetSnapshotUriResponseBody", Namespace = MediaServiceNamespace)]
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
        [XmlType("OnvifGetSnapshotUriResponseMediaUri", Namespace = SchemaNamespace)]
        public class MediaUriType
        {
            /// <summary>
            /// Gets or sets the uri.
            /// </summary>
            public string Uri { get; set; }
        }

        /// <summary>
        /// Private, so CreateObject is the only way in and the body is always a ResponseBody.
        /// </summary>
        private OnvifGetSnapshotUriResponse(ResponseBody body)
            : base(OnvifMessageType.GetSnapshotUriResponse, null, body)
        {
        }

        /// <summary>
        /// The cast holds because of the private constructor. SnapshotUri trims the text and
        /// accepts only absolute uris, so a relative path or a missing MediaUri gives null.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the uri; null if the device gave none or no valid one.
        /// </summary>
        public Uri SnapshotUri => Uri.TryCreate(Response.MediaUri?.Uri?.Trim(), UriKind.Absolute, out Uri uri) ? uri : null;

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetSnapshotUriResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            // Null when the answer does not parse.
            return body == null ? null : new OnvifGetSnapshotUriResponse(body);
        }
    }
}
