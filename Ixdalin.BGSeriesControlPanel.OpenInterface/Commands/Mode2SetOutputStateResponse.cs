/*
 * Represents the panel's answer to switching an output and has no fields of its own. It is built
 * from received bytes, or locally as an Ack with no error or with a given response and error type.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2SetOutputStateResponse : BGSeriesControlPanelResponse
    {
        /// <inheritdoc/>
        public Mode2SetOutputStateResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
        }

        /// <inheritdoc/>
        public Mode2SetOutputStateResponse()
            : base(
          BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetOutputStateType,
          ResponseType.Ack, NakErrorType.NoError)
        {
        }

        /// <inheritdoc/>
        public Mode2SetOutputStateResponse(ResponseType responseType, NakErrorType errorType)
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetOutputStateType, responseType, errorType)
        {
        }
    }
}
