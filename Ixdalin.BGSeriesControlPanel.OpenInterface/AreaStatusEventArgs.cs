/*
 * Immutable event payload reporting an area's status, together with the source name, host, area
 * number and area name. Every value is set once in the constructor and exposed only through
 * read-only properties.
 */
using System;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    public class AreaStatusEventArgs : EventArgs
    {
        private string m_name;
        private string m_hostName;
        private ushort m_areaNumber;
        private string m_areaName;
        private AreaStatus m_status;

        public string Name => m_name;

        public string HostName => m_hostName;

        public string AreaName => m_areaName;

        public ushort AreaNumber => m_areaNumber;

        public AreaStatus Status => m_status;

        /// <summary>
        /// Stores each argument as passed, with no null or range checks.
        /// </summary>
        public AreaStatusEventArgs(string name, string host, string areaName, ushort nr, AreaStatus status)
        {
            m_name = name;
            m_hostName = host;
            m_areaName = areaName;
            m_areaNumber = nr;
            m_status = status;
        }
    }
}
