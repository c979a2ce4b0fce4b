namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    /// <summary>
    /// The message type in the first byte of a message that the panel sends on its own (not as a response).
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Asynchronous panel status message (the same protocol identifier as BGSeriesControlPanelProtocolType.AsyncPanelStatusMessagesType)
        /// </summary>
        PanelStatus = 0x02
    };
}
