namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// The message requests the number of alarm memory priorities (CE-NPA-01 PTI-MID-2)
    /// 
    /// Panel will return an AlarmMemoryPriorities message.
    /// </summary>
    internal class Mode2ReqAlarmMemoryPriorities : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// Header-only request: no payload, so length and bytes are exactly those of the base
        /// command.
        /// </summary>
        public override byte Length { get { return base.Length; } }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal;
            }
        }


        public Mode2ReqAlarmMemoryPriorities()
            :
            base(BGSeriesControlPanelCommandType.Mode2ReqAlarmMemoryPrioritiesType)
        {
        }
    }
}
