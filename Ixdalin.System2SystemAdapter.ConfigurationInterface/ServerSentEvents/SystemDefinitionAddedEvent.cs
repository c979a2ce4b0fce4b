/*
 * Wraps a system definition as a server-sent event of kind SystemDefinitionAdd. An outgoing
 * definition is first translated to external form, while a received generic event has its JSON
 * data parsed back into a SystemDefinition.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    public class SystemDefinitionAddedEvent : ServerSentEvent
    {
        /// <summary>
        /// The null-conditional is needed because the base arguments are evaluated before this
        /// body; the check below then turns a null definition into ArgumentNullException.
        /// </summary>
        public SystemDefinitionAddedEvent(SystemDefinition definition) : base(
            (int)ServerSentEventType.SystemDefinitionAdd,
            definition?.TranslateToExternal()) // translate to external before sending it
        {
            if (definition == null) {
                throw new ArgumentNullException(nameof(definition));
            }
        }

        /// <summary>
        /// data must already be a JsonElement, since the cast and parse run in the base call ahead
        /// of the kind check.
        /// </summary>
        public SystemDefinitionAddedEvent(ServerSentEvent sse) : base(
            sse?.type,
            JsonSerializer.Deserialize<SystemDefinition>(((JsonElement)sse!.data).GetRawText())) // not translating to external for sse definition
        {
            if (sse == null || sse.type != (int)ServerSentEventType.SystemDefinitionAdd) {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
            }
        }

        /// <summary>
        /// JsonIgnore keeps this typed view out of the serialized output, because data already
        /// carries the definition.
        /// </summary>
        [JsonIgnore] public SystemDefinition Definition => (SystemDefinition)data!;
    }
}
