/*
 * Holds the host, user name and password used to reach a device, set once, with value equality so
 * that instances with the same three strings compare equal and hash alike.
 */
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.Omneo.Helpers;
using Ixdalin.Brivavia.OpenInterface;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using System;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceBrivavia
{
    public class BrivaviaConnectionProperties
    {
        private readonly string m_hostOrIp;
        private readonly string m_userName;
        private readonly string m_password;

        public string HostOrIp => m_hostOrIp;

        public string Username => m_userName;

        public string Password => m_password;

        public BrivaviaConnectionProperties(string hostOrIp, string userName, string password)
        {
            m_hostOrIp = hostOrIp ?? throw new ArgumentNullException(nameof(hostOrIp));
            // A null user name or password becomes an empty string, so Equals and GetHashCode
            // never meet null; only the host is required.
            m_userName = userName != null ? userName : string.Empty;
            m_password = password != null ? password : string.Empty;
        }

        public override bool Equals(object obj)
        {
            // The runtime types must match, so a derived instance never equals a base one; the
            // strings are compared ordinally with ==.
            if (null == obj || !GetType().Equals(obj.GetType())) return false;
            BrivaviaConnectionProperties other = (BrivaviaConnectionProperties)obj;
            return ((other.m_hostOrIp == m_hostOrIp) && (other.m_userName == m_userName) && (other.m_password == m_password));
        }

        public override int GetHashCode()
        {
            // XOR of the three ordinal string hashes, so equal instances always give equal hashes.
            return (m_hostOrIp.GetHashCode(StringComparison.Ordinal) ^ m_userName.GetHashCode(StringComparison.Ordinal) ^ m_password.GetHashCode(StringComparison.Ordinal));
        }
    }
}
