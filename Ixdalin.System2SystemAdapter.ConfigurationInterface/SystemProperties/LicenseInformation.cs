/*
 * Reports one license as a data contract: its name, the system type it applies to, and how many
 * licenses are activated and used.
 */
using System;
using System.Runtime.Serialization;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties
{
    [DataContract]
    public class LicenseInformation
    {
        private string m_licenseName;
        private string m_systemTypeName;
        private int m_activatedLicenseCount;
        private int m_usedLicenseCount;

        /// <summary>
        /// Leaves LicenseName null and both counts at zero until the properties are set.
        /// </summary>
        public LicenseInformation() : base()
        {
        }


        /// <summary>
        /// Only licenseName is required. systemTypeName may be null and neither count is checked,
        /// so negative counts, or a used count above the activated count, are stored as given.
        /// </summary>
        public LicenseInformation(string licenseName, string systemTypeName, int activatedLicenseCount, int usedLicenseCount) : base()
        {
            m_licenseName = licenseName ?? throw new ArgumentNullException(nameof(licenseName));
            m_systemTypeName = systemTypeName;
            m_activatedLicenseCount = activatedLicenseCount;
            m_usedLicenseCount = usedLicenseCount;
        }


        [DataMember]
        public string LicenseName {
            get { return m_licenseName; }
            set { m_licenseName = value; }
        }

        [DataMember]
        public string SystemTypeName {
            get { return m_systemTypeName; }
            set { m_systemTypeName = value; }
        }

        [DataMember]
        public int ActivatedLicenseCount {
            get { return m_activatedLicenseCount; }
            set { m_activatedLicenseCount = value; }
        }

        [DataMember]
        public int UsedLicenseCount {
            get { return m_usedLicenseCount; }
            set { m_usedLicenseCount = value; }
        }
    };

}
