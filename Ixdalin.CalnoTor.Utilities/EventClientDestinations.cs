using System;

namespace Ixdalin.CalnoTor.Utilities
{
    /// <summary>
    /// The event stream clients a server-sent event is sent to.
    /// </summary>
    [Flags]
    public enum EventClientDestinations
    {
        /// <summary>
        /// Clients on this machine.
        /// </summary>
        LocalHost = 1,

        /// <summary>
        /// Clients on other machines.
        /// </summary>
        RemoteHosts = 2,

        /// <summary>
        /// All clients.
        /// </summary>
        All = LocalHost | RemoteHosts
    }
}
