/*
 * Builds the command that sets an area's text. After the base command bytes it sends the area
 * number high byte first, a language byte, the text as ASCII and a zero terminator. Unmarshal
 * reads that layout back and takes the text length from data[1].
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2SetAreaText : BGSeriesControlPanelCommand
    {
        private ushort m_areaNumber;

        private byte m_language;

        private string m_areaText;

        /// <summary>
        /// Area to set
        /// </summary>
        public ushort AreaNumber => m_areaNumber;

        /// <summary>
        /// Language slot
        /// </summary>
        public byte Language => m_language;

        /// <summary>
        /// Id text
        /// </summary>
        public string AreaText => m_areaText;

        public override byte Length
        {
            get
            {
                byte len = base.Length;
                len += 2; // 1 area number (2 bytes!)
                len += 1; // 1 language
                // Text "Hall" adds 2 + 1 + 4 + 1 = 8 bytes. The sum is kept in a byte, so it wraps
                // past 255.
                len += (byte)(m_areaText.Length);
                len += 1; // terminating zero
                return len;
            }
        }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal
                  .Concat(new byte[] { (byte)(m_areaNumber >> 8), (byte)m_areaNumber, m_language })
                  .Concat(System.Text.Encoding.ASCII.GetBytes(m_areaText))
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

                    m_areaNumber = (ushort)((data[3] << 8) | data[4]);
                    m_language = data[5];

                    // Reads data[1] - 2 bytes starting at index 6. data[1] must therefore be at
                    // least 2, and data[1] + 4 must not exceed the array length, or GetString
                    // throws.
                    m_areaText = System.Text.Encoding.UTF8.GetString(data, 6, data[1] - 2);
                }
            }
        }

        public Mode2SetAreaText(ushort areaNr, string areaText, byte language = 0)
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetAreaTextType)
        {
            if (areaText == null)
            {
                throw new ArgumentNullException(nameof(areaText));
            }

            m_areaNumber = areaNr;
            m_language = language;
            m_areaText = areaText;
        }

        /// <summary>
        /// Leaves the text null and the numbers 0. Length and Marshal read the text, so Unmarshal
        /// must run before either is used.
        /// </summary>
        public Mode2SetAreaText()
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetAreaTextType)
        {
        }
    }
}
