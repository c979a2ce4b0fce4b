using Microsoft.AspNetCore.Http;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;

namespace Ixdalin.CalnoTor.Utilities
{
    /// <summary>
    /// Server of a server-sent events stream.
    /// </summary>
    public interface IEventServer
    {
        /// <summary>
        /// Called when the event stream connection of a client closed.
        /// </summary>
        /// <param name="connectionId">The connection id of the client</param>
        delegate void OnConnectionClosed(string connectionId);

        /// <summary>
        /// The path of the event stream below the web entry point.
        /// </summary>
        string Stream { get; }

        void Start();

        void Stop();

        /// <summary>
        /// The callback receives the connection id of the client whose stream closed.
        /// </summary>
        void RegisterConnectionClosedCallback(OnConnectionClosed callback);

        void UnregisterConnectionClosedCallback(OnConnectionClosed callback);

        /// <summary>
        /// Adds the client of the request to the stream and returns its connection id.
        /// </summary>
        string AddEventClient(HttpContext context);

        /// <summary>
        /// Blocks until the client closed its connection.
        /// </summary>
        void WaitForDisconnect(string clientId);

        void RemoveEventClient(string clientId);

        void SendMessage(ServerSentEvent evt, EventClientDestinations destinations);

        /// <summary>
        /// Sends only to the client with this connection id, unlike the overload above that sends
        /// to a set of destinations.
        /// </summary>
        void SendMessage(ServerSentEvent evt, string clientId);
    }
}
