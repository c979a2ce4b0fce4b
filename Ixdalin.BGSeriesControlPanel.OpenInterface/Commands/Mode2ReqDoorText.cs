/*
 * Requests the name text of one door and parses or builds the reply. The request adds two bytes
 * after the command base: the door number and a language byte. The reply holds the text, read as
 * UTF-8 from byte 3 up to but not including the last byte. It is written back as ASCII with a zero
 * byte after it.
 */
using System.Linq;
using System.Text;


namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2ReqDoorText : BGSeriesControlPanelCommand
    {
        private byte m_doorNumber = 0;
        /// <summary>
        /// Both constructors leave the language at 0; only Unmarshal changes it, from received
        /// bytes.
        /// </summary>
        private byte m_language = 0;
        public byte DoorNumber { get { return m_doorNumber; } }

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
                return base.Marshal.Concat(new byte[] { DoorNumber, m_language }).ToArray();
            }
        }

        public override void Unmarshal(byte[] data)
        {
            // Needs at least five bytes, with the door at index 3 and the language at index 4.
            // Shorter or null input changes nothing, not even the base part.
            if (data != null && data.Length > 4)
            {
                base.Unmarshal(data);

                m_doorNumber = data[3];
                m_language = data[4];
            }
        }

        public Mode2ReqDoorText(byte doorNumber) : base(BGSeriesControlPanelCommandType.Mode2ReqDoorTextType)
        {
            m_doorNumber = doorNumber;
        }

        public Mode2ReqDoorText() : base(BGSeriesControlPanelCommandType.Mode2ReqDoorTextType)
        {
        }
    }

    public class Mode2ReqDoorTextResponse : BGSeriesControlPanelResponse
    {
        public string DoorText { get { return m_doorText; } }
        private string m_doorText = string.Empty;

        public Mode2ReqDoorTextResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer) :
          base(cmd, rawAnswer)
        {
            if (ValidResponse && rawAnswer != null)
            {
                // At least one text byte plus the final byte is required; an 8-byte answer decodes
                // bytes 3 to 6 and drops byte 7.
                if (rawAnswer.Length > 4)
                {
                    m_doorText = Encoding.UTF8.GetString(rawAnswer, 3, rawAnswer.Length - 4);
                }
            }
        }

        public Mode2ReqDoorTextResponse(string doorText) :
         base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqDoorTextType, ResponseType.MoreDataFollows, NakErrorType.NoError)
        {
            m_doorText = doorText;
        }
        public override byte Length
        {
            get
            {
                // The extra 1 counts the zero byte that Marshal appends after the text.
                return (byte)(base.Length + m_doorText.Length + 1);
            }
        }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal.Concat(Encoding.ASCII.GetBytes(m_doorText)).ToArray().Concat(new byte[] { 0 }).ToArray();
            }
        }
    }
}
