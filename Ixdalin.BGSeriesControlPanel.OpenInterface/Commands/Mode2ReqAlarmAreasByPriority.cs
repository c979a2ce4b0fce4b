using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// The message requests the list of areas with alarms of the specified priority (CE-NPA-01 PTI-MID-2)
    /// 
    /// Panel will return an AlarmAreaByPriority message.
    /// </summary>
    internal class Mode2ReqAlarmAreasByPriority : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// The requested priority
        /// </summary>
        private byte m_priority;

        /// <summary>
        /// One payload byte follows the base command bytes, so the length is always the base length
        /// plus one.
        /// </summary>
        public override byte Length { get { return (byte)(base.Length + 1); } }

        public override byte[] Marshal
        {
            get
            {
                // The priority is appended unchanged after the base bytes, matching the extra byte
                // counted in Length.
                return base.Marshal.Concat(new byte[] { m_priority }).ToArray();
            }
        }


        /// <summary>
        /// Constructor that takes the requested priority
        /// </summary>
        public Mode2ReqAlarmAreasByPriority(byte priority)
            :
            base(BGSeriesControlPanelCommandType.Mode2ReqAlarmAreasByPriorityType)
        {
            m_priority = priority;
        }
    }
}
