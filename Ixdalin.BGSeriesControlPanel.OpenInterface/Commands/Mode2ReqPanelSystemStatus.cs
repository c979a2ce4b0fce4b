/*
 * Requests the panel's system status and decodes or builds the reply. The reply payload is 13
 * bytes after the header. It holds the firmware version, a 16-bit firmware revision, the panel
 * type and an option byte, followed by 16-bit status, checksum, CRC and new-event values. All
 * multi-byte fields go high byte first. Only version, revision and panel type are exposed as
 * properties; the other fields are stored so that Marshal can reproduce the full payload.
 */
using System;
using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2ReqPanelSystemStatus : BGSeriesControlPanelCommand
    {

        public Mode2ReqPanelSystemStatus() : base(BGSeriesControlPanelCommandType.Mode2ReqPanelSystemStatusType)
        {
        }
    }

    public class Mode2ReqPanelSystemStatusResponse : BGSeriesControlPanelResponse
    {
        private byte m_firmwareVersion = 0;
        private UInt16 m_firmwareRevision = 0;
        private PanelId m_panelType = PanelId.Unknown;
        private byte m_option = 0;
        private UInt16 m_panelStatus = 0;
        private UInt16 m_checksum = 0;
        private UInt16 m_crc = 0;
        private UInt16 m_newEvents = 0;

        public byte FirmwareVersion { get { return m_firmwareVersion; } }
        public UInt16 FirmwareRevision { get { return m_firmwareRevision; } }
        public PanelId PanelType { get { return m_panelType; } }

        public override byte Length
        {
            get
            {
                // 1 + 2 + 1 + 1 + 2 + 2 + 2 + 2 = 13 payload bytes.
                return (byte)(base.Length + 13);
            }
        }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal.Concat(new byte[] {
          m_firmwareVersion,
          (byte)(m_firmwareRevision >> 8), (byte)m_firmwareRevision,
          (byte)m_panelType,
          m_option,
          (byte)(m_panelStatus >> 8), (byte)m_panelStatus,
          (byte)(m_checksum >> 8), (byte)m_checksum,
          (byte)(m_crc >> 8), (byte)m_crc,
          (byte)(m_newEvents >> 8), (byte)m_newEvents
        }).ToArray();
            }
        }

        /// <summary>
        /// Builds a reply from given values; the parameters map one-to-one onto the fields in wire
        /// order.
        /// </summary>
        public Mode2ReqPanelSystemStatusResponse(byte fwVersion, UInt16 fwRevision,
          PanelId panelId, byte option, UInt16 status, UInt16 checksum, UInt16 crc, UInt16 events) :
          base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqPanelSystemStatusType, ResponseType.MoreDataFollows, NakErrorType.NonspecificError)
        {
            m_firmwareVersion = fwVersion;
            m_firmwareRevision = fwRevision;
            m_panelType = panelId;
            m_option = option;
            m_panelStatus = status;
            m_checksum = checksum;
            m_crc = crc;
            m_newEvents = events;
        }

        public Mode2ReqPanelSystemStatusResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer) :
          base(cmd, rawAnswer)
        {
            if (ValidResponse && rawAnswer != null)
            {
                // Bytes beyond index 15 are ignored. A shorter answer leaves every field at 0 and
                // the panel type as PanelId.Unknown.
                if (rawAnswer.Length > 15)  // should be 16 or higher
                {
                    m_firmwareVersion = rawAnswer[3];
                    // A revision arriving as 0x01 at index 4 and 0x02 at index 5 becomes 0x0102,
                    // which is 258.
                    m_firmwareRevision = (UInt16)((rawAnswer[4] << 8) | rawAnswer[5]);
                    m_panelType = (PanelId)rawAnswer[6];
                    m_option = rawAnswer[7];
                    m_panelStatus = (UInt16)((rawAnswer[8] << 8) | rawAnswer[9]);
                    m_checksum = (UInt16)((rawAnswer[10] << 8) | rawAnswer[11]);
                    m_crc = (UInt16)((rawAnswer[12] << 8) | rawAnswer[13]);
                    m_newEvents = (UInt16)((rawAnswer[14] << 8) | rawAnswer[15]);
                }
            }
        }
    }
}
