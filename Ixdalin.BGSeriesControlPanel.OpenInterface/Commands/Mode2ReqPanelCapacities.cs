/*
 * Requests the panel's capacity figures and decodes or builds the reply. The request is only the
 * command base. The reply payload is a fixed 12 bytes. It starts with a panel id byte, then four
 * 16-bit counts (areas, points, outputs, users) sent high byte first. It ends with single bytes
 * for keypads, doors and event record size. The raw-answer constructor and Marshal use the same
 * field order.
 */
using System;
using System.Linq;


namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2ReqPanelCapacities : BGSeriesControlPanelCommand
    {
        public Mode2ReqPanelCapacities() : base(BGSeriesControlPanelCommandType.Mode2ReqPanelCapacitiesType)
        {
        }

        public override byte Length
        {
            get
            {
                return base.Length;
            }
        }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal;
            }
        }

    }

    public class Mode2ReqPanelCapacitiesResponse : BGSeriesControlPanelResponse
    {
        private PanelId m_panelId = PanelId.Unknown;
        private UInt16 m_nrAreas = 0;
        private UInt16 m_nrPoints = 0;
        private UInt16 m_nrOutputs = 0;
        private UInt16 m_nrUsers = 0;
        private byte m_nrKeypads = 0;
        private byte m_nrDoors = 0;
        private byte m_eventRecordSize = 0;

        public PanelId PanelType { get { return m_panelId; } }
        public UInt16 Areas { get { return m_nrAreas; } }
        public UInt16 Points { get { return m_nrPoints; } }
        public UInt16 Outputs { get { return m_nrOutputs; } }
        public UInt16 Users { get { return m_nrUsers; } }
        public Byte Keypads { get { return m_nrKeypads; } }
        public Byte Doors { get { return m_nrDoors; } }
        public byte EventRecordSize { get { return m_eventRecordSize; } }

        public override byte Length
        {
            get
            {
                // 1 + 4 x 2 + 3 = 12 payload bytes, matching the list that Marshal writes.
                return (byte)(base.Length + 12);
            }
        }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal.Concat(new byte[] {
          (byte)m_panelId,
          (byte)(m_nrAreas >> 8), (byte)m_nrAreas,
          (byte)(m_nrPoints >> 8), (byte)m_nrPoints,
          (byte)(m_nrOutputs >> 8), (byte)m_nrOutputs,
          (byte)(m_nrUsers >> 8), (byte)m_nrUsers,
          (byte)m_nrKeypads,
          (byte)m_nrDoors,
          (byte)m_eventRecordSize
        }).ToArray();
            }
        }

        public Mode2ReqPanelCapacitiesResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer) : base(cmd, rawAnswer)
        {
            // Accepts only a 15-byte answer: the three header bytes plus the 12-byte payload. Any
            // other size leaves PanelType as PanelId.Unknown and every count at 0.
            if (ValidResponse && rawAnswer != null && rawAnswer.Length == 12 + 3)
            {
                // Cast without a range check, so a byte that matches no named PanelId member is
                // kept as an unnamed enum value.
                m_panelId = (PanelId)rawAnswer[3];
                // Big-endian: bytes 0x01 0x04 at indices 4 and 5 give 260 areas.
                m_nrAreas = (UInt16)((rawAnswer[4] << 8) | rawAnswer[5]);
                m_nrPoints = (UInt16)((rawAnswer[6] << 8) | rawAnswer[7]);
                m_nrOutputs = (UInt16)((rawAnswer[8] << 8) | rawAnswer[9]);
                m_nrUsers = (UInt16)((rawAnswer[10] << 8) | rawAnswer[11]);
                m_nrKeypads = rawAnswer[12];
                m_nrDoors = rawAnswer[13];
                m_eventRecordSize = rawAnswer[14];
            }
        }

        public Mode2ReqPanelCapacitiesResponse(PanelId panelId, UInt16 areas, UInt16 points, UInt16 outputs, UInt16 users, byte keypads, byte doors, byte eventRecSize)
          : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqPanelCapacitiesType, ResponseType.MoreDataFollows, NakErrorType.NoError)
        {
            m_panelId = panelId;
            m_nrAreas = areas;
            m_nrDoors = doors;
            m_nrPoints = points;
            m_nrOutputs = outputs;
            m_nrUsers = users;
            m_nrKeypads = keypads;
            m_nrDoors = doors;
            m_eventRecordSize = eventRecSize;
        }

    }
}
