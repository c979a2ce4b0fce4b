/*
 * Builds the command that sets the panel clock from five bytes, sent after the base command bytes
 * in the order month, day, year, hour, minute. The values are stored as given, with no range
 * checks.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2SetPanelDateTime : BGSeriesControlPanelCommand
    {
        private byte m_month;
        private byte m_day;
        private byte m_year;
        private byte m_hour;
        private byte m_minute;

        /// <inheritdoc/>
        public override byte Length
        {
            get
            {
                byte len = base.Length;
                // Each field takes exactly one byte, so the payload size does not depend on the
                // values.
                len += 5; // 5 data bytes

                return len;
            }
        }

        /// <inheritdoc/>
        public override byte[] Marshal
        {
            get
            {
                return base.Marshal.Concat(new byte[] { m_month, m_day, m_year, m_hour, m_minute }).ToArray();
            }
        }

        /// <summary>
        /// Each argument is one byte and is copied unchanged into the matching field.
        /// </summary>
        public Mode2SetPanelDateTime(byte month, byte day, byte year, byte hour, byte minute)
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetPanelDateTimeType)
        {
            m_month = month;
            m_day = day;
            m_year = year;
            m_hour = hour;
            m_minute = minute;
        }

        /// <inheritdoc/>
        public override string ParseResponse(byte[] response)
        {
            string returnString = string.Empty;
            if (response != null)
            {
                var length = response.Length;
            }

            return returnString;
        }
    }
}
