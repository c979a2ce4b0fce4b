namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// The message requests the state of faulted points (CE-NPA-01 PTI-MID-2)
    /// 
    /// Panel will return a FaultedPoints messages.
    /// </summary>
    internal class Mode2ReqFaultedPoints : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// No parameters are sent; the request is the base command bytes only.
        /// </summary>
        public override byte Length { get { return base.Length; } }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal;
            }
        }


        public Mode2ReqFaultedPoints()
            :
            base(BGSeriesControlPanelCommandType.Mode2ReqFaultedPointsType)
        {
        }
    }
}
