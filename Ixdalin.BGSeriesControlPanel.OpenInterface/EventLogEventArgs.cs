/*
 * Event payload carrying one text entry for a host along with a NewEvent flag as given by the
 * caller; the values are set in the constructor and are read-only afterward.
 */
using System;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    public class EventLogEventArgs : EventArgs
    {
        private string m_hostName;
        private bool m_newEvent;
        private string m_eventText;

        public string HostName => m_hostName;

        public bool NewEvent => m_newEvent;

        public string EventText => m_eventText;

        public EventLogEventArgs(string host, bool isNew, string txt)
        {
            m_hostName = host;
            m_newEvent = isNew;
            m_eventText = txt;
        }
    }
}
