namespace Ixdalin.CalnoTor.Utilities.ServerSentEvents;

internal partial class ConnectionIdEvent
{
    /// <summary>
    /// Event type of the connection id that the server sends first on a new event stream connection (the types of the applications' own events count up from 0, the ping event is -1).
    /// </summary>
    public const int Type = -2;
}
