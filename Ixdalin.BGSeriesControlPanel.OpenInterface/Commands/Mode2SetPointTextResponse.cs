/*
 * Represents the panel's answer to setting a point text and adds no fields. It is built from
 * received bytes, or locally as an Ack with no error or with a given response and error type.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2SetPointTextResponse : BGSeriesControlPanelResponse
    {
        /// <inheritdoc/>
        public Mode2SetPointTextResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
            if (ValidResponse && rawAnswer != null)
            {
                var length = rawAnswer.Length;
            }
        }

        /// <inheritdoc/>
        public Mode2SetPointTextResponse()
            : base(
          BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetPointTextType,
          ResponseType.Ack, NakErrorType.NoError)
        {
        }

        /// <inheritdoc/>
        public Mode2SetPointTextResponse(ResponseType responseType, NakErrorType errorType)
            : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetPointTextType, responseType, errorType)
        {
        }
    }
}
