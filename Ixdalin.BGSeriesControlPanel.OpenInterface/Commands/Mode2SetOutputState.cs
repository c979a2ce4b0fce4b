/*
 * Builds the command that switches an output. After the base command bytes it sends the output
 * number as two bytes, high byte first, then the state value. Unmarshal reads them back from
 * indices 3 to 5.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2SetOutputState : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// Output to set state for
        /// </summary>
        private ushort m_outputNr;

        /// <summary>
        /// New state of output
        /// </summary>
        private OutputStatus m_outputState;

        /// <summary>
        /// Output to set state for
        /// </summary>
        public ushort OutputNumber => m_outputNr;

        /// <summary>
        /// New state of output
        /// </summary>
        public OutputStatus OutputState => m_outputState;

        public override byte Length
        {
            get
            {
                byte len = base.Length;
                len += 3;
                return len;
            }
        }

        public override byte[] Marshal
        {
            get
            {
                // Output 513 (0x0201) with state byte s is sent as 0x02, 0x01, s.
                return base.Marshal.Concat(new byte[] { (byte)(m_outputNr >> 8), (byte)(m_outputNr & 0xFF), (byte)m_outputState }).ToArray();
            }
        }

        /// <inheritdoc/>
        public override void Unmarshal(byte[] data)
        {
            if (data != null)
            {
                // Index 5 must exist, so at least 6 bytes are needed; null or shorter input
                // changes nothing.
                if (data.Length > 5)
                {
                    base.Unmarshal(data);

                    m_outputNr = (ushort)((data[3] << 8) | data[4]);
                    // The cast does not check the byte against the defined OutputStatus values.
                    m_outputState = (OutputStatus)data[5];
                }
            }
        }

        /// <summary>
        /// Leaves the output number and state at 0 until Unmarshal fills them.
        /// </summary>
        public Mode2SetOutputState()
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetOutputStateType)
        {
        }

        public Mode2SetOutputState(ushort outputNr, OutputStatus outputState)
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetOutputStateType)
        {
            m_outputNr = outputNr;
            m_outputState = outputState;
        }
    }
}
