namespace Ixdalin.CalnoTor.Utilities.ServerSentEvents;

internal partial class DevelopmentStateEvent
{
    /// <summary>
    /// Event type of the development state that the server sends on a new event stream connection.
    /// </summary>
    public const int Type = -4;
}
