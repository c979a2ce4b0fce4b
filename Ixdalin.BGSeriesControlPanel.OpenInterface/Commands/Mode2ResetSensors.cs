using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// This command resets any latched type sensors in the areas supplied with the command (PTI-MID-2 0x18)
    /// 
    /// Server response:
    /// ResetSensorsComplete
    /// </summary>
    internal class Mode2ResetSensors : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// The areas in which to reset sensors
        /// </summary>
        private ushort[] m_areaNumbers;

        /// <summary>
        /// Two bytes per area; an empty array sends the base command alone, and a null array throws
        /// here.
        /// </summary>
        public override byte Length { get { return (byte)(base.Length + 2 * m_areaNumbers.Length); } }

        public override byte[] Marshal
        {
            get
            {
                byte[] tempAreaNrs = new byte[m_areaNumbers.Length * 2];
                for (int i = 0; i < m_areaNumbers.Length * 2; i += 2)
                {
                    // High byte first: area 513 (0x0201) becomes 0x02, 0x01.
                    tempAreaNrs[i] = (byte)(m_areaNumbers[i / 2] >> 8);
                    tempAreaNrs[i + 1] = (byte)(m_areaNumbers[i / 2]);
                }
                return base.Marshal.Concat(tempAreaNrs).ToArray();
            }
        }

        /// <summary>
        /// Constructor that takes the areas in which to reset sensors
        /// </summary>
        public Mode2ResetSensors(ushort[] areaNumbers)
            :
            base(BGSeriesControlPanelCommandType.Mode2ResetSensorsType)
        {
            // Kept by reference; changing the caller's array before marshalling changes which
            // areas are reset.
            m_areaNumbers = areaNumbers;
        }
    }
}
