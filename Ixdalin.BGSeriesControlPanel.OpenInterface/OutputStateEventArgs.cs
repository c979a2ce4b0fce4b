/*
 * Immutable event payload reporting an output's state, identified by both its number and its name,
 * along with the source name and host. Values are stored as passed, with no validation.
 */
using System;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    public class OutputStateEventArgs : EventArgs
    {
        private string m_name;
        private string m_hostName;
        private ushort m_outputNumber;
        private string m_outputName;
        private OutputStatus m_outputState;

        public string Name => m_name;

        public string HostName => m_hostName;

        public ushort OutputNumber => m_outputNumber;

        public string OutputName => m_outputName;

        public OutputStatus OutputState => m_outputState;

        /// <summary>
        /// The parameter order puts the number before the output name, unlike AreaStatusEventArgs,
        /// which takes the area name before its number.
        /// </summary>
        public OutputStateEventArgs(string name, string host, ushort number, string outputName, OutputStatus state)
        {
            m_name = name;
            m_hostName = host;
            m_outputName = outputName;
            m_outputNumber = number;
            m_outputState = state;
        }
    }
}
