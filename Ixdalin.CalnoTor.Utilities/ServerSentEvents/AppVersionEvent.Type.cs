namespace Ixdalin.CalnoTor.Utilities.ServerSentEvents;

internal partial class AppVersionEvent
{
    /// <summary>
    /// Event type of the application version that the server sends on a new event stream connection.
    /// </summary>
    public const int Type = -3;
}
