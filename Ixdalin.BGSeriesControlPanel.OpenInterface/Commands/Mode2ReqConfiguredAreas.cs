/*
 * Requests the list of configured areas, a request that needs no payload. Parses the reply, a
 * bitmask starting at offset 3 in which each set bit names one configured area.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2ReqConfiguredAreas : BGSeriesControlPanelCommand
    {
        public Mode2ReqConfiguredAreas()
        : base(BGSeriesControlPanelCommandType.Mode2ReqConfiguredAreasType)
        {

        }
    }

    public class Mode2ReqConfiguredAreasResponse : BGSeriesControlPanelResponse
    {
        public Mode2ReqConfiguredAreasResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
            if (this.ValidResponse && rawAnswer is object)
            {
                // Every byte from offset 3 is scanned most significant bit first, and bit ii of
                // byte i maps to area i * 8 + ii. A first byte of 0x81 gives areas 1 and 8, and a
                // second byte of 0x40 gives area 10.
                for (int i = 0; i < rawAnswer.Length - 3; i++)
                {
                    for (int ii = 1; ii <= 8; ii++)
                    {
                        if (((rawAnswer[i + 3] >> (8 - ii)) & 1) == 1)
                        {
                            m_configuredAreas.Add((ushort)((i * 8) + (ii)));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Only this constructor fills the mask that Length and Marshal use; a parsed reply keeps
        /// an empty mask.
        /// </summary>
        public Mode2ReqConfiguredAreasResponse(List<ushort> configuredAreas)
        : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqConfiguredAreasType, ResponseType.MoreDataFollows, NakErrorType.NoError)
        {
            // Keeps the caller's list itself.
            m_configuredAreas = configuredAreas;
            m_areasMask = BGSeriesControlPanelHelpers.ListToMask(m_configuredAreas);
        }

        public ReadOnlyCollection<ushort> ConfiguredAreas
        {
            get
            {
                return m_configuredAreas.AsReadOnly();
            }
        }

        public override byte Length
        {
            get { return (byte)(base.Length + m_areasMask.Length); }
        }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal.Concat(m_areasMask).ToArray();
            }
        }

        // fields
        private byte[] m_areasMask = new byte[0];
        private List<ushort> m_configuredAreas = new List<ushort>();
    }
}
