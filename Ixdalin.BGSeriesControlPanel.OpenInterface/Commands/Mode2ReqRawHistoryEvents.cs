/*
 * Builds the request for a run of raw history events: after the three header bytes it appends a
 * count byte and a four-byte big-endian starting event, the same layout ParseCommand reads back
 * for this type.
 */
using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// The message requests the number of specified raw history events (CE-NPA-01 PTI-MID-2)
    /// 
    /// Panel will return RawHistoryEvent messages.
    /// </summary>
    internal class Mode2ReqRawHistoryEvents : BGSeriesControlPanelCommand
    {
        private byte m_nrEvents;
        private uint m_startingEvent;

        /// <summary>
        /// One count byte plus four event bytes, so the length byte Marshal writes is 6.
        /// </summary>
        public override byte Length { get { return (byte)(base.Length + 1 + 4); } }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal.Concat(new byte[] { m_nrEvents, (byte)(m_startingEvent >> 24), (byte)(m_startingEvent >> 16), (byte)(m_startingEvent >> 8), (byte)m_startingEvent }).ToArray();
            }
        }


        public Mode2ReqRawHistoryEvents(byte nrEvents, uint startingEvent)
            :
            base(BGSeriesControlPanelCommandType.Mode2ReqRawHistoryEventsType)
        {
            m_nrEvents = nrEvents;
            m_startingEvent = startingEvent;
        }
    }
}
