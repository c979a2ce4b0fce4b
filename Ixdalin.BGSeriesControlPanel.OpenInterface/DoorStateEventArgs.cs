/*
 * Event payload for a door state change, carrying the previous and new raw state bytes along with
 * source name, host and door name. Each flag property tests one bit of the new state, and each
 * matching Changed property XORs the old and new bytes to report whether that bit differs. Locked
 * is not a bit of its own but the case where the whole new byte is zero.
 */
using System;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    public class DoorStateEventArgs : EventArgs
    {
        private string m_name;
        private string m_host;
        private string m_doorName;
        private byte m_oldStatus;
        private byte m_status;

        public string Name => m_name;

        public string HostName => m_host;

        public string DoorName => m_doorName;

        #region Door bit status getter

        public byte OldState => m_oldStatus;

        public byte NewState => m_status;

        /// <summary>
        /// Bits run from 0x01 for IsNotDefined up to 0x80 for Unlocked, one flag per bit, and
        /// several can be set at once.
        /// </summary>
        public bool IsNotDefined => ((m_status & 0x01) != 0);

        public bool IsCycling => ((m_status & 0x02) != 0);

        public bool InSdiFailure => ((m_status & 0x04) != 0);

        public bool NotInstalled => ((m_status & 0x08) != 0);

        public bool InDiagnosticMode => ((m_status & 0x10) != 0);

        public bool InLearnMode => ((m_status & 0x20) != 0);

        public bool Secured => ((m_status & 0x40) != 0);

        public bool Unlocked => ((m_status & 0x80) != 0);

        /// <summary>
        /// Example: state 0x40 gives Secured true and Locked false, since any set bit makes Locked
        /// false.
        /// </summary>
        public bool Locked => (m_status == 0x00);

        public bool IsNotDefinedChanged => (((m_status ^ m_oldStatus) & 0x01) != 0);

        public bool IsCyclingChanged => (((m_status ^ m_oldStatus) & 0x02) != 0);

        public bool InSdiFailureChanged => (((m_status ^ m_oldStatus) & 0x04) != 0);

        public bool NotInstalledChanged => (((m_status ^ m_oldStatus) & 0x08) != 0);

        public bool InDiagnosticModeChanged => (((m_status ^ m_oldStatus) & 0x10) != 0);

        public bool InLearnModeChanged => (((m_status ^ m_oldStatus) & 0x20) != 0);

        public bool SecuredChanged => (((m_status ^ m_oldStatus) & 0x40) != 0);

        public bool UnlockedChanged => (((m_status ^ m_oldStatus) & 0x80) != 0);

        /// <summary>
        /// Example: old 0x00 and new 0x80 make both LockedChanged and UnlockedChanged true.
        /// </summary>
        public bool LockedChanged => ((m_status == 0x00) ^ (m_oldStatus == 0x00));

        #endregion Door bit status getter

        public DoorStateEventArgs(string name, string host, string doorName, byte oldStatus, byte newStatus)
        {
            m_name = name;
            m_host = host;
            m_doorName = doorName;
            m_oldStatus = oldStatus;
            m_status = newStatus;
        }
    }
}
