/*
 * Builds the command that sets a point's text. After the base command bytes it sends the point
 * number high byte first, a language byte, the text as ASCII and a zero terminator. Unmarshal
 * reads the layout back, with the text starting at index 6 and its byte count taken from data[1].
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2SetPointText : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// Point to be set
        /// </summary>
        private ushort m_pointNumber;

        /// <summary>
        /// Language slot
        /// </summary>
        private byte m_language;

        /// <summary>
        /// Id text
        /// </summary>
        private string m_pointText;

        /// <summary>
        /// Point to be set
        /// </summary>
        public ushort PointNumber => m_pointNumber;

        /// <summary>
        /// Language slot
        /// </summary>
        public byte Language => m_language;

        /// <summary>
        /// Id text
        /// </summary>
        public string PointText => m_pointText;

        public override byte Length
        {
            get
            {
                byte len = base.Length;
                len += 2; // 1 point number (2 bytes!)
                len += 1; // 1 language
                // Text "Door" adds 2 + 1 + 4 + 1 = 8 bytes to the base length; the byte total
                // wraps past 255.
                len += (byte)(m_pointText.Length);
                len += 1; // terminating zero
                return len;
            }
        }

        public override byte[] Marshal
        {
            get
            {
                // Point 300 is written as 0x01, 0x2C before the language byte.
                return base.Marshal
                  .Concat(new byte[] { (byte)(m_pointNumber >> 8), (byte)m_pointNumber, m_language })
                  .Concat(System.Text.Encoding.ASCII.GetBytes(m_pointText))
                  .Concat(new byte[] { 0 })
                  .ToArray();
            }
        }

        /// <inheritdoc/>
        public override void Unmarshal(byte[] data)
        {
            if (data != null)
            {
                if (data.Length > 6)
                {
                    base.Unmarshal(data);

                    m_pointNumber = (ushort)((data[3] << 8) | data[4]);
                    m_language = data[5];
                    // Takes data[1] - 2 bytes from index 6. data[1] must therefore be at least 2,
                    // and data[1] + 4 must not pass the array's end, or GetString throws.
                    m_pointText = System.Text.Encoding.UTF8.GetString(data, 6, data[1] - 2);
                }
            }
        }

        public Mode2SetPointText(ushort pointNr, string pointText, byte language = 0)
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetPointTextType)
        {
            if (pointText == null)
            {
                throw new ArgumentNullException(nameof(pointText));
            }

            m_pointNumber = pointNr;
            m_language = language;
            m_pointText = pointText;
        }

        /// <summary>
        /// The text stays null and the numbers 0 until Unmarshal fills them, and Length and Marshal
        /// both need the text.
        /// </summary>
        public Mode2SetPointText()
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetPointTextType)
        {
        }
    }
}
