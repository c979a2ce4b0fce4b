using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Answer to CreateProfile: the new profile.
    /// </summary>
    public class OnvifCreateProfileResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:CreateProfileResponse.
        /// </summary>
        [XmlRoot("CreateProfileResponse", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifCreateProfileResponseBody", Namespace = MediaServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the profile.
            /// </summary>
            public OnvifGetProfilesResponse.Profile Profile { get; set; }
        }

        /// <summary>
        /// Profile reuses the type from OnvifGetProfilesResponse, so the element is read with the
        /// same layout as in GetProfiles.
        /// </summary>
        private OnvifCreateProfileResponse(ResponseBody body)
            : base(OnvifMessageType.CreateProfileResponse, null, body)
        {
        }

        /// <summary>
        /// This cast holds because the private constructor accepts only a ResponseBody.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the token of the new profile.
        /// </summary>
        public string Token => Response.Profile?.token;

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifCreateProfileResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            // An answer without a Profile element still yields an instance, and Token is then
            // null. Callers need to check Token as well as the result.
            return body == null ? null : new OnvifCreateProfileResponse(body);
        }
    }
}
