/*
 * Data contract for the license features reported for a device, together with the device id and a
 * version.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixdalin.LicenseServer.ConfigurationInterface.SystemProperties
{
    /// <summary>
    /// List of License features <see cref="LicenseFeature"/>
    /// </summary>
    [DataContract]
    public class LicenseFeatures
    {
        [DataMember]
        public string deviceId
        {
            get { return m_deviceId; }
            set { m_deviceId = value; }
        }
        [DataMember]
        public string version
        {
            get { return m_version;}
            set { m_version = value; }
        }
        /// <summary>
        /// The setter copies the given collection into a new list, so later changes to the caller's
        /// collection do not show here; null becomes an empty list, and because the field also
        /// starts empty, the getter never returns null.
        /// </summary>
        [DataMember]
        public IReadOnlyCollection<LicenseFeature> licenses
        {
            set
            {
                if (value != null)
                {
                    m_licenses = new List<LicenseFeature>(value);
                }
                else
                {
                    m_licenses = new List<LicenseFeature>();
                }
            }
            get { return m_licenses; }
        }

        private string? m_deviceId;
        private string? m_version;
        private List<LicenseFeature> m_licenses = new List<LicenseFeature>();
    }
}
