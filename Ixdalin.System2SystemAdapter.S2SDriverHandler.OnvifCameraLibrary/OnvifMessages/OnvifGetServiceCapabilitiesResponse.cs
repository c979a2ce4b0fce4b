using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Answer to the device service GetServiceCapabilities.
    /// </summary>
    public class OnvifGetServiceCapabilitiesResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tds:GetServiceCapabilitiesResponse.
        /// </summary>
        [XmlRoot("GetServiceCapabilitiesResponse", Namespace = DeviceServiceNamespace)]
        [XmlType("OnvifGetServiceCapabilitiesResponseBody", Namespace = DeviceServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the capabilities.
            /// </summary>
            public DeviceServiceCapabilities Capabilities { get; set; }
        }

        /// <summary>
        /// tds:DeviceServiceCapabilities.
        /// </summary>
        [XmlType("DeviceServiceCapabilities", Namespace = DeviceServiceNamespace)]
        public class DeviceServiceCapabilities
        {
            /// <summary>
            /// Gets or sets the miscellaneous capabilities.
            /// </summary>
            public MiscCapabilities Misc { get; set; }
        }

        /// <summary>
        /// tds:MiscCapabilities.
        /// </summary>
        [XmlType("MiscCapabilities", Namespace = DeviceServiceNamespace)]
        public class MiscCapabilities
        {
            /// <summary>
            /// Gets or sets the auxiliary commands.
            /// </summary>
            [XmlAttribute]
            public string AuxiliaryCommands { get; set; }
        }

        /// <summary>
        /// Only constructor, and it takes a ResponseBody, so the cast in Response always holds.
        /// </summary>
        private OnvifGetServiceCapabilitiesResponse(ResponseBody body)
            : base(OnvifMessageType.GetServiceCapabilitiesResponse, null, body)
        {
        }

        /// <summary>
        /// AuxiliaryCommands builds a new list on each read. A missing Capabilities, Misc or
        /// attribute gives an empty list. Only the space character separates entries and empty
        /// entries are dropped, so "a  b c" gives three entries: a, b, c. Tabs or newlines stay
        /// inside an entry.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the auxiliary commands the device supports (tds:Misc/@AuxiliaryCommands, a list separated by spaces).
        /// </summary>
        public List<string> AuxiliaryCommands => new List<string>((Response.Capabilities?.Misc?.AuxiliaryCommands ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries));

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetServiceCapabilitiesResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            // The answer is rejected only when the body cannot be read.
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            // Null body gives a null response.
            return body == null ? null : new OnvifGetServiceCapabilitiesResponse(body);
        }
    }
}
