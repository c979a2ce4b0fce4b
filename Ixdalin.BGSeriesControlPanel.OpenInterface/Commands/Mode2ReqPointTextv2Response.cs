/*
 * Holds point texts keyed by point number for the second form of the point text request. The
 * parsing constructor walks the answer as repeated records, each a two-byte point number followed
 * by a string. The dictionary constructor lets Length and Marshal write those records back out,
 * each string closed by a zero byte.
 */
using System.Globalization;
using System.Text;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// Request point text response
    /// </summary>
    public class Mode2ReqPointTextv2Response : BGSeriesControlPanelResponse
    {
        private Dictionary<ushort, string> m_points = new Dictionary<ushort, string>();

        public Dictionary<ushort, string> Points => m_points;

        /// <inheritdoc/>
        public Mode2ReqPointTextv2Response(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
            // A length above 4 guarantees that indices 3 and 4 exist for the first point number.
            if (ValidResponse && rawAnswer != null && rawAnswer.Length > 4)
            {
                int pos = 3;
                bool finished = false;
                while (!finished)
                {
                    ushort pointNbr = (ushort)((rawAnswer[pos] << 8) | rawAnswer[pos + 1]);
                    // 2-byte points, until only 0 is followed
                    string str = GetStringFrom(rawAnswer, pos + 2);
                    // A null or empty string ends parsing, so a record with no text is neither
                    // stored nor skipped over.
                    if (!string.IsNullOrEmpty(str))
                    {
                        // Add throws if a point number repeats. Parsing advances by the string's
                        // character count: the next record would start at pos + 2 + length + 1,
                        // and parsing stops when fewer than two bytes remain there. With 12 bytes,
                        // a record at 3 holding "AB" moves pos to 8; a record at 8 holding "C"
                        // gives 13 >= 12, so parsing stops.
                        m_points.Add(pointNbr, str);

                        // pos + index/number(2) + string length + endbyte(1)
                        if ((pos + 2 + str.Length + 1 + 1) >= rawAnswer.Length)
                            finished = true;
                        else
                            pos = pos + 2 + str.Length + 1;
                    }
                    else
                        finished = true;
                }
            }
        }

        /// <inheritdoc/>
        public Mode2ReqPointTextv2Response(Dictionary<ushort, string> points)
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqPointTextType, ResponseType.MoreDataFollows, NakErrorType.NoError)
        {
            // Keeps the caller's dictionary itself, not a copy, so later edits through either
            // reference change Length and Marshal.
            m_points = points;
        }

        /// <inheritdoc/>
        public override byte Length
        {
            get
            {
                byte len = base.Length;
                int extraLen = 0;
                // Each entry counts 2 bytes for the point number, its character count and 1 for
                // the terminator. The int total is cast to byte when it is added.
                foreach (string s in m_points.Values)
                {
                    extraLen += 2; // keys
                    extraLen += s.Length + 1; // strings + endField
                }

                len += (byte)(extraLen);
                return len;
            }
        }

        /// <inheritdoc/>
        public override byte[] Marshal
        {
            get
            {
                byte[] data = base.Marshal;

                // Records follow the dictionary's enumeration order: point number high byte first,
                // then the ASCII bytes, then a zero.
                foreach (var kvp in m_points)
                {
                    // Point nr in 2 bytes
                    data = data
                        .Concat(new byte[]
                        {
                            (byte)(kvp.Key >> 8), (byte)kvp.Key,
                        })
                        .ToArray();
                    // value
                    data = data
                        .Concat(Encoding.ASCII.GetBytes(kvp.Value))
                        .Concat(new byte[] { 0 })
                        .ToArray();
                }

                return data;
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "Points text count: {0}", m_points.Count);
        }
    }
}
