/*
 * Wraps an event definition as a server-sent event of kind EventDefinitionAdd. It is built one of
 * two ways: from a definition about to be sent, or from a received generic event whose JSON data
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
    public class EventDefinitionAddedEvent : ServerSentEvent
    {
        /// <summary>
        /// The null-conditional call is needed because the base call runs before the body; the
        /// check below can then throw ArgumentNullException instead of failing inside the base
        /// arguments.
        /// </summary>
        public EventDefinitionAddedEvent(EventDefinition definition) : base(
            (int)ServerSentEventType.EventDefinitionAdd,
            definition?.TranslateToExternal()) // translate to external before sending it
        {
            if (definition == null) {
                throw new ArgumentNullException(nameof(definition));
            }
        }

        /// <summary>
        /// data must already be a JsonElement holding a definition object, because the cast and
        /// parse happen in the base call before the type check.
        /// </summary>
        public EventDefinitionAddedEvent(ServerSentEvent sse) : base(
            sse?.type,
            JsonSerializer.Deserialize<EventDefinition>(((JsonElement)sse!.data).GetRawText())) // not translating to external for sse definition
        {
            if (sse == null || sse.type != (int)ServerSentEventType.EventDefinitionAdd) {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
            }
        }

        /// <summary>
        /// JsonIgnore keeps this typed view of data out of the serialized event, so the payload is
        /// written only once.
        /// </summary>
        [JsonIgnore] public EventDefinition Definition => (EventDefinition)data!;
    }
}
