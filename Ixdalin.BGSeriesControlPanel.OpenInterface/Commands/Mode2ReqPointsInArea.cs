/*
 * Asks for the points in one area by sending a 16-bit area number, high byte first, after the
 * command base. Unmarshal reads the number back from indices 3 and 4. It throws on null or short
 * input rather than ignoring it.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2ReqPointsInArea : BGSeriesControlPanelCommand
    {
        private UInt16 m_area = 0;
        public UInt16 Area { get { return m_area; } }

        public override byte Length
        {
            get
            {
                return (byte)(base.Length + 2);
            }
        }
        public override byte[] Marshal
        {
            get
            {
                return base.Marshal.Concat(new byte[] { (byte)(m_area >> 8), (byte)m_area }).ToArray();
            }
        }

        public override void Unmarshal(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Five bytes are the minimum: three before the area and the two area bytes. The bytes
            // 0x00 0x0A there give area 10.
            if (data.Length < 3 + 2)
            {
                throw new ArgumentException(
                  string.Format(CultureInfo.InvariantCulture, "Length should be larger than or equal to {0}", 5), "data");
            }

            base.Unmarshal(data);

            m_area = (UInt16)((data[3] << 8) | (data[4]));
        }

        public Mode2ReqPointsInArea(UInt16 area) : base(BGSeriesControlPanelCommandType.Mode2ReqPointsInAreaType)
        {
            m_area = area;
        }

        public Mode2ReqPointsInArea() : base(BGSeriesControlPanelCommandType.Mode2ReqPointsInAreaType)
        {
        }
    }
}
