/*
 * Carries the panel's overall configuration checksum as a 32-bit value in four big-endian bytes
 * after the response header. One constructor reads it from a raw answer; the other builds an Ack
 * reply from a given value.
 */
using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2ReqOverallConfigChecksumResponse : BGSeriesControlPanelResponse
    {
        uint m_crc;
        public uint CRC { get { return m_crc; } }

        public override byte[] Marshal
        {
            get
            {
                // Most significant byte first: 0x12345678 becomes 12 34 56 78.
                return (base.Marshal.Concat(new byte[] { (byte)(m_crc >> 24), (byte)(m_crc >> 16), (byte)(m_crc >> 8), (byte)m_crc })).ToArray();
            }
        }

        public override byte Length
        {
            get
            {
                return (byte)(base.Length + 4);
            }
        }

        public Mode2ReqOverallConfigChecksumResponse(uint crc) :
          base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqOverallConfigChecksum, ResponseType.Ack, NakErrorType.NoError)
        {
            m_crc = crc;
        }

        public Mode2ReqOverallConfigChecksumResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer) :
          base(cmd, rawAnswer)
        {
            // Only an answer of exactly seven bytes, three header bytes plus four checksum bytes,
            // is decoded; any other length leaves CRC at 0.
            if (ValidResponse && rawAnswer != null && rawAnswer.Length == 7)
            {
                m_crc = (uint)rawAnswer[3] << 24 | (uint)rawAnswer[4] << 16 | (uint)rawAnswer[5] << 8 | rawAnswer[6];
            }
        }
    }
}
