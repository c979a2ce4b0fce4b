/*
 * Event payload reporting a point's state alongside an area number and that area's state, plus the
 * source name, host and point name. Every value is fixed at construction and exposed through
 * read-only properties.
 */
using System;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    public class PointStateEventArgs : EventArgs
    {
        private string m_name;
        private string m_hostName;
        private ushort m_pointNumber;
        private string m_pointName;
        private ushort m_areaNumber;
        private PointStatus m_pointState;
        private AreaStatus m_areaState;

        public string Name => m_name;

        public string HostName => m_hostName;

        public ushort PointNumber => m_pointNumber;

        public string PointName => m_pointName;

        public ushort AreaNumber => m_areaNumber;

        public PointStatus PointState => m_pointState;

        public AreaStatus AreaState => m_areaState;

        /// <summary>
        /// Takes the point number before the point name, and the point's state before the area's
        /// state; all values are stored as passed, without checks.
        /// </summary>
        public PointStateEventArgs(string name, string host, ushort pointNumber, string pointName, ushort areaNumber, PointStatus state, AreaStatus areaState)
        {
            m_name = name;
            m_hostName = host;
            m_pointName = pointName;
            m_pointNumber = pointNumber;
            m_areaNumber = areaNumber;
            m_pointState = state;
            m_areaState = areaState;
        }
    }
}
