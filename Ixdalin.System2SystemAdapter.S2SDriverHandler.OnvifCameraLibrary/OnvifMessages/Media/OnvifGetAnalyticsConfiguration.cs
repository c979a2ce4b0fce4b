using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media2 service GetAnalyticsConfigurations: the video analytics configurations of the device.
    /// </summary>
    public class OnvifGetAnalyticsConfiguration : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tr2:GetAnalyticsConfigurations.
        /// </summary>
        [XmlRoot("GetAnalyticsConfigurations", Namespace = Media2ServiceNamespace)]
        [XmlType("OnvifGetAnalyticsConfigurationBody", Namespace = Media2ServiceNamespace)]
        public class RequestBody
        {
        }

        /// <summary>
        /// This constructor is private. CreateObject passes null credentials, and SendMessage
        /// passes the caller's credentials.
        /// </summary>
        private OnvifGetAnalyticsConfiguration(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetAnalyticsConfigurations, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetAnalyticsConfiguration CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A parsed request gets no credentials.
            return body == null ? null : new OnvifGetAnalyticsConfiguration(null, body);
        }

        /// <summary>
        /// Send tr2:GetAnalyticsConfigurations to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetAnalyticsConfigurationResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, int timeout = OnvifCamera.MessageTimeOut)
        {
            // The body is empty, so no configuration or profile token narrows the request.
            var request = new OnvifGetAnalyticsConfiguration(credentials, new RequestBody());
            // The communication error code is discarded, because this sender has no errorCode out
            // parameter.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            // The body is in the Media2 namespace, so url has to reach a service that understands
            // it.
            return OnvifGetAnalyticsConfigurationResponse.CreateObject(logger, response);
        }
    }
}
