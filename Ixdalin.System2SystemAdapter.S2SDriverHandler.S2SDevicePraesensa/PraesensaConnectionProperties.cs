/*
 * Holds the connection settings for one device: host or IP, user name, password and a secure flag.
 * The values are fixed at construction. Equality and hashing are by value, so two instances built
 * from the same four values compare equal and hash alike.
 */
using System;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDevicePraesensa
{
    public class PraesensaConnectionProperties
    {
        private readonly string m_hostOrIp;        
        private readonly string m_userName;
        private readonly string m_password;
        private readonly bool m_bSecure;

        //Property
        public string HostOrIp => m_hostOrIp;
        public string Username => m_userName;
        public string Password => m_password;
        public bool Secure => m_bSecure;

        //constructor.        
        public PraesensaConnectionProperties(string hostOrIp, string userName, string password, bool bSecure)
        {            
            // The host is required, so null throws ArgumentNullException. A null user name or
            // password becomes an empty string, so Equals and GetHashCode never meet a null field.
            m_hostOrIp = hostOrIp ?? throw new ArgumentNullException(nameof(hostOrIp));
            m_userName = userName ?? string.Empty;
            m_password = password ?? string.Empty;
            m_bSecure = bSecure;
        }

        #region overrides
        public override bool Equals(Object? obj)
        {
            // Comparing runtime types means a derived instance never equals a base instance, even
            // when every field matches.
            if (obj == null || !this.GetType().Equals(obj.GetType()))
            {
                return false;
            }
            PraesensaConnectionProperties? temp = (PraesensaConnectionProperties)obj;
            return temp.m_hostOrIp == m_hostOrIp &&            
                    temp.m_userName == m_userName &&
                    temp.m_password == m_password &&
                    temp.m_bSecure == m_bSecure;
        }

        public override int GetHashCode()
        {
            // XOR of the ordinal field hashes stays consistent with Equals, because string == is
            // also ordinal.
            return m_hostOrIp.GetHashCode(StringComparison.Ordinal) ^
                   m_userName.GetHashCode(StringComparison.Ordinal) ^
                   m_password.GetHashCode(StringComparison.Ordinal) ^
                   m_bSecure.GetHashCode();
        }
        #endregion
    }
}
