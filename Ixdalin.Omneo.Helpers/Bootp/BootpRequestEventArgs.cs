using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Ixdalin.Omneo.Helpers.Bootp
{
    /// <summary>
    /// Encapsulates details of BOOTP requests in order to allow
    /// event handling for the BOOTP server.
    /// </summary>
    public class BootpRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Returned by the string properties whenever the matching value is null, so those
        /// properties never return null.
        /// </summary>
        private const string UNKNOWN_STRING = "<unknown>";

        private BootpRequestState m_state;
        private PhysicalAddress m_physicalAddress;
        private int m_secondsBooting;
        private IPAddress m_clientAddress;
        private IPAddress m_assignedAddress;

        /// <summary>
        /// Returns the state of the BOOTP request
        /// </summary>
        public BootpRequestState State
        {
            get { return m_state; }
        }

        /// <summary>
        /// Returns the hardware/physical address of the requesting client as
        /// a string of hex digits.
        /// </summary>
        public string PhysicalAddress
        {
            get 
            {
                // PhysicalAddress.ToString gives uppercase hex digits without separators, for
                // example "001122AABBCC".
                if (m_physicalAddress != null)
                {
                    return m_physicalAddress.ToString();
                }
                else
                {
                    return UNKNOWN_STRING;
                }
            }
        }

        /// <summary>
        /// Returns the number of seconds that the client has been booting.
        /// </summary>
        public int SecondsBooting
        {
            get { return m_secondsBooting; }
        }

        /// <summary>
        /// Returns the IP address that the client says it should be given. This
        /// may well differ from the IP address actually assigned.
        /// </summary>
        public string ClientAddress
        {
            get
            {
                if (m_clientAddress != null)
                {
                    // This is the address the client reported, not necessarily the one assigned.
                    return m_clientAddress.ToString();
                }
                else
                {
                    return UNKNOWN_STRING;
                }
            }
        }

        /// <summary>
        /// Returns the IP address that the client has been given (or "&lt;unknown&gt;"
        /// if it was not given one.)
        /// </summary>
        public string AssignedAddress
        {
            get
            {
                if (m_assignedAddress != null)
                {
                    return m_assignedAddress.ToString();
                }
                else
                {
                    return UNKNOWN_STRING;
                }
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        internal BootpRequestEventArgs(BootpRequestState state, PhysicalAddress physicalAddress, int secondsBooting, IPAddress clientAddress, IPAddress assignedAddress)
        {
            m_state = state;
            m_physicalAddress = physicalAddress;
            m_secondsBooting = secondsBooting;
            m_clientAddress = clientAddress;
            m_assignedAddress = assignedAddress;
        }
    }
}
