using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Analytics service GetRules: the rules of a video analytics configuration.
    /// </summary>
    public class OnvifGetRules : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tan:GetRules.
        /// </summary>
        [XmlRoot("GetRules", Namespace = AnalyticsServiceNamespace)]
        [XmlType("OnvifGetRulesBody", Namespace = AnalyticsServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the token of the configuration.
            /// </summary>
            public string ConfigurationToken { get; set; }
        }

        /// <summary>
        /// Private, so instances come only from CreateObject, without credentials, or from
        /// SendMessage, with them.
        /// </summary>
        private OnvifGetRules(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetRules, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetRules CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A request read from raw text has no credentials. An unreadable body gives null.
            return body == null ? null : new OnvifGetRules(null, body);
        }

        /// <summary>
        /// Send tan:GetRules to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetRulesResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string configurationToken, int timeout = OnvifCamera.MessageTimeOut)
        {
            // A null configurationToken is written with no ConfigurationToken element, because
            // XmlSerializer leaves out null strings.
            var request = new OnvifGetRules(credentials, new RequestBody() { ConfigurationToken = configurationToken });
            // The error code is discarded, so callers get only null on failure, with no reason.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            return OnvifGetRulesResponse.CreateObject(logger, response);
        }
    }
}
