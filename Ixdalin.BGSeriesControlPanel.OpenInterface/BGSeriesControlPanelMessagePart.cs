namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    /// <summary>
    /// Byte offsets of the header parts of a panel status message: message type followed by a two byte length (high byte first).
    /// </summary>
    public enum BGSeriesControlPanelMessagePart
    {
        /// <summary>
        /// The listener adds these three header bytes to the decoded length to get the frame size.
        /// </summary>
        MESSAGETYPE = 0,
        LENGTH_H = 1,
        LENGTH_L = 2
    };
}
