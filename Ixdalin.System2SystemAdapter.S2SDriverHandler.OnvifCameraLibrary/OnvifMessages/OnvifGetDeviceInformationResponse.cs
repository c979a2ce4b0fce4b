using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Answer to GetDeviceInformation.
    /// </summary>
    public class OnvifGetDeviceInformationResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tds:GetDeviceInformationResponse.
        /// </summary>
        [XmlRoot("GetDeviceInformationResponse", Namespace = DeviceServiceNamespace)]
        [XmlType("OnvifGetDeviceInformationResponseBody", Namespace = DeviceServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the Manufacturer.
            /// </summary>
            public string Manufacturer { get; set; }

            /// <summary>
            /// Gets or sets the Model.
            /// </summary>
            public string Model { get; set; }

            /// <summary>
            /// Gets or sets the FirmwareVersion.
            /// </summary>
            public string FirmwareVersion { get; set; }

            /// <summary>
            /// Gets or sets the SerialNumber.
            /// </summary>
            public string SerialNumber { get; set; }

            /// <summary>
            /// Gets or sets the HardwareId.
            /// </summary>
            public string HardwareId { get; set; }
        }

        /// <summary>
        /// Only constructor, and it takes a ResponseBody, so the cast in Response always holds. An
        /// answer carries no credentials.
        /// </summary>
        private OnvifGetDeviceInformationResponse(ResponseBody body)
            : base(OnvifMessageType.GetDeviceInformationResponse, null, body)
        {
        }

        /// <summary>
        /// Every public property reads through this cast. Each returns null when the device leaves
        /// that element out, because XmlSerializer leaves a missing string property unset.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the Manufacturer.
        /// </summary>
        public string Manufacturer => Response.Manufacturer;

        /// <summary>
        /// Gets the Model.
        /// </summary>
        public string Model => Response.Model;

        /// <summary>
        /// Gets the FirmwareVersion.
        /// </summary>
        public string FirmwareVersion => Response.FirmwareVersion;

        /// <summary>
        /// Gets the SerialNumber.
        /// </summary>
        public string SerialNumber => Response.SerialNumber;

        /// <summary>
        /// Gets the HardwareId.
        /// </summary>
        public string HardwareId => Response.HardwareId;

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetDeviceInformationResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            // The whole answer is rejected only when the body cannot be read. Missing fields still
            // give an object.
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            // Null body gives a null response, matching the documented return.
            return body == null ? null : new OnvifGetDeviceInformationResponse(body);
        }
    }
}
