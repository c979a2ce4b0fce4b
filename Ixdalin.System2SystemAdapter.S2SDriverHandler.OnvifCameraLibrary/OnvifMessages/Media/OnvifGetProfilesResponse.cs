using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Answer to GetProfiles: the media profiles.
    /// </summary>
    public class OnvifGetProfilesResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:GetProfilesResponse.
        /// </summary>
        [XmlRoot("GetProfilesResponse", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifGetProfilesResponseBody", Namespace = MediaServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the profiles.
            /// </summary>
            [XmlElement("Profiles")]
            public List<Profile> Profiles { get; set; } = new List<Profile>();
        }

        /// <summary>
        /// tt:Profile.
        /// </summary>
        [XmlType("Profile", Namespace = SchemaNamespace)]
        public class Profile
        {
        #pragma warning disable IDE1006
            /// <summary>
            /// Gets or sets the token.
            /// </summary>
            [XmlAttribute]
            public string token { get; set; }
        #pragma warning restore IDE1006

            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            public string Name { get; set; }
        }

        /// <summary>
        /// Private, so only CreateObject builds this, always with a non-null body and no
        /// credentials.
        /// </summary>
        private OnvifGetProfilesResponse(ResponseBody body)
            : base(OnvifMessageType.GetProfilesResponse, null, body)
        {
        }

        /// <summary>
        /// Profiles exposes this body's own list. MediaProfiles builds a fresh copy on each read.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the profiles.
        /// </summary>
        public List<Profile> Profiles => Response.Profiles;

        /// <summary>
        /// Gets the names of the profiles by their tokens.
        /// </summary>
        public IDictionary<string, string> MediaProfiles
        {
            get
            {
                var profiles = new Dictionary<string, string>();
                foreach (Profile profile in Response.Profiles)
                {
                    // Profiles without a token are skipped. A null key would make the dictionary
                    // throw.
                    if (!string.IsNullOrEmpty(profile.token))
                    {
                        // A repeated token keeps the last name: tokens P and P named X then Y give
                        // {P: Y}. A profile without a Name maps to null.
                        profiles[profile.token] = profile.Name;
                    }
                }
                return profiles;
            }
        }

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifGetProfilesResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            return body == null ? null : new OnvifGetProfilesResponse(body);
        }
    }
}
