/*
 * Represents the panel's answer to setting an output text and adds no fields. It is built from
 * received bytes, or locally as an Ack with no error or with a given response and error type.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2SetOutputTextResponse : BGSeriesControlPanelResponse
    {
        /// <inheritdoc/>
        public Mode2SetOutputTextResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
            if (ValidResponse && rawAnswer != null)
            {
                var length = rawAnswer.Length;
            }
        }

        /// <inheritdoc/>
        public Mode2SetOutputTextResponse()
            : base(
          BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetOutputTextType,
          ResponseType.Ack, NakErrorType.NoError)
        {
        }

        /// <inheritdoc/>
        public Mode2SetOutputTextResponse(ResponseType responseType, NakErrorType errorType)
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetOutputTextType, responseType, errorType)
        {
        }
    }
}
