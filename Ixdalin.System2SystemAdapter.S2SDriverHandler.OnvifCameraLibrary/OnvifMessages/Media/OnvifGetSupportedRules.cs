using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Analytics service GetSupportedRules: the rule types a video analytics configuration supports.
    /// </summary>
    public class OnvifGetSupportedRules : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tan:GetSupportedRules.
        /// </summary>
        [XmlRoot("GetSupportedRules", Namespace = AnalyticsServiceNamespace)]
        [XmlType("OnvifGetSupportedRulesBody", Namespace = AnalyticsServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the token of the configuration.
            /// </summary>
            public string ConfigurationToken { get; set; }
        }

        /// <summary>
        /// Private: built only by CreateObject, with null credentials, or by SendMessage, with the
        /// caller's credentials.
        /// </summary>
        private OnvifGetSupportedRules(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetSupportedRules, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetSupportedRules CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // Null when the envelope does not parse. A parsed request carries no credentials.
            return body == null ? null : new OnvifGetSupportedRules(null, body);
        }

        /// <summary>
        /// Send tan:GetSupportedRules to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetSupportedRulesResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string configurationToken, int timeout = OnvifCamera.MessageTimeOut)
        {
            var request = new OnvifGetSupportedRules(credentials, new RequestBody() { ConfigurationToken = configurationToken });
            // The error code is discarded, so a failed exchange shows only as a null return, with
            // no reason.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            // Anything that does not parse as a GetSupportedRulesResponse body yields null.
            return OnvifGetSupportedRulesResponse.CreateObject(logger, response);
        }
    }
}
