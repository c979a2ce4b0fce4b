using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Answer to GetHostname.
    /// </summary>
    public class OnvifGetHostnameResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tds:GetHostnameResponse.
        /// </summary>
        [XmlRoot("GetHostnameResponse", Namespace = DeviceServiceNamespace)]
        [XmlType("OnvifGetHostnameResponseBody", Namespace = DeviceServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the host name information.
            /// </summary>
            public HostnameInformationType HostnameInformation { get; set; }
        }

        /// <summary>
        /// tt:HostnameInformation.
        /// </summary>
        [XmlType("HostnameInformation", Namespace = SchemaNamespace)]
        public class HostnameInformationType
        {
            /// <summary>
            /// Gets or sets the host name.
            /// </summary>
            public string Name { get; set; }
        }

        /// <summary>
        /// Only constructor, and it takes a ResponseBody, so the cast in Response always holds.
        /// </summary>
        private OnvifGetHostnameResponse(ResponseBody body)
            : base(OnvifMessageType.GetHostnameResponse, null, body)
        {
        }

        /// <summary>
        /// HostnameInformation is left null when the element is missing, which is why Hostname uses
        /// ?. and can return null.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the host name; null if the device has none.
        /// </summary>
        public string Hostname => Response.HostnameInformation?.Name;

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetHostnameResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            // A missing HostnameInformation still gives a response object; only an unreadable body
            // gives null.
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            // Null body gives a null response.
            return body == null ? null : new OnvifGetHostnameResponse(body);
        }
    }
}
