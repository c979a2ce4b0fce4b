/*
 * Represents the panel's reply to a set-date-time command, built either from the sent command and
 * its raw answer bytes or as a ready-made reply.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// The parameterless constructor gives an Ack with NoError, tagged with the set-date-time
    /// command type and read from no answer bytes.
    /// </summary>
    public class Mode2SetPanelDateTimeResponse : BGSeriesControlPanelResponse
    {
        /// <inheritdoc/>
        public Mode2SetPanelDateTimeResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
        }

        /// <inheritdoc/>
        public Mode2SetPanelDateTimeResponse()
            : base(
          BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetPanelDateTimeType,
          ResponseType.Ack, NakErrorType.NoError)
        {
        }
    }
}
