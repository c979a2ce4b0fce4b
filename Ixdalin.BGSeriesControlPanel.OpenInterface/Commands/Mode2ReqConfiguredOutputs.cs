/*
 * Request for the configured outputs; it carries only its command type and adds no fields or
 * overrides of its own.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2ReqConfiguredOutputs : BGSeriesControlPanelCommand
    {
        public Mode2ReqConfiguredOutputs() : base(BGSeriesControlPanelCommandType.Mode2ReqConfiguredOutputsType)
        {
        }
    }
}
