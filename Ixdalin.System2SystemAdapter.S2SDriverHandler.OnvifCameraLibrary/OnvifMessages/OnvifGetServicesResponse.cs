using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Answer to GetServices: the addresses of the services.
    /// </summary>
    public class OnvifGetServicesResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tds:GetServicesResponse.
        /// </summary>
        [XmlRoot("GetServicesResponse", Namespace = DeviceServiceNamespace)]
        [XmlType("OnvifGetServicesResponseBody", Namespace = DeviceServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the services.
            /// </summary>
            [XmlElement("Service")]
            public List<Service> Services { get; set; } = new List<Service>();
        }

        /// <summary>
        /// tds:Service.
        /// </summary>
        [XmlType("Service", Namespace = DeviceServiceNamespace)]
        public class Service
        {
            /// <summary>
            /// Gets or sets the namespace of the service.
            /// </summary>
            public string Namespace { get; set; }

            /// <summary>
            /// Gets or sets the address of the service.
            /// </summary>
            public string XAddr { get; set; }
        }

        /// <summary>
        /// Only constructor, and it takes a ResponseBody, so the cast in Response always holds.
        /// </summary>
        private OnvifGetServicesResponse(ResponseBody body)
            : base(OnvifMessageType.GetServicesResponse, null, body)
        {
        }

        /// <summary>
        /// Services starts empty, so an answer without Service elements makes every address
        /// property null.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the address of the event service; null if there is none.
        /// </summary>
        public Uri EventServiceAddress => GetAddress(EventServiceNamespace);

        /// <summary>
        /// Gets the address of the media service; null if there is none.
        /// </summary>
        public Uri MediaServiceAddress => GetAddress(MediaServiceNamespace);

        /// <summary>
        /// Gets the address of the PTZ service; null if there is none.
        /// </summary>
        public Uri PtzServiceAddress => GetAddress(PtzServiceNamespace);

        /// <summary>
        /// Returns null unless a service with exactly this namespace exists and its XAddr parses as
        /// an absolute URI.
        /// </summary>
        private Uri GetAddress(string serviceNamespace)
        {
            // The first match wins when a namespace is listed twice. The device value is trimmed
            // but compared case-sensitively. A service without Namespace never matches.
            Service service = Response.Services.Find(s => serviceNamespace.Equals(s.Namespace?.Trim(), StringComparison.Ordinal));
            Uri address = null;
            // A found service whose XAddr is missing, blank or relative gives null, the same as no
            // service. Surrounding whitespace is trimmed before parsing.
            if (service != null && !Uri.TryCreate(service.XAddr?.Trim(), UriKind.Absolute, out address))
            {
                // Any parse failure must end as null, never as a partial address.
                address = null;
            }
            return address;
        }

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetServicesResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            return body == null ? null : new OnvifGetServicesResponse(body);
        }
    }
}
