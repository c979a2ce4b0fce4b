namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// Request alarm memory summary (CE-NPA-01 PTI-MID-2)
    /// The system returns the number of alarms in alarm memory and the details of the highest priority alarm.
    /// Replies with AlarmNotification or AlarmNotificationv2 (which depends on mode).
    /// </summary>
    internal class Mode2ReqAlarmMemorySummary : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// No payload follows the command; length and bytes come from the base command alone.
        /// </summary>
        public override byte Length { get { return base.Length; } }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal;
            }
        }

        /// <summary>
        /// Takes no arguments because the request carries no parameters.
        /// </summary>
        public Mode2ReqAlarmMemorySummary()
            :
            base(BGSeriesControlPanelCommandType.Mode2ReqAlarmMemorySummaryType)
        {
        }
    }
}
