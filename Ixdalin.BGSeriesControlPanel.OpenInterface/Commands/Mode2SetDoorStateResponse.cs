/*
 * Represents the panel's answer to setting a door state and has no fields of its own. It is built
 * either from received bytes or locally, as an Ack with no error or with a given response and
 * error type.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2SetDoorStateResponse : BGSeriesControlPanelResponse
    {
        /// <inheritdoc/>
        public Mode2SetDoorStateResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
        }

        /// <inheritdoc/>
        public Mode2SetDoorStateResponse()
            : base(
          BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetDoorStateType,
          ResponseType.Ack, NakErrorType.NoError)
        {
        }

        /// <inheritdoc/>
        public Mode2SetDoorStateResponse(ResponseType responseType, NakErrorType errorType)
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetDoorStateType, responseType, errorType)
        {
        }
    }
}
