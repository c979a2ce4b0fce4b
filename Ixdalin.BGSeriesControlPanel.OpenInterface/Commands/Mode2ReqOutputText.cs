/*
 * Covers requesting output names from the panel and both shapes of the reply. The request sends a
 * 16-bit output number high byte first, then a language byte and an option byte.
 * Mode2ReqOutputTextResponse holds one text. It decodes that text as UTF-8 from byte 3, drops the
 * last byte, and marshals it as ASCII plus a zero byte. Mode2ReqOutputTextv2Response walks a run
 * of records into a dictionary keyed by output number. Each record is a big-endian output number
 * followed by zero-terminated text, and Marshal writes the records back in the same form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2ReqOutputText : BGSeriesControlPanelCommand
    {
        private UInt16 m_outputNumber = 0;
        /// <summary>
        /// The constructors leave this at 0; only Unmarshal sets it.
        /// </summary>
        private byte m_language = 0;
        private byte m_option = 0;

        public UInt16 Output { get { return m_outputNumber; } }
        public byte Option { get { return m_option; } }

        public override byte Length
        {
            get
            {
                // Command base (length byte, 0x02 and command code)
                // Plus two output number bytes, a language byte and an option byte
                return (byte)(base.Length + 4);
            }
        }

        public override byte[] Marshal
        {
            get
            {
                // Output 300 (0x012C) is written as 0x01 then 0x2C.
                return base.Marshal.Concat(new byte[] {
          (byte)(m_outputNumber >> 8), (byte)m_outputNumber,
          m_language,
          m_option
        }).ToArray();
            }
        }

        public override void Unmarshal(byte[] data)
        {
            // Requires seven bytes so that indices 3 to 6 exist; anything shorter, or null, is
            // ignored without touching the base fields.
            if (data != null && data.Length > 6)
            {
                base.Unmarshal(data);

                m_outputNumber = (UInt16)((data[3] << 8) | data[4]);
                m_language = data[5];
                m_option = data[6];
            }
        }

        public Mode2ReqOutputText(UInt16 outputNr, byte option) : base(BGSeriesControlPanelCommandType.Mode2ReqOutputTextType)
        {
            m_outputNumber = outputNr;
            m_option = option;
        }

        public Mode2ReqOutputText() : base(BGSeriesControlPanelCommandType.Mode2ReqOutputTextType)
        {
        }
    }

    public class Mode2ReqOutputTextResponse : BGSeriesControlPanelResponse
    {
        public string OutputText { get { return m_outputText; } }
        private string m_outputText = string.Empty;

        public Mode2ReqOutputTextResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer) :
          base(cmd, rawAnswer)
        {
            if (ValidResponse && rawAnswer != null)
            {
                if (rawAnswer.Length > 4)
                {
                    // The final byte is excluded from the text; an answer of four bytes or fewer
                    // leaves the text empty.
                    m_outputText = Encoding.UTF8.GetString(rawAnswer, 3, rawAnswer.Length - 4);
                }
            }
        }

        public Mode2ReqOutputTextResponse(string outputText) :
          base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqOutputTextType, ResponseType.MoreDataFollows, NakErrorType.NoError)
        {
            m_outputText = outputText;
        }

        public override byte Length
        {
            get
            {
                // One byte per character plus the appended zero byte.
                return (byte)(base.Length + m_outputText.Length + 1);
            }
        }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal.Concat(Encoding.ASCII.GetBytes(m_outputText)).ToArray().Concat(new byte[] { 0 }).ToArray();
            }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "Output text: {0}", m_outputText);
        }
    }

    public class Mode2ReqOutputTextv2Response : BGSeriesControlPanelResponse
    {
        /// <summary>
        /// Returns the live dictionary, so callers can change what Length and Marshal produce.
        /// </summary>
        public Dictionary<UInt16, string> Outputs { get { return m_outputs; } }
        private Dictionary<UInt16, string> m_outputs = new Dictionary<UInt16, string>();

        public Mode2ReqOutputTextv2Response(BGSeriesControlPanelCommand cmd, byte[] rawAnswer) :
          base(cmd, rawAnswer)
        {
            if (ValidResponse && rawAnswer != null)
            {
                if (rawAnswer.Length > 4)
                {
                    int index = 3;
                    bool doOnce = false;

                    // Each pass reads one record at index: two key bytes, then the text starting
                    // at index + 2. The next record is expected at index + 2 + text length + 1,
                    // which assumes one byte per character and a single terminator byte.
                    while (doOnce == false)
                    {
                        UInt16 key = (UInt16)((rawAnswer[index] << 8) | rawAnswer[index + 1]);
                        string value = BGSeriesControlPanelResponse.GetStringFrom(rawAnswer, index + 2);

                        if (!string.IsNullOrEmpty(value))
                        {
                            // Dictionary.Add throws ArgumentException if an output number repeats
                            // within the answer.
                            m_outputs.Add(key, value);

                            // Stops once fewer than two bytes would follow this record's
                            // terminator. With index 3 and a two-character text, the record spans
                            // bytes 3 to 7 and the sum is 9. A 9-byte answer therefore ends here,
                            // and a longer one continues at index 8.
                            if ((index + 2 + value.Length + 1 + 1) >= rawAnswer.Length)
                            {
                                // end of list
                                doOnce = true;
                            }
                            else
                            {
                                // next item
                                index = index + 2 + value.Length + 1;
                            }
                        }
                        else
                        {
                            // An empty text ends the walk, and its output number is not stored.
                            doOnce = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same command type as the single-text reply and keeps the caller's dictionary by
        /// reference.
        /// </summary>
        public Mode2ReqOutputTextv2Response(Dictionary<UInt16, string> points) :
          base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqOutputTextType, ResponseType.MoreDataFollows, NakErrorType.NoError)
        {
            m_outputs = points;
        }

        public override byte Length
        {
            get
            {
                int len = 0;
                foreach (var outp in m_outputs.Values)
                {
                    // Per record: two key bytes, the text and its zero terminator.
                    len += 2;
                    len += outp.Length + 1;
                }
                return (byte)(base.Length + len);
            }
        }

        public override byte[] Marshal
        {
            get
            {
                byte[] mar = base.Marshal;
                foreach (var pair in m_outputs)
                {
                    // Key high byte first, the same order the raw-answer constructor reads.
                    mar = mar.Concat(new byte[] { (byte)(pair.Key >> 8), (byte)pair.Key }).ToArray();
                    mar = mar.Concat(Encoding.ASCII.GetBytes(pair.Value)).ToArray().Concat(new byte[] { 0 }).ToArray();
                }

                return mar;
            }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "Points text count: {0}", m_outputs.Count);
        }
    }
}
