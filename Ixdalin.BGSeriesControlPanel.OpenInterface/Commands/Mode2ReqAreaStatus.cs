using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// Request the state of one or more configured areas (PTI-MID-2 0x26)
    /// Server response:
    /// AreaStatus
    /// </summary>
    internal class Mode2ReqAreaStatus : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// The area numbers for which the status is requested
        /// </summary>
        private ushort[] m_areaNumbers;

        /// <summary>
        /// Two payload bytes per area number; must match the buffer size built in Marshal.
        /// </summary>
        public override byte Length { get { return (byte)(base.Length + 2 * m_areaNumbers.Length); } }

        public override byte[] Marshal
        {
            get
            {
                byte[] tempAreaNrs = new byte[m_areaNumbers.Length * 2];
                for (int i = 0; i < m_areaNumbers.Length * 2; i += 2)
                {
                    // Each area number goes high byte first: area 300 (0x012C) becomes 0x01 then
                    // 0x2C.
                    tempAreaNrs[i] = (byte)(m_areaNumbers[i / 2] >> 8);
                    tempAreaNrs[i + 1] = (byte)(m_areaNumbers[i / 2]);
                }
                return base.Marshal.Concat(tempAreaNrs).ToArray();
            }
        }

        public Mode2ReqAreaStatus(ushort[] areaNumbers)
            :
            base(BGSeriesControlPanelCommandType.Mode2ReqAreaStatusType)
        {
            // Kept by reference; later changes to the caller's array change the marshalled areas.
            m_areaNumbers = areaNumbers;
        }
    }
}
