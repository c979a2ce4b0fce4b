/*
 * Carries the integer id of a deleted event definition as a server-sent event of kind
 * EventDefinitionDelete, either built from the id or read back from a received event.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

using Ixdalin.CalnoTor.Utilities.ServerSentEvents;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    public class EventDefinitionDeletedEvent : ServerSentEvent
    {
        public EventDefinitionDeletedEvent(int eventId) : base(
            (int)ServerSentEventType.EventDefinitionDelete,
            eventId)
        {
        }

        /// <summary>
        /// data must be a JsonElement holding a JSON number in Int32 range; GetInt32 throws for a
        /// string or for a number such as 3000000000.
        /// </summary>
        public EventDefinitionDeletedEvent(ServerSentEvent sse) : base(
            sse?.type,
            ((JsonElement)sse!.data).GetInt32())
        {
            if (sse == null || sse.type != (int)ServerSentEventType.EventDefinitionDelete) {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
            }
        }

        /// <summary>
        /// Unboxes the id stored as data.
        /// </summary>
        [JsonIgnore] public int EventId => (int)data!;
    }
}
