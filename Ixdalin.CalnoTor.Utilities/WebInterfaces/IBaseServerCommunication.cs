namespace Ixdalin.CalnoTor.Utilities.WebInterfaces
{
    using System;
    using Ixdalin.CalnoTor.Utilities.Json;

    /// <summary>
    /// The connection of a client to the web API and the event stream of another application.
    /// </summary>
    public interface IBaseServerCommunication
    {
        /// <summary>
        /// Raised when the event stream is connected and the connection id is known.
        /// </summary>
        event EventHandler<EventArgs>? EventStreamConnectionEstablished;

        /// <summary>
        /// Raised when the event stream connection is lost.
        /// </summary>
        event EventHandler<EventArgs>? EventStreamConnectionLost;

        /// <summary>
        /// Raised when the application reports the progress of a bulk operation.
        /// </summary>
        event EventHandler<ProgressData>? BulkProgress;

        /// <summary>
        /// The connection id of the event stream, to be handed to the application in requests.
        /// </summary>
        string ConnectionId { get; }

        /// <summary>
        /// The version of the application.
        /// </summary>
        string ApplicationVersion { get; }

        /// <summary>
        /// Whether the application runs in development mode.
        /// </summary>
        bool IsDevelopment { get; }

        /// <summary>
        /// Starts the connection. ConnectionId is known only once EventStreamConnectionEstablished
        /// has been raised.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the connection. Afterwards EventStreamConnectionLost may be raised and
        /// ConnectionId may no longer be valid.
        /// </summary>
        void Stop();
    }
}
