/*
 * Holds an immutable pair of service type and service domain, both upper-cased with the invariant
 * culture at construction. Because of that normalization, the ordinal Equals and the hash treat
 * inputs that differ only in letter case as the same value, and ToString renders the pair as
 * TYPE.DOMAIN.
 */
using System;

namespace Ixdalin.Omneo.Helpers
{
    public class ServiceTypeDomain
    {
        #region Constructor
        public ServiceTypeDomain(string serviceType, string serviceDomain)
        {
            // IsNullOrEmpty means an empty string is rejected as well, and it is also reported as
            // ArgumentNullException.
            if (String.IsNullOrEmpty(serviceType))
                throw new ArgumentNullException("serviceType");
            if (String.IsNullOrEmpty(serviceDomain))
                throw new ArgumentNullException("serviceDomain");

            m_serviceType = serviceType.ToUpperInvariant();
            m_ServiceDomain = serviceDomain.ToUpperInvariant();
        }
        #endregion

        #region Public properties
        public String Type { get { return m_serviceType; } }
        public String Domain { get { return m_ServiceDomain; } }
        #endregion

        #region Public methods
        public override bool Equals(Object obj)
        {
            ServiceTypeDomain other = obj as ServiceTypeDomain;
            bool isEqual = false;
            if (other != null)
                isEqual = (other.Type.Equals(m_serviceType, StringComparison.Ordinal) &&
                    other.Domain.Equals(m_ServiceDomain, StringComparison.Ordinal));
            return isEqual;
        }

        public override int GetHashCode()
        {
            // Built from the same normalized strings that Equals compares, so instances that are
            // equal hash alike.
            return m_serviceType.GetHashCode() ^ m_ServiceDomain.GetHashCode();
        }

        public override String ToString()
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}", m_serviceType, m_ServiceDomain);
        }
        #endregion

        #region Private variables
        private String m_serviceType;
        private String m_ServiceDomain;
        #endregion
    }
}
