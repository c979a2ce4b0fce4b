/*
 * Builds the command that sets an output's text. After the base command bytes it sends the output
 * number high byte first, a language byte, the text as ASCII and a zero terminator. Unmarshal
 * reverses this, taking the text from index 6 with a length derived from data[1].
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2SetOutputText : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// Output to be set
        /// </summary>
        private ushort m_outputNumber;

        /// <summary>
        /// Language slot
        /// </summary>
        private byte m_language;

        /// <summary>
        /// Id text
        /// </summary>
        private string m_outputText;

        /// <summary>
        /// Output to be set
        /// </summary>
        public ushort OutputNumber => m_outputNumber;

        /// <summary>
        /// Language slot
        /// </summary>
        public byte Language => m_language;

        /// <summary>
        /// Id text
        /// </summary>
        public string OutputText => m_outputText;

        public override byte Length
        {
            get
            {
                byte len = base.Length;
                len += 2; // 1 output number (2 bytes!)
                len += 1; // 1 language
                // Text "Siren" adds 2 + 1 + 5 + 1 = 9 bytes. The sum is kept in a byte, so it
                // wraps past 255.
                len += (byte)(m_outputText.Length);
                len += 1; // terminating zero
                return len;
            }
        }

        public override byte[] Marshal
        {
            get
            {
                // For text made only of ASCII characters, each character becomes one byte, which
                // matches the character count used by Length.
                return base.Marshal
                  .Concat(new byte[] { (byte)(m_outputNumber >> 8), (byte)m_outputNumber, m_language })
                  .Concat(System.Text.Encoding.ASCII.GetBytes(m_outputText))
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

                    m_outputNumber = (ushort)((data[3] << 8) | data[4]);
                    m_language = data[5];

                    // Decodes data[1] - 2 bytes from index 6 as UTF-8. data[1] must be at least 2,
                    // and data[1] + 4 must fit in the array, or GetString throws.
                    m_outputText = System.Text.Encoding.UTF8.GetString(data, 6, data[1] - 2);
                }
            }
        }

        public Mode2SetOutputText(ushort outputNr, string outputText, byte language = 0)
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetOutputTextType)
        {
            if (outputText == null)
            {
                throw new ArgumentNullException(nameof(outputText));
            }

            m_outputNumber = outputNr;
            m_language = language;
            m_outputText = outputText;
        }

        /// <summary>
        /// The text stays null until Unmarshal runs, so call Unmarshal before Length or Marshal.
        /// </summary>
        public Mode2SetOutputText()
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetOutputTextType)
        {
        }
    }
}
