/*
 * Requests the panel's current date and time and decodes or builds the reply. The reply carries
 * five single bytes after the header, in the order month, day, year, hour, minute. Year fits in
 * one byte, 0 to 255. ToString prints the values day first.
 */
using System.Globalization;
using System.Linq;


namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2ReqPanelDateTime : BGSeriesControlPanelCommand
    {

        public Mode2ReqPanelDateTime() : base(BGSeriesControlPanelCommandType.Mode2ReqPanelDateTimeType)
        {
        }
    }

    public class Mode2ReqPanelDateTimeResponse : BGSeriesControlPanelResponse
    {
        private byte m_Month = 0;
        private byte m_Day = 0;
        private byte m_Year = 0;
        private byte m_Hour = 0;
        private byte m_Minute = 0;

        public byte Month { get { return m_Month; } }
        public byte Day { get { return m_Day; } }
        public byte Year { get { return m_Year; } }
        public byte Hour { get { return m_Hour; } }
        public byte Minute { get { return m_Minute; } }

        public override byte Length
        {
            get
            {
                return (byte)(base.Length + 5);
            }
        }

        public override byte[] Marshal
        {
            get
            {
                // Field order matches the parse order, with month before day.
                return base.Marshal.Concat(new byte[] { Month, Day, Year, Hour, Minute }).ToArray();
            }
        }

        public Mode2ReqPanelDateTimeResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer) :
          base(cmd, rawAnswer)
        {
            if (ValidResponse && rawAnswer != null)
            {
                // Needs at least eight bytes so that indices 3 to 7 exist. Extra bytes are
                // ignored, and a shorter answer leaves every field at 0.
                if (rawAnswer.Length > 7)
                {
                    m_Month = rawAnswer[3];
                    m_Day = rawAnswer[4];
                    m_Year = rawAnswer[5];
                    m_Hour = rawAnswer[6];
                    m_Minute = rawAnswer[7];
                }
            }
        }

        public Mode2ReqPanelDateTimeResponse(byte month, byte day, byte year, byte hour, byte minute) :
          base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqPanelDateTimeType, ResponseType.MoreDataFollows, NakErrorType.NoError)
        {
            m_Month = month;
            m_Day = day;
            m_Year = year;
            m_Hour = hour;
            m_Minute = minute;
        }

        public override string ToString()
        {
            string str = "Invalid response";

            if (ValidResponse)
            {
                // The Length override is base.Length + 5, so this branch is taken when the base
                // part counts 3 bytes, whatever number of bytes was received.
                if (Length == 8)
                {
                    // No zero padding: Day 1, Month 2, Year 3, Hour 4, Minute 5 prints as 1/2/3
                    // 4:5.
                    str = string.Format(CultureInfo.CurrentCulture, "PanelDateTime {0}/{1}/{2} {3}:{4}", Day, Month, Year, Hour, Minute);
                }
                else
                {
                    str = "Response to Mode2ReqPanelDateTimeResponse has wrong length";
                }
            }

            return str;
        }
    }
}
