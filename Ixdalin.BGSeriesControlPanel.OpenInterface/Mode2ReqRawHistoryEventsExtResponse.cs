namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    /// <summary>
    /// Handles command Mode2ReqRawHistoryEventsExtType.
    /// </summary>
    internal class Mode2ReqRawHistoryEventsExtResponse : BGSeriesControlPanelResponse
    {
        /// <summary>
        /// Constructor taking raw RawHistoryEventsExt data and command..
        /// </summary>
        /// <param name="cmd">The original command that was sent to the panel that generated this response.</param>
        /// <param name="rawAnswer">The Data received from the panel for the noted command.</param>
        public Mode2ReqRawHistoryEventsExtResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
        }
    }
}
