/*
 * The reply to an end-session command, either parsed from a raw answer for a sent command or built
 * as an error-free acknowledgement.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2TerminateSessionResponse : BGSeriesControlPanelResponse
    {
        public Mode2TerminateSessionResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer) 
            : base(cmd, rawAnswer)
        {            
        }

        public Mode2TerminateSessionResponse()
          : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2TerminateSessionType, 
          ResponseType.Ack, NakErrorType.NoError)
        {
        }
    }
}
