/*
 * Builds and parses a silence-bells command carrying area numbers, each encoded as two bytes, high
 * byte first, after the base command bytes. Length and Marshal extend the base results by those
 * bytes, and Unmarshal decodes them from a received frame. Only the array constructor or Unmarshal
 * sets the area list that Length, Marshal and ToString read.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2SilenceBells : BGSeriesControlPanelCommand
    {
        public Mode2SilenceBells(ushort[] areaNumbers) : base(BGSeriesControlPanelCommandType.Mode2SilenceBellsType)
        {
            m_areaNumbers = areaNumbers;
        }

        public Mode2SilenceBells() : base(BGSeriesControlPanelCommandType.Mode2SilenceBellsType)
         {
         }

        private ushort[] m_areaNumbers = null;

        public override byte Length
        {
          get
           {
              return (byte) (base.Length + 2 * m_areaNumbers.Length);
           }
        }

        public override void Unmarshal(byte[] data)
        {
            if (data != null)
            {
                base.Unmarshal(data);
                // CommandLength minus one, halved, gives the area count: 5 yields 2 areas, read
                // from offsets 3–4 and 5–6.
                m_areaNumbers = new ushort[(CommandLength - 1) / 2];
                for (int i = 0; i < m_areaNumbers.Length; i++)
                {
                    m_areaNumbers[i] = (ushort)((data[3 + i * 2] << 8) | data[3 + i * 2 + 1]);
                }
            }
        }

        public override byte[] Marshal
        {
            get
            {
                byte[] areaArray = new byte[m_areaNumbers.Length * 2];
                for (int i = 0; i < m_areaNumbers.Length * 2; i += 2)
                {
                    // Area 258 (0x0102) is written as 0x01 then 0x02.
                    areaArray[i] = (byte)(m_areaNumbers[i / 2] >> 8);
                    areaArray[i + 1] = (byte)(m_areaNumbers[i / 2]);
                }

                return base.Marshal.Concat(areaArray).ToArray();
            }
        }

        public override String ToString()
        {
          return String.Format(CultureInfo.CurrentCulture, "Mode2SilenceBells for areas: {0}", String.Join(",", m_areaNumbers));
        }

    }
}
