/*
 * Carries the panel's text for one point. The parsing constructor decodes the bytes after index 2
 * as UTF-8. The text constructor builds the same answer locally as a MoreDataFollows response, so
 * that Length and Marshal can emit the text followed by a zero byte.
 */
using System.Globalization;
using System.Text;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// Request point text response
    /// </summary>
    public class Mode2ReqPointTextResponse : BGSeriesControlPanelResponse
    {
        private string m_pointText = string.Empty;
        public string PointText => m_pointText;

        /// <inheritdoc/>
        public Mode2ReqPointTextResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
            if (ValidResponse && rawAnswer != null && rawAnswer.Length > 4)
            {
                // Skips the first three bytes and the final byte, so a 10-byte answer yields text
                // from indices 3 to 8. The length must exceed 4 so that at least one text byte
                // remains; otherwise the text stays empty.
                m_pointText = System.Text.Encoding.UTF8.GetString(rawAnswer, 3, rawAnswer.Length - 4);
            }
        }

        /// <inheritdoc/>
        public Mode2ReqPointTextResponse(string pointText)
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqPointTextType, ResponseType.MoreDataFollows, NakErrorType.NoError)
        {
            m_pointText = pointText;
        }

        /// <inheritdoc/>
        public override byte Length
        {
            get
            {
                byte len = base.Length;
                // Counts the text's characters plus one for the zero byte that Marshal appends.
                len += (byte)(m_pointText.Length + 1);
                return len;
            }
        }

        /// <inheritdoc/>
        public override byte[] Marshal
        {
            get
            {
                return base.Marshal
                  .Concat(Encoding.ASCII.GetBytes(m_pointText))
                  .Concat(new byte[] { 0 })
                  .ToArray();
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "Points text: {0}", m_pointText);
        }
    }
}
