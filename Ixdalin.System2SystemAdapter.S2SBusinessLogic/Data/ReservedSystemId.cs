namespace Ixdalin.System2SystemAdapter.S2SBusinessLogic.Data
{
    /// <summary>
    /// Values in this enumerations mark reserved IDs in the range from 0 to 100 in a system that implements the S2S protocol. 
    /// </summary>
    public enum ReservedSystemId
    {
        /// <summary>
        /// The ID is not in the reserved range.
        /// </summary>
        None = 0,
        /// <summary>
        /// Identifies the DateTimeDevice in a system's list of event or action types.
        /// </summary>
        DateTimeDevice = 1,
        /// <summary>
        /// Identifies the last reserved ID in a system.
        /// </summary>
        LastDevice = 100,
    }
}
