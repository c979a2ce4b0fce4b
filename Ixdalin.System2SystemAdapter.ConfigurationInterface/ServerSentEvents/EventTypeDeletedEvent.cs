/*
 * Reports the removal of an event type, identified by system id and type name, in an
 * EntityWithName payload of kind EventTypeDelete. Received events are parsed back into
 * EntityWithName.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    public class EventTypeDeletedEvent : ServerSentEvent
    {
        /// <summary>
        /// name is not validated, so a null name travels as null and Name is declared nullable.
        /// </summary>
        public EventTypeDeletedEvent(int systemId, string name) : base(
            (int)ServerSentEventType.EventTypeDelete,
            new EntityWithName(systemId, name))
        {
        }

        /// <summary>
        /// The raw JSON text of data is deserialized into EntityWithName before the kind is
        /// verified below.
        /// </summary>
        public EventTypeDeletedEvent(ServerSentEvent sse) : base(
            sse?.type,
            JsonSerializer.Deserialize<EntityWithName>(((JsonElement)sse!.data).GetRawText()))
        {
            if (sse == null || sse.type != (int)ServerSentEventType.EventTypeDelete)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
            }
        }

        /// <summary>
        /// entityId holds the system id given to the first constructor.
        /// </summary>
        [JsonIgnore] public int SystemId => ((EntityWithName)data!).entityId;
        [JsonIgnore] public string? Name => ((EntityWithName)data!).name;
    }
}
