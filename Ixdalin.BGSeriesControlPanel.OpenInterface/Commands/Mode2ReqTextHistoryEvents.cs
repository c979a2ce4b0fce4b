using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// Request a series of text history events (0x16)
    /// 
    /// Server response:
    /// 0 or more TextHistoryEvent messages
    /// </summary>
    internal class Mode2ReqTextHistoryEvents : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// Gets the number of events
        /// </summary>
        private byte m_nrEvents;
        /// <summary>
        /// Gets the start event
        /// </summary>
        private uint m_startEvent;

        /// <summary>
        /// Count byte plus a four-byte start event; must stay in step with the five bytes built in
        /// Marshal.
        /// </summary>
        public override byte Length { get { return (byte)(base.Length + 1 + 4); } }

        public override byte[] Marshal
        {
            get
            {
                // Start event goes big-endian after the count: start event 256 gives 0x00, 0x00,
                // 0x01, 0x00. A count of zero still sends all five bytes.
                return base.Marshal.Concat(new byte[] { m_nrEvents, (byte)(m_startEvent >> 24), (byte)(m_startEvent >> 16), (byte)(m_startEvent >> 8), (byte)m_startEvent }).ToArray();
            }
        }

        /// <summary>
        /// Constructor that takes the number of events and the start event
        /// </summary>
        /// <param name="nrEvents">Number of events</param>
        /// <param name="startEvent">Start event</param>
        public Mode2ReqTextHistoryEvents(byte nrEvents, uint startEvent)
            :
            base(BGSeriesControlPanelCommandType.Mode2ReqTextHistoryEventsType)
        {
            m_nrEvents = nrEvents;
            m_startEvent = startEvent;
        }
    }
}
