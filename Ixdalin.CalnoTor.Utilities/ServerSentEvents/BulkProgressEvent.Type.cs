namespace Ixdalin.CalnoTor.Utilities.ServerSentEvents;

public partial class BulkProgressEvent
{
    /// <summary>
    /// Event type of the progress of a bulk operation, sent to the client that asked for it.
    /// </summary>
    public const int Type = -5;
}
