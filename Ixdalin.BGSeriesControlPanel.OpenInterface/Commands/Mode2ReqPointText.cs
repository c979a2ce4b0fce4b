/*
 * Builds the request that asks the panel for one point's text. It appends a 16-bit point number
 * and a language byte after the base command bytes, and Unmarshal reads the same layout back.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2ReqPointText : BGSeriesControlPanelCommand
    {
        private ushort m_pointNumber;

        private byte m_language;

        public ushort Point => m_pointNumber;

        public override byte Length
        {
            get
            {
                byte len = base.Length;
                len += 3; // 3 data bytes

                return len;
            }
        }

        public override byte[] Marshal
        {
            get
            {
                byte[] data = new byte[3];
                // The point number goes high byte first, so 300 (0x012C) becomes 0x01, 0x2C. The
                // language byte stays 0 unless Unmarshal sets it.
                data[0] = (byte)(m_pointNumber >> 8);
                data[1] = (byte)(m_pointNumber & 0xFF);
                data[2] = m_language;

                return base.Marshal.Concat(data).ToArray();
            }
        }

        /// <inheritdoc/>
        public override void Unmarshal(byte[] data)
        {
            if (data != null)
            {
                // The fields sit at indices 3 to 5, so at least 6 bytes are needed; null or
                // shorter input leaves the object unchanged.
                if (data.Length > 5)
                {
                    base.Unmarshal(data);

                    m_pointNumber = (ushort)((data[3] << 8) | data[4]);
                    m_language = data[5];
                }
            }
        }

        public Mode2ReqPointText(ushort pointNr)
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqPointTextType)
        {
            m_pointNumber = pointNr;
        }

        public Mode2ReqPointText()
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqPointTextType)
        {
        }
    }
}
