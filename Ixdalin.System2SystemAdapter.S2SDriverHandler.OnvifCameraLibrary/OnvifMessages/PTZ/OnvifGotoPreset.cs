using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// PTZ service GotoPreset: move the camera to a preset.
    /// </summary>
    public class OnvifGotoPreset : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tptz:GotoPreset.
        /// </summary>
        [XmlRoot("GotoPreset", Namespace = PtzServiceNamespace)]
        [XmlType("OnvifGotoPresetBody", Namespace = PtzServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the token of the media profile.
            /// </summary>
            public string ProfileToken { get; set; }

            /// <summary>
            /// Gets or sets the token of the preset.
            /// </summary>
            public string PresetToken { get; set; }
        }

        /// <summary>
        /// Private so that instances come only from CreateObject or SendMessage, which always
        /// supply a body.
        /// </summary>
        private OnvifGotoPreset(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.GotoPreset, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGotoPreset CreateObject(OnvifLogger logger, string rawstring)
        {
            // A null body from ReadBody yields null rather than a message without a body. The
            // parsed request carries no credentials.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            return body == null ? null : new OnvifGotoPreset(null, body);
        }

        /// <summary>
        /// Send tptz:GotoPreset to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string profileToken, string presetToken, int timeout = OnvifCamera.MessageTimeOut)
        {
            // Both tokens are sent as given, with no check that the preset belongs to the profile.
            var request = new OnvifGotoPreset(credentials, new RequestBody() { ProfileToken = profileToken, PresetToken = presetToken });
            // The out value is discarded. Only the answer text is parsed.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out _, timeout);
            // The element name must match the answer's operation element.
            return OnvifResponse.CreateObject(logger, OnvifMessageType.GotoPresetResponse, "GotoPresetResponse", response);
        }
    }
}
