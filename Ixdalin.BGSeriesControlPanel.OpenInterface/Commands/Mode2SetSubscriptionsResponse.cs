/*
 * Represents the panel's reply to a set-subscriptions command, built either from the sent command
 * and its raw answer bytes or as a ready-made reply.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// The parameterless constructor gives an Ack with NoError, tagged with the set-subscriptions
    /// command type and read from no answer bytes.
    /// </summary>
    public class Mode2SetSubscriptionsResponse : BGSeriesControlPanelResponse
    {
        /// <inheritdoc/>
        public Mode2SetSubscriptionsResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
        }

        /// <inheritdoc/>
        public Mode2SetSubscriptionsResponse()
            : base(
          BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetSubscriptionsType,
          ResponseType.Ack, NakErrorType.NoError)
        {
        }
    }
}
