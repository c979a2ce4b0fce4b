/*
 * Builds and parses the request that sends a passcode, and the reply that says whether it was
 * accepted. The request payload is a user-type byte fixed at 1, then the passcode as ASCII, then a
 * terminating zero byte; Length counts the same bytes. The reply carries one authorization byte at
 * offset 3.
 */
using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2Passcode : BGSeriesControlPanelCommand
    {
        public Mode2Passcode(string passcode)
            : base(BGSeriesControlPanelCommandType.Mode2PasscodeType)
        {
            m_passcode = passcode;
        }

        public Mode2Passcode()
            : base(BGSeriesControlPanelCommandType.Mode2PasscodeType)
        { }

        public string Passcode
        {
            get
            {
                return m_passcode;
            }
        }

        public override byte Length
        {
            // One user-type byte, one byte per passcode character and one terminator byte.
            get { return (byte)(base.Length + 1 + m_passcode.Length + 1); }
        }

        public override byte[] Marshal
        {
            get
            {
                // The trailing new byte[1] supplies the zero terminator after the ASCII passcode.
                return base.Marshal.Concat(new byte[] { m_userType }.Concat(System.Text.Encoding.ASCII.GetBytes(m_passcode))).Concat(new byte[1]).ToArray();
            }
        }

        public override void Unmarshal(byte[] data)
        {
            if (data is object && data.Length > 1)
            {
                // Takes data[1] - 3 bytes from offset 4, capped by what data holds. With data[1] =
                // 8 and 12 bytes of data, min(5, 8) gives 5 bytes. A negative count leaves the
                // passcode unchanged.
                var count = System.Math.Min(data[1] - 3, data.Length - 4);
                if (count >= 0)
                {
                    m_passcode = System.Text.Encoding.UTF8.GetString(data, 4, count);
                }
            }
        }

        private byte m_userType = 1;
        private string m_passcode = string.Empty;
    }

    public class Mode2PasscodeResponse : BGSeriesControlPanelResponse
    {
        public Mode2PasscodeResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
            // The authorization stays NotAuthorized (0) unless the base accepts the answer and
            // offset 3 exists.
            if (this.ValidResponse && rawAnswer is object && rawAnswer.Length > 3)
            {
                m_authorization = (Authorization)rawAnswer[3];
            }
        }

        /// <summary>
        /// Replies built locally use the MoreDataFollows response type.
        /// </summary>
        public Mode2PasscodeResponse(bool authorized)
        : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2PasscodeType, ResponseType.MoreDataFollows, NakErrorType.NoError)
        {
            m_authorization = (authorized) ? (Authorization.Authorized) : (Authorization.NotAuthorized);
        }

        public Authorization AuthorizationEx
        {
            get
            {
                return m_authorization;
            }
        }

        public bool Authorized
        {
            get
            {
                // Only value 1 counts as authorized; NotAuthorizedConnectionInUse and any unlisted
                // byte read as false.
                return (m_authorization == Authorization.Authorized);
            }
        }

        public override byte Length
        {
            get { return (byte)(base.Length + 1); }
        }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal.Concat(new byte[] { (byte)m_authorization }).ToArray();
            }
        }

        public enum Authorization : int
        {
            NotAuthorized = 0,
            Authorized = 1,
            NotAuthorizedConnectionInUse = 2
        };

        // fields
        private readonly Authorization m_authorization;
    }
}
