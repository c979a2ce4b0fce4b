using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service CreateProfile: a new, empty media profile.
    /// </summary>
    public class OnvifCreateProfile : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:CreateProfile.
        /// </summary>
        [XmlRoot("CreateProfile", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifCreateProfileBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the name of the profile.
            /// </summary>
            public string Name { get; set; }
        }

        /// <summary>
        /// This constructor is private. CreateObject passes null credentials, and SendMessage
        /// passes the caller's credentials.
        /// </summary>
        private OnvifCreateProfile(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.CreateProfile, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifCreateProfile CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A parsed request gets no credentials.
            return body == null ? null : new OnvifCreateProfile(null, body);
        }

        /// <summary>
        /// Send trt:CreateProfile to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifCreateProfileResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string name, out OnvifCommunicationError errorCode, int timeout = OnvifCamera.MessageTimeOut)
        {
            // The request carries only the name and no token, so the token of the new profile is
            // known only from the answer.
            var request = new OnvifCreateProfile(credentials, new RequestBody() { Name = name });
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out errorCode, timeout);
            // Returns null on a parse failure. errorCode comes from the transport step alone.
            return OnvifCreateProfileResponse.CreateObject(logger, response);
        }
    }
}
