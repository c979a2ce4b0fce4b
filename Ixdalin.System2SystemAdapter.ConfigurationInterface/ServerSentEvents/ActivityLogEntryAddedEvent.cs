using System;
using System.Globalization;
using System.Text.Json.Serialization;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    /// <summary>
    /// Server Sent Event that is sent when a new system log entry was added.
    /// </summary>
    public class ActivityLogEntryAddedEvent : ServerSentEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityLogEntryAddedEvent"/> class.
        /// </summary>
        /// <param name="logEntry">The added system log entry.</param>
        public ActivityLogEntryAddedEvent(SystemLogEntry logEntry)
            : base((int)SseEventTypeEnum.SseActivityLogEntryAdded, logEntry)
        {
            // The base call accepts null, so this check runs after it. Unlike the action events,
            // logEntry is stored as is, with no external translation.
            if (logEntry == null)
            {
                throw new ArgumentNullException(paramName: nameof(logEntry));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityLogEntryAddedEvent"/> class based on a <see cref="ServerSentEvent"/>.
        /// </summary>
        /// <param name="sse">A <see cref="ServerSentEvent"/>.</param>
        public ActivityLogEntryAddedEvent(ServerSentEvent sse)
            : base(
                  type: sse?.type,
                  System.Text.Json.JsonSerializer.Deserialize<SystemLogEntry>(((System.Text.Json.JsonElement)sse.data).GetRawText()))
        {
            // This runs after the payload has been parsed as SystemLogEntry. Only the event type
            // is verified.
            if (sse?.type != (int)SseEventTypeEnum.SseActivityLogEntryAdded)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
            }
        }

        /// <summary>
        /// Gets the system log entry of this event.
        /// </summary>
        [JsonIgnore]
        public SystemLogEntry LogEntry
        {
            get
            {
                // Both constructors put a SystemLogEntry in data, so this cast matches for either
                // path.
                return (SystemLogEntry)data;
            }
        }
    }
}
