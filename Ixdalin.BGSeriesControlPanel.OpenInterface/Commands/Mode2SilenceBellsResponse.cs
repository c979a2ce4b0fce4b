/*
 * The reply to a silence-bells command, either parsed from a raw answer for a sent command or
 * built as a plain error-free acknowledgement.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2SilenceBellsResponse : BGSeriesControlPanelResponse
    {
        public Mode2SilenceBellsResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
        }

        public Mode2SilenceBellsResponse()
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SilenceBellsType, ResponseType.Ack, NakErrorType.NoError)
        {
        }
    }
}
