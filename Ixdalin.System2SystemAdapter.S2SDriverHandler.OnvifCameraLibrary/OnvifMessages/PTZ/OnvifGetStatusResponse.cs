using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// Answer to GetStatus: the position of the camera.
    /// </summary>
    public class OnvifGetStatusResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:GetStatusResponse.
        /// </summary>
        [XmlRoot("GetStatusResponse", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifGetStatusResponseBody", Namespace = PtzServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the status.
            /// </summary>
            public PTZStatus PTZStatus { get; set; }
        }

        /// <summary>
        /// tt:PTZStatus.
        /// </summary>
        [XmlType("PTZStatus", Namespace = SchemaNamespace)]
        public class PTZStatus
        {
            /// <summary>
            /// Gets or sets the position.
            /// </summary>
            public OnvifPtzVector Position { get; set; }
        }

        /// <summary>
        /// Answers carry no credentials, so null is passed.
        /// </summary>
        private OnvifGetStatusResponse(ResponseBody body)
            : base(OnvifMessageType.GetStatusResponse, null, body)
        {
        }

        /// <summary>
        /// The cast holds because the only constructor takes a ResponseBody. A missing PTZStatus,
        /// Position, PanTilt or Zoom reads as 0, so a reported 0 and a missing value look the same.
        /// The zoom value comes from Zoom.x.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the pan position.
        /// </summary>
        public float PositionX => Response.PTZStatus?.Position?.PanTilt?.x ?? 0;

        /// <summary>
        /// Gets the tilt position.
        /// </summary>
        public float PositionY => Response.PTZStatus?.Position?.PanTilt?.y ?? 0;

        /// <summary>
        /// Gets the zoom position.
        /// </summary>
        public float PositionZ => Response.PTZStatus?.Position?.Zoom?.x ?? 0;

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetStatusResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            // A null body from ReadBody yields null, so a response object always has a body.
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            return body == null ? null : new OnvifGetStatusResponse(body);
        }
    }
}
