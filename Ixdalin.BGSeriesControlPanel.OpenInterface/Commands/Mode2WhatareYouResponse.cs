/*
 * Carries the panel's answer to the identify query: its panel type, three version triples (RPS,
 * automation and execution), each a major, minor and two-byte micro number, and a busy-flags byte.
 * An answer is either parsed from a raw reply for a sent command or built from four version bytes,
 * and Marshal writes the fields back in the order they are parsed. The version properties and
 * ToString format each triple as text, joining the micro number from its high and low bytes.
 */
using System;
using System.Globalization;
using System.Linq;


namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2WhatAreYouResponse : BGSeriesControlPanelResponse
    {
        /// <summary>
        /// Sets every version triple from the same four bytes and marks the base as
        /// more-data-follows with a nonspecific error; panel type and busy flags keep their field
        /// defaults.
        /// </summary>
        public Mode2WhatAreYouResponse(byte maj, byte min, byte msb, byte lsb)
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2WhatAreYouType, ResponseType.MoreDataFollows, NakErrorType.NonspecificError)
        {
            m_rpsMajor = maj;
            m_rpsMinor = min;
            m_rpsMicroLsb = lsb;
            m_rpsMicroMsb = msb;
            m_autoMajor = maj;
            m_autoMinor = min;
            m_autoMicroLsb = lsb;
            m_autoMicroMsb = msb;
            m_exeMajor = maj;
            m_exeMinor = min;
            m_exeMicroLsb = lsb;
            m_exeMicroMsb = msb;
        }
        public Mode2WhatAreYouResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
            // Fields are read only from a valid reply of at least 17 bytes, since byte 16 is the
            // last one used; otherwise the field defaults remain, including the initializer's
            // panel type.
            if ((ValidResponse) && (rawAnswer != null) && (rawAnswer.Length > 16))  //Minimum size of response data 
            {
                // Byte 3 is the panel type, then groups of four (major, minor, micro LSB, micro
                // MSB) start at 4, 8 and 12.
                m_panelType = (PanelId)rawAnswer[3];
                m_rpsMajor = rawAnswer[4];
                m_rpsMinor = rawAnswer[5];
                m_rpsMicroLsb = rawAnswer[6];
                m_rpsMicroMsb = rawAnswer[7];
                m_autoMajor = rawAnswer[8];
                m_autoMinor = rawAnswer[9];
                m_autoMicroLsb = rawAnswer[10];
                m_autoMicroMsb = rawAnswer[11];
                m_exeMajor = rawAnswer[12];
                m_exeMinor = rawAnswer[13];
                m_exeMicroLsb = rawAnswer[14];
                m_exeMicroMsb = rawAnswer[15];
                m_busyFlags = rawAnswer[16];
            }
        }

        /// <summary>
        /// Default kept whenever no reply is parsed, including by the four-byte constructor.
        /// </summary>
        private PanelId m_panelType = PanelId.B9512G;

        public PanelId PanelType
        {
            get
            {
                return m_panelType;
            }
        }

        private byte m_rpsMajor; //Major
        public byte RpsMajor
        {
            get
            {
                return m_rpsMajor;
            }
        }

        private byte m_rpsMinor; //Minor
        public byte RpsMinor
        {
            get
            {
                return m_rpsMinor;
            }
        }

        private byte m_rpsMicroLsb;
        public byte RpsMicroLsb
        {
            get
            {
                return m_rpsMicroLsb;
            }
        }

        private byte m_rpsMicroMsb;

        public byte RpsMicroMsb
        {
            get
            {
                return m_rpsMicroMsb;
            }
        }

        private byte m_autoMajor; //Major
        public byte AutoMajor
        {
            get
            {
                return m_autoMajor;
            }
        }

        private byte m_autoMinor; //Minor
        public byte AutoMinor
        {
            get
            {
                return m_autoMinor;
            }
        }

        private byte m_autoMicroLsb; //Micro Lsb
        public byte AutoMicroLsb
        {
            get
            {
                return m_autoMicroLsb;
            }
        }

        private byte m_autoMicroMsb; //Micro Msb
        public byte AutoMicroMsb
        {
            get
            {
                return m_autoMicroMsb;
            }
        }

        private byte m_exeMajor;  //Major
        public byte ExeMajor
        {
            get
            {
                return m_exeMajor;
            }
        }

        private byte m_exeMinor;  //Minor
        public byte ExeMinor
        {
            get
            {
                return m_exeMinor;
            }
        }

        private byte m_exeMicroLsb;  //Micro Lsb
        public byte ExeMicroLsb
        {
            get
            {
                return m_exeMicroLsb;
            }
        }

        /// <summary>
        /// Unlike the other version fields' zero default, an unparsed reply reports an execution
        /// micro number of 255 &lt;&lt; 8 = 65280.
        /// </summary>
        private byte m_exeMicroMsb = 255;  //255
        public byte ExeMicroMsb
        {
            get
            {
                return m_exeMicroMsb;
            }
        }

        private byte m_busyFlags;
        public byte BusyFlags
        {
            get
            {
                return m_busyFlags;
            }
        }

        /// <summary>
        /// Minor and micro are padded to at least two digits: major 5, minor 3, MSB 1, LSB 2 gives
        /// "5.03.258", and MSB 0, LSB 7 gives "5.03.07".
        /// </summary>
        public string IntrusionIntegrationProtocol
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, "{0}.{1:D2}.{2:D2}", AutoMajor, AutoMinor, (AutoMicroMsb << 8) | AutoMicroLsb);
            }
        }

        /// <summary>
        /// Same format as IntrusionIntegrationProtocol, applied to the RPS triple.
        /// </summary>
        public string RPSProtocolVersion
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, "{0}.{1:D2}.{2:D2}", RpsMajor, RpsMinor, (RpsMicroMsb << 8) | RpsMicroLsb);
            }
        }

        public string ExecuteProtocolVersion
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, "{0}.{1:D2}.{2:D2}", ExeMajor, ExeMinor, (ExeMicroMsb << 8) | ExeMicroLsb);
            }
        }

        /// <summary>
        /// Adds 14 bytes: panel type, twelve version bytes and busy flags, matching what Marshal
        /// appends.
        /// </summary>
        public override byte Length
        {
          get
          {
              return (byte) (base.Length + 14);
          }
        }

        public override byte[] Marshal
        {
          get
          {
             // Appends fields in the order the parsing constructor reads them from offset 3, micro
             // low byte before high.
             return base.Marshal.Concat(new byte[] { (byte) PanelType,
                                                    RpsMajor,
                                                    RpsMinor,
                                                    RpsMicroLsb,
                                                    RpsMicroMsb,
                                                    AutoMajor,
                                                    AutoMinor,
                                                    AutoMicroLsb,
                                                    AutoMicroMsb,
                                                    ExeMajor,
                                                    ExeMinor,
                                                    ExeMicroLsb,
                                                    ExeMicroMsb,
                                                    BusyFlags
             }).ToArray();
          }
        }

        public override String ToString()
        {
          String result = "Invalid response";
          if (ValidResponse)
          {
            // Accepts only a total of 17, which holds when the base length is 3 since this class
            // adds 14.
            if (Length == 17)
            {
              // Unlike the version properties, the minor number is unpadded here: major 5, minor
              // 3, micro 7 prints 5.3.07.
              result = string.Format(CultureInfo.CurrentCulture, "PanelType = {0} RPS Protocol = {1}.{2}.{3:D2}\n", 
                                                PanelType, RpsMajor, RpsMinor, (RpsMicroMsb << 8) | RpsMicroLsb);
              result += string.Format(CultureInfo.CurrentCulture, "         Automation Protocol = {0}.{1}.{2:D2}\n", AutoMajor, AutoMinor, (AutoMicroMsb << 8) | AutoMicroLsb);
              result += string.Format(CultureInfo.CurrentCulture, "          Execution Protocol = {0}.{1}.{2:D2}", ExeMajor, ExeMinor, (ExeMicroMsb << 8) | ExeMicroLsb);
            }
            else
            {
              result = "Response to Mode2WhatareYou has wrong length";
            }
          }

          return result;
        }


    }
}
