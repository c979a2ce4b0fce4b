using System.Linq;


namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// The message requests the details of the next alarm for the specified priority (CE-NPA-01 PTI-MID-2)
    /// 
    /// Panel will return an AlarmMemoryDetail / AlarmMemoryDetailv2 (the latter includes BIS / P&amp;Ak and P&amp;A P&amp;Ak NameLengths) message (which depends on mode).
    /// </summary>
    internal class Mode2ReqAlarmMemoryDetail : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// Gets the priority
        /// </summary>
        private AlarmPriority m_priority;
        /// <summary>
        /// Chooses between the one-byte payload and the five-byte payload with lastArea and
        /// lastPKU; only the three-argument constructor sets it.
        /// </summary>
        private bool m_bUseOptionals = false;
        /// <summary>
        /// Last area for which the user has requested alarm detail request 
        /// </summary>
        private ushort m_lastArea;
        /// <summary>
        /// Last point for which the user has requested alarm detail request. 
        /// This is set to a 0 if the user is in the alarm detail page for the area AlarmInfo 
        /// which will request with the lastPKU set to zero.
        /// </summary>
        private ushort m_lastPKU;

        /// <summary>
        /// Must agree with Marshal: one byte for the priority alone, or five once lastArea and
        /// lastPKU are included.
        /// </summary>
        public override byte Length { get { if (!m_bUseOptionals) { return (byte)(base.Length + 1); } return (byte)(base.Length + 5); } }

        public override byte[] Marshal
        {
            get
            {
                // The priority enum is sent as its value truncated to one byte.
                if (!m_bUseOptionals) { return base.Marshal.Concat(new byte[] { (byte)m_priority }).ToArray(); }
                // lastArea and lastPKU go high byte first; area 0x0102 becomes 0x01, 0x02, and a
                // lastPKU of 0 sends two zero bytes.
                return base.Marshal.Concat(new byte[] { (byte)m_priority, (byte)(m_lastArea >> 8), (byte)(m_lastArea), (byte)(m_lastPKU >> 8), (byte)(m_lastPKU) }).ToArray();
            }
        }

        public Mode2ReqAlarmMemoryDetail(AlarmPriority priority)
            :
            base(BGSeriesControlPanelCommandType.Mode2ReqAlarmMemoryDetailType)
        {
            m_priority = priority;
        }

        /// <summary>
        /// Constructor to optionally include the lastArea and lastPKU as per CE-NPA-01 PTI-MID-2
        /// </summary>
        /// <param name="priority"></param>
        /// <param name="lastArea"></param>
        /// <param name="lastPKU"></param>
        public Mode2ReqAlarmMemoryDetail(AlarmPriority priority, ushort lastArea, ushort lastPKU)
            :
            base(BGSeriesControlPanelCommandType.Mode2ReqAlarmMemoryDetailType)
        {
            m_priority = priority;
            m_bUseOptionals = true;
            m_lastArea = lastArea;
            m_lastPKU = lastPKU;
        }
    }
}
