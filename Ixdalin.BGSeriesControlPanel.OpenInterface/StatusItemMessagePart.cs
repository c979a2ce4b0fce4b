namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    /// <summary>
    /// Byte offsets of the parts of a status item: item type, number of entries, then the entries.
    /// </summary>
    public enum StatusItemMessagePart
    {
        /// <summary>
        /// Byte offsets inside one status item. Entries begin at offset 2.
        /// </summary>
        ITEM_TYPE = 0,
        ITEM_ENTRIES = 1,
        ITEM_DATA = 2
    };
}
