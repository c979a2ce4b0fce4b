namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// The message requests the areas that are not ready to arm (CE-NPA-01 PTI-MID-2)
    /// 
    /// Panel will return an AreaNotReadyToArm message
    /// </summary>
    internal class Mode2ReqAreasNotReadyToArm : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// Header-only request with no payload; length and bytes are those of the base command
        /// alone.
        /// </summary>
        public override byte Length { get { return base.Length; } }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal;
            }
        }


        public Mode2ReqAreasNotReadyToArm()
            :
            base(BGSeriesControlPanelCommandType.Mode2ReqAreasNotReadyToArmType)
        {
        }
    }
}
