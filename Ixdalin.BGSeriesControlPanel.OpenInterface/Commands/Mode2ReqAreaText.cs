/*
 * Builds and parses requests for area names, and their replies, in two forms that share one
 * command type. The first request asks for one area by a big-endian area number and a language
 * byte, and its reply is a single zero-terminated text. The second request adds an option byte.
 * Its reply is a run of records, each a two-byte area number followed by zero-terminated text,
 * collected into a dictionary keyed by area number. Marshal writes each layout and Length counts
 * it at one byte per text character.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2ReqAreaText : BGSeriesControlPanelCommand
    {
        public Mode2ReqAreaText(ushort areaNumber)
            : base(BGSeriesControlPanelCommandType.Mode2ReqAreaTextType)
        {
            m_areaNr = areaNumber;
        }

        public Mode2ReqAreaText()
            : base(BGSeriesControlPanelCommandType.Mode2ReqAreaTextType)
        { }

        public ushort AreaNumber
        {
            get
            {
                return m_areaNr;
            }
        }

        public override byte Length
        {
            // Two area-number bytes and one language byte.
            get { return (byte)(base.Length + (3)); }
        }

        public override byte[] Marshal
        {
            get
            {
                // The area number goes out high byte first, then low byte, then the language byte,
                // which stays 0 unless Unmarshal set it.
                return base.Marshal.Concat(new byte[] { (byte)(m_areaNr >> 8), (byte)m_areaNr }.Concat(new[] { m_language }.ToList())).ToArray();
            }
        }

        public override void Unmarshal(byte[] data)
        {
            // Needs at least six bytes, since the payload is read from offsets 3 to 5; shorter
            // data leaves the fields unchanged.
            if (data is object && data.Length > 5)
            {
                base.Unmarshal(data);
                m_areaNr = (ushort)((data[3] << 8) | data[4]);
                m_language = data[5];
            }
        }

        // fields
        private ushort m_areaNr;
        private byte m_language = 0;
    }

    public class Mode2ReqAreaTextResponse : BGSeriesControlPanelResponse
    {
        public Mode2ReqAreaTextResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
            if (this.ValidResponse && rawAnswer is object && rawAnswer.Length > 4)
            {
                // Reads from offset 3 to one byte before the end, dropping the final byte. A
                // 9-byte answer yields 5 bytes of text.
                m_areaText = System.Text.Encoding.UTF8.GetString(rawAnswer, 3, rawAnswer.Length - 4);
            }
        }

        public Mode2ReqAreaTextResponse(string areaText)
        : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqAreaTextType, ResponseType.MoreDataFollows, NakErrorType.NoError)
        {
            m_areaText = areaText;
        }

        public string AreaText
        {
            get
            {
                return m_areaText;
            }
        }

        public override byte Length
        {
            // One byte per character plus the terminator, matching the ASCII bytes that Marshal
            // writes.
            get { return (byte)(base.Length + m_areaText.Length + 1); }
        }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal.Concat(System.Text.Encoding.ASCII.GetBytes(m_areaText)).Concat(new byte[1]).ToArray();
            }
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, "Area text: {0}", m_areaText);
        }

        // fields
        private string m_areaText = string.Empty;
    }

    public class Mode2ReqAreaTextv2 : BGSeriesControlPanelCommand
    {
        public Mode2ReqAreaTextv2(ushort areaNumber)
            : base(BGSeriesControlPanelCommandType.Mode2ReqAreaTextType)
        {
            m_areaNr = areaNumber;
        }

        public Mode2ReqAreaTextv2()
            : base(BGSeriesControlPanelCommandType.Mode2ReqAreaTextType)
        { }

        public ushort AreaNumber
        {
            get
            {
                return m_areaNr;
            }
        }

        public override byte Length
        {
            get { return (byte)(base.Length + (4)); }
        }

        public override byte[] Marshal
        {
            get
            {
                // Same layout as the first request, with the option byte (default 1) appended.
                return base.Marshal.Concat(new byte[] { (byte)(m_areaNr >> 8), (byte)m_areaNr, m_language, m_option }).ToArray();
            }
        }

        public override void Unmarshal(byte[] data)
        {
            // Needs at least seven bytes for offsets 3 to 6.
            if (data is object && data.Length > 6)
            {
                base.Unmarshal(data);
                m_areaNr = (ushort)((data[3] << 8) | data[4]);
                m_language = data[5];
                m_option = data[6];
            }
        }

        // fields
        private ushort m_areaNr;
        private byte m_language = 0;
        private byte m_option = 1;
    }

    public class Mode2ReqAreaTextv2Response : BGSeriesControlPanelResponse
    {
        public Mode2ReqAreaTextv2Response(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
            if (this.ValidResponse && rawAnswer is object && rawAnswer.Length > 4)
            {
                int index = 3;
                bool exit = false;
                while (!exit)
                {
                    // Stops when fewer than three bytes remain from index, too few for an area
                    // number and any text.
                    if (index + 2 >= rawAnswer.Length)
                    {
                        break;
                    }

                    var areaNr = (ushort)((rawAnswer[index] << 8) | rawAnswer[index + 1]);
                    // GetStringFrom yields the text that begins right after the two number bytes.
                    var areaText = GetStringFrom(rawAnswer, index + 2);
                    if (!string.IsNullOrEmpty(areaText))
                    {
                        // A repeated area number in one answer makes Dictionary.Add throw
                        // ArgumentException.
                        m_areas.Add(areaNr, areaText);
                        // The next record starts after the number, the text and one terminator
                        // byte, so the step assumes one byte per character. For a 9-byte answer
                        // holding area text "ABC" at index 3, 3 + 2 + 3 + 1 = 9 reaches the end
                        // and the loop ends.
                        if ((index + 2 + areaText.Length + 1) >= rawAnswer.Length)
                        {
                            exit = true;
                        }
                        else
                        {
                            index = index + 2 + areaText.Length + 1;
                        }
                    }
                    else
                    {
                        // An empty text ends parsing, so any records after it are not read.
                        exit = true;
                    }
                }
            }
        }

        public Mode2ReqAreaTextv2Response(System.Collections.Generic.Dictionary<ushort, string> areas)
        : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqAreaTextType, ResponseType.MoreDataFollows, NakErrorType.NoError)
        {
            // Keeps the caller's dictionary itself, not a copy.
            m_areas = areas;
        }

        public System.Collections.Generic.Dictionary<ushort, string> Areas
        {
            get
            {
                return m_areas;
            }
        }

        public override byte Length
        {
            get
            {
                int textLen = 0;
                foreach (var item in m_areas.Values)
                {
                    textLen += 2; // area nr
                    textLen += item.Length + 1; // area text + 0x00
                }
                // Sums two number bytes, the text length and one terminator for each area.
                return (byte)(base.Length + textLen);
            }
        }

        public override byte[] Marshal
        {
            get
            {
                var result = base.Marshal;
                foreach (var item in m_areas)
                {
                    // Records are written in the dictionary's enumeration order: number high byte,
                    // low byte, ASCII text, then a zero byte.
                    result = result.Concat(new byte[] { (byte)(item.Key >> 8), (byte)(item.Key) }).ToArray();
                    result = result.Concat(System.Text.Encoding.ASCII.GetBytes(item.Value)).Concat(new byte[1]).ToArray();
                }
                return result;
            }
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, "Area text cnt: {0}", m_areas.Count);
        }

        // fields
        private System.Collections.Generic.Dictionary<ushort, string> m_areas = new System.Collections.Generic.Dictionary<ushort, string>();
    }
}
