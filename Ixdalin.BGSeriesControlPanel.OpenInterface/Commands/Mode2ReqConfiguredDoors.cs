/*
 * Requests the configured doors, adding no fields or payload bytes of its own to the base command.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2ReqConfiguredDoors : BGSeriesControlPanelCommand
    {
        public Mode2ReqConfiguredDoors()
        : base(BGSeriesControlPanelCommandType.Mode2ReqConfiguredDoorsType)
        {
            
        }
    }
}
