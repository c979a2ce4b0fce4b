/*
 * Builds the second form of the point text request, which reuses the command type of the first
 * form but adds an option byte. It sends four data bytes: point number high byte, point number low
 * byte, language and option. Unmarshal reads them back from indices 3 to 6.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// Request point text v2 (1.24 apl)
    /// </summary>
    public class Mode2ReqPointTextv2 : BGSeriesControlPanelCommand
    {
        private ushort m_pointNumber;

        private byte m_language;
        /// <summary>
        /// The constructors never change this value; only Unmarshal can replace it with the
        /// received byte.
        /// </summary>
        private byte m_option = 1; // only option currently supported

        public ushort Point => m_pointNumber;

        public override byte Length
        {
            get
            {
                byte len = base.Length;
                len += 4; // 4 data bytes

                return len;
            }
        }

        public override byte[] Marshal
        {
            get
            {
                byte[] data = new byte[4];
                data[0] = (byte)(m_pointNumber >> 8);
                data[1] = (byte)(m_pointNumber & 0xFF);
                data[2] = m_language;
                data[3] = m_option;

                return base.Marshal.Concat(data).ToArray();
            }
        }

        /// <inheritdoc/>
        public override void Unmarshal(byte[] data)
        {
            if (data != null)
            {
                // Index 6 must exist, so at least 7 bytes are needed; null or shorter input leaves
                // every field as it was.
                if (data.Length > 6) // 2 byte pointNumber + language + option
                {
                    base.Unmarshal(data);

                    m_pointNumber = (ushort)((data[3] << 8) | data[4]);
                    m_language = data[5];
                    m_option = data[6];
                }
            }
        }

        /// <summary>
        /// The language byte keeps its default of 0 and the option byte keeps its default of 1.
        /// </summary>
        public Mode2ReqPointTextv2(ushort pointNr)
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqPointTextType)
        {
            m_pointNumber = pointNr;
        }

        public Mode2ReqPointTextv2()
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqPointTextType)
        {
        }
    }
}
