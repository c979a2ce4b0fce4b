/*
 * Announces that an event definition was locked by a connection. The event id and connection id
 * are packed into a LockData payload of kind EventDefinitionLock, and received events are parsed
 * back into LockData.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

using Ixdalin.CalnoTor.Utilities.Json;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    public class EventDefinitionLockedEvent : ServerSentEvent
    {
        public EventDefinitionLockedEvent(int eventId, string connectionId) : base(
            (int)ServerSentEventType.EventDefinitionLock,
            new LockData(eventId, connectionId))
        {
        }

        /// <summary>
        /// The raw JSON of data is deserialized into LockData in the base call, before the kind is
        /// checked below.
        /// </summary>
        public EventDefinitionLockedEvent(ServerSentEvent sse) : base(
            sse?.type,
            JsonSerializer.Deserialize<LockData>(((JsonElement)sse!.data).GetRawText()))
        {
            if (sse == null || sse.type != (int)ServerSentEventType.EventDefinitionLock) {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
            }
        }

        /// <summary>
        /// Reads entityId from the payload, the field the first constructor filled with eventId.
        /// </summary>
        [JsonIgnore] public int EventId => ((LockData)data!).entityId;
        /// <summary>
        /// Reads connectionId from the payload and returns it as non-null.
        /// </summary>
        [JsonIgnore] public string ConnectionId => ((LockData)data!).connectionId!;
    }
}
