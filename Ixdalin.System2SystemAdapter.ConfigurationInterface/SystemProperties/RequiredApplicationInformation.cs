using System;
using System.Runtime.Serialization;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties
{
    [DataContract]
    public class RequiredApplicationInformation
    {
        private string m_applicationName;
        private string m_minimumRequiredVersion;

        public RequiredApplicationInformation() : base()
        {
        }

        /// <summary>
        /// Both values are required. The version is kept as a plain string and is never parsed or
        /// compared here. The parameterless constructor and the setters allow null.
        /// </summary>
        public RequiredApplicationInformation(string applicationName, string minimumRequiredVersion)
        {
            m_applicationName = applicationName ?? throw new ArgumentNullException(nameof(applicationName));
            m_minimumRequiredVersion = minimumRequiredVersion ?? throw new ArgumentNullException(nameof(minimumRequiredVersion));
        }

        [DataMember]
        public string ApplicationName {
            get { return m_applicationName; }
            set { m_applicationName = value; }
        }

        [DataMember]
        public string MinimumRequiredVersion {
            get { return m_minimumRequiredVersion; }
            set { m_minimumRequiredVersion = value; }
        }
    }

}
