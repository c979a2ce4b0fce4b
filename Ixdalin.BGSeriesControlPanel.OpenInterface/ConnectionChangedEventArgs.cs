/*
 * Event payload reporting a connection state for a source name and host, with Connected giving
 * that state; all three values are fixed at construction and only readable afterward.
 */
using System;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    public class ConnectionChangedEventArgs : EventArgs
    {
        private string m_name;
        private string m_hostName;
        private bool m_bConnected;

        public string Name => m_name;

        public string HostName => m_hostName;

        public bool Connected => m_bConnected;

        public ConnectionChangedEventArgs(string name, string host, bool connected)
        {
            m_name = name;
            m_hostName = host;
            m_bConnected = connected;
        }
    }
}
