using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Media service DeleteProfile: remove a media profile.
    /// </summary>
    public class OnvifDeleteProfile : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:DeleteProfile.
        /// </summary>
        [XmlRoot("DeleteProfile", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifDeleteProfileBody", Namespace = MediaServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the token of the media profile.
            /// </summary>
            public string ProfileToken { get; set; }
        }

        /// <summary>
        /// This constructor is private. CreateObject passes null credentials, and SendMessage
        /// passes the caller's credentials.
        /// </summary>
        private OnvifDeleteProfile(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.DeleteProfile, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifDeleteProfile CreateObject(OnvifLogger logger, string rawstring)
        {
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            // A parsed request gets no credentials.
            return body == null ? null : new OnvifDeleteProfile(null, body);
        }

        /// <summary>
        /// Send trt:DeleteProfile to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string profileToken, out OnvifCommunicationError errorCode, int timeout = OnvifCamera.MessageTimeOut)
        {
            // The profile token is the only field sent.
            var request = new OnvifDeleteProfile(credentials, new RequestBody() { ProfileToken = profileToken });
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out errorCode, timeout);
            // No dedicated answer class is used. The generic OnvifResponse gets
            // DeleteProfileResponse as both the message type and the element name, and the two
            // must stay in step.
            return OnvifResponse.CreateObject(logger, OnvifMessageType.DeleteProfileResponse, "DeleteProfileResponse", response);
        }
    }
}
