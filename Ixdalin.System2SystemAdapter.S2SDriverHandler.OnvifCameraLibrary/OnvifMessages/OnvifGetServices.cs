using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Device service GetServices: the services of the device with their addresses.
    /// </summary>
    public class OnvifGetServices : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tds:GetServices.
        /// </summary>
        [XmlRoot("GetServices", Namespace = DeviceServiceNamespace)]
        [XmlType("OnvifGetServicesBody", Namespace = DeviceServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets a value indicating whether the capabilities of each service are asked too.
            /// </summary>
            public bool IncludeCapability { get; set; }
        }

        /// <summary>
        /// Only constructor. Parsed requests get null credentials; sent requests get the caller's.
        /// </summary>
        private OnvifGetServices(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetServices, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetServices CreateObject(OnvifLogger logger, string rawstring)
        {
            // A parsed request keeps whatever IncludeCapability the sender gave; a missing element
            // leaves it false.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null body gives a null message.
            return body == null ? null : new OnvifGetServices(null, body);
        }

        /// <summary>
        /// Send tds:GetServices to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetServicesResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, out OnvifCommunicationError errorCode, int timeout = OnvifCamera.MessageTimeOut)
        {
            // Capabilities are not asked for. The response body reads only Namespace and XAddr of
            // each service.
            var request = new OnvifGetServices(credentials, new RequestBody() { IncludeCapability = false });
            // errorCode is handed back to the caller, so a null result can be told apart by its
            // cause.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out errorCode, timeout);
            return OnvifGetServicesResponse.CreateObject(logger, response);
        }
    }
}
