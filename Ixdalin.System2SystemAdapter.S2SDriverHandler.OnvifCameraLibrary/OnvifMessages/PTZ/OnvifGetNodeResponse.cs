using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// Answer to GetNode: the home support and auxiliary commands of a PTZ node.
    /// </summary>
    public class OnvifGetNodeResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:GetNodeResponse.
        /// </summary>
        [XmlRoot("GetNodeResponse", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifGetNodeResponseBody", Namespace = PtzServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the node.
            /// </summary>
            public Node PTZNode { get; set; }
        }

        /// <summary>
        /// tt:PTZNode.
        /// </summary>
        [XmlType("PTZNode", Namespace = SchemaNamespace)]
        public class Node
        {
            /// <summary>
            /// Gets or sets a value indicating whether the node supports a home position.
            /// </summary>
            public bool HomeSupported { get; set; }

            /// <summary>
            /// Gets or sets the auxiliary commands.
            /// </summary>
            [XmlElement("AuxiliaryCommands")]
            public List<string> AuxiliaryCommands { get; set; } = new List<string>();
        }

        /// <summary>
        /// Answers carry no credentials, so null is passed.
        /// </summary>
        private OnvifGetNodeResponse(ResponseBody body)
            : base(OnvifMessageType.GetNodeResponse, null, body)
        {
        }

        /// <summary>
        /// The cast holds because the only constructor takes a ResponseBody. With no PTZNode in the
        /// answer, HomeSupported reads false and AuxiliaryCommands gives a new empty list.
        /// Otherwise AuxiliaryCommands returns the node's own list, so changes to it are seen by
        /// later readers.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets a value indicating whether the node supports a home position.
        /// </summary>
        public bool HomeSupported => Response.PTZNode?.HomeSupported ?? false;

        /// <summary>
        /// Gets the auxiliary commands of the node.
        /// </summary>
        public List<string> AuxiliaryCommands => Response.PTZNode?.AuxiliaryCommands ?? new List<string>();

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetNodeResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            // A null body from ReadBody yields null, so a response object always has a body.
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            return body == null ? null : new OnvifGetNodeResponse(body);
        }
    }
}
