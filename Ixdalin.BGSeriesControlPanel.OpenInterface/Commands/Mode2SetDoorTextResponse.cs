/*
 * Represents the panel's answer to setting a door text and adds no fields. It is built from
 * received bytes, or locally as an Ack with no error or with a given response and error type.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2SetDoorTextResponse : BGSeriesControlPanelResponse
    {
        /// <inheritdoc/>
        public Mode2SetDoorTextResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
            if (ValidResponse && rawAnswer != null)
            {
                var length = rawAnswer.Length;
            }
        }

        /// <inheritdoc/>
        public Mode2SetDoorTextResponse()
            : base(
          BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetDoorTextType,
          ResponseType.Ack, NakErrorType.NoError)
        {
        }

        /// <inheritdoc/>
        public Mode2SetDoorTextResponse(ResponseType responseType, NakErrorType errorType)
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetDoorTextType, responseType, errorType)
        {
        }
    }
}
