/*
 * Represents the panel's answer to setting an area text and adds no fields. One constructor passes
 * received bytes to the base class; the other two build an Ack with no error, or a response with a
 * given type and error.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2SetAreaTextResponse : BGSeriesControlPanelResponse
    {
        /// <inheritdoc/>
        public Mode2SetAreaTextResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
            if (ValidResponse && rawAnswer != null)
            {
                var length = rawAnswer.Length;
            }
        }

        /// <inheritdoc/>
        public Mode2SetAreaTextResponse()
            : base(
          BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetAreaTextType,
          ResponseType.Ack, NakErrorType.NoError)
        {
        }

        /// <inheritdoc/>
        public Mode2SetAreaTextResponse(ResponseType responseType, NakErrorType errorType)
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetAreaTextType, responseType, errorType)
        {
        }
    }
}
