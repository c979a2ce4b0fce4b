/*
 * Wraps an event definition as a server-sent event of kind EventDefinitionChange. When sending,
 * the definition is translated to external form; when receiving, the JSON data of a generic event
 * is parsed back into an EventDefinition.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    public class EventDefinitionChangedEvent : ServerSentEvent
    {
        /// <summary>
        /// The null-conditional keeps the base arguments from throwing on null, so the body's check
        /// is what reports a missing definition.
        /// </summary>
        public EventDefinitionChangedEvent(EventDefinition definition) : base(
            (int)ServerSentEventType.EventDefinitionChange,
            definition?.TranslateToExternal()) // translate to external before sending it
        {
            if (definition == null) {
                throw new ArgumentNullException(nameof(definition));
            }
        }

        public EventDefinitionChangedEvent(ServerSentEvent sse) : base(
            sse?.type,
            JsonSerializer.Deserialize<EventDefinition>(((JsonElement)sse!.data).GetRawText())) // not translating to external for sse definition
        {
            // Only EventDefinitionChange is accepted; any other kind throws ArgumentException
            // naming the received type, after data has already been parsed.
            if (sse == null || sse.type != (int)ServerSentEventType.EventDefinitionChange) {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
            }
        }

        /// <summary>
        /// Casts the stored payload back to EventDefinition; it is ignored during serialization
        /// because data already carries it.
        /// </summary>
        [JsonIgnore] public EventDefinition Definition => (EventDefinition)data!;
    }
}
