using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// PTZ service GetPresets: the presets of a profile.
    /// </summary>
    public class OnvifGetPresets : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:GetPresets.
        /// </summary>
        [XmlRoot("GetPresets", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifGetPresetsBody", Namespace = PtzServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the token of the media profile.
            /// </summary>
            public string ProfileToken { get; set; }
        }

        /// <summary>
        /// Private so that instances come only from CreateObject or SendMessage.
        /// </summary>
        private OnvifGetPresets(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GetPresets, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetPresets CreateObject(OnvifLogger logger, string rawstring)
        {
            // A null body from ReadBody yields null. The parsed request carries no credentials.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            return body == null ? null : new OnvifGetPresets(null, body);
        }

        /// <summary>
        /// Send tptz:GetPresets to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifGetPresetsResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string profileToken, int timeout = OnvifCamera.MessageTimeOut)
        {
            // profileToken is sent as given, whether null or empty.
            var request = new OnvifGetPresets(credentials, new RequestBody() { ProfileToken = profileToken });
            // The out value is discarded. Only the answer text is parsed.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            // A null from OnvifGetPresetsResponse.CreateObject is passed straight on.
            return OnvifGetPresetsResponse.CreateObject(logger, response);
        }
    }
}
