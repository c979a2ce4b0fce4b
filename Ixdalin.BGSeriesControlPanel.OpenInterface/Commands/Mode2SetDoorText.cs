/*
 * Builds the command that sets a door's text. After the base command bytes it sends a one-byte
 * door number, a language byte, the text as ASCII and a zero terminator. Unmarshal reads the
 * layout back, with the text starting at index 5 and its length taken from data[1].
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2SetDoorText : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// Door to be set
        /// </summary>
        private byte m_doorNumber;

        /// <summary>
        /// Language slot
        /// </summary>
        private byte m_language;

        /// <summary>
        /// Id text
        /// </summary>
        private string m_doorText;

        /// <summary>
        /// Door to be set
        /// </summary>
        public byte DoorNumber => m_doorNumber;

        /// <summary>
        /// Language slot
        /// </summary>
        public byte Language => m_language;

        /// <summary>
        /// Id text
        /// </summary>
        public string DoorText => m_doorText;

        public override byte Length
        {
            get
            {
                byte len = base.Length;
                len += 1; // 1 door number
                len += 1; // 1 language
                // Text "Gate" adds 1 + 1 + 4 + 1 = 7 bytes to the base length; the byte total
                // wraps past 255.
                len += (byte)(m_doorText.Length);
                len += 1; // terminating zero
                return len;
            }
        }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal
                  .Concat(new byte[] { m_doorNumber, m_language })
                  .Concat(System.Text.Encoding.ASCII.GetBytes(m_doorText))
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

                    m_doorNumber = data[3];
                    m_language = data[4];

                    // Reads data[1] - 2 bytes from index 5. data[1] must therefore be at least 2,
                    // and data[1] + 3 must fit in the array, or GetString throws.
                    m_doorText = System.Text.Encoding.UTF8.GetString(data, 5, data[1] - 2);
                }
            }
        }

        public Mode2SetDoorText(byte doorNr, string doorText, byte language = 0)
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetDoorTextType)
        {
            // Null text is refused because Length and Marshal read it; an empty string adds only
            // the terminator.
            if (doorText == null)
            {
                throw new ArgumentNullException(nameof(doorText));
            }
            m_doorNumber = doorNr;
            m_language = language;
            m_doorText = doorText;
        }

        /// <summary>
        /// Leaves the text null, so Unmarshal must run before Length or Marshal is used.
        /// </summary>
        public Mode2SetDoorText()
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetDoorTextType)
        {
        }
    }
}
