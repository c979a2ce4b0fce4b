/*
 * Holds the host, port and password used to reach a panel as an immutable value with value
 * equality, so two instances with the same three fields compare equal and hash alike.
 */
using System;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    public class BGSeriesControlPanelConnectionProperties
    {
        private readonly string m_hostOrIp;
        private readonly int m_port;
        private readonly string m_password;

        public string HostOrIp => m_hostOrIp;

        public int Port => m_port;

        public string Password => m_password;

        public BGSeriesControlPanelConnectionProperties(string hostOrIp, int port, string password)
        {
            // A null host is rejected here because GetHashCode calls a method on it.
            if (hostOrIp == null)
            {
                throw new ArgumentNullException("hostOrIp");
            }

            m_hostOrIp = hostOrIp;
            m_port = port;
            // A null password becomes empty, so Equals treats null and empty as equal and
            // GetHashCode never calls a method on null.
            m_password = password ?? string.Empty;
        }

        public override bool Equals(object obj)
        {
            // The runtime types must match exactly, so an instance of a subclass never equals a
            // base instance.
            if ((obj == null) || (!GetType().Equals(obj.GetType())))
            {
                return false;
            }

            var b = (BGSeriesControlPanelConnectionProperties)obj;
            return ((b.m_hostOrIp == m_hostOrIp) && (b.m_port == m_port) && (b.m_password == m_password));
        }

        public override int GetHashCode()
        {
            return ((m_hostOrIp.GetHashCode(StringComparison.Ordinal) ^ m_password.GetHashCode(StringComparison.Ordinal)) ^ m_port.GetHashCode());
        }
    }
}
