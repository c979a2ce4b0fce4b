/*
 * Wraps a system type description as a server-sent event of kind SystemTypeAdd. Outgoing
 * descriptions are translated to external form, while a received event has its JSON data parsed
 * back into a TypeDescription.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    public class SystemTypeAddedEvent : ServerSentEvent
    {
        /// <summary>
        /// The null-conditional keeps the base arguments from failing on null, so the body can
        /// report a missing description with ArgumentNullException.
        /// </summary>
        public SystemTypeAddedEvent(TypeDescription description) : base(
            (int)ServerSentEventType.SystemTypeAdd,
            description?.TranslateToExternal()) // translate to external before sending it
        {
            if (description == null) {
                throw new ArgumentNullException(nameof(description));
            }
        }

        /// <summary>
        /// data must be a JsonElement, because the cast and parse happen in the base call before
        /// the kind is verified.
        /// </summary>
        public SystemTypeAddedEvent(ServerSentEvent sse) : base(
            sse?.type,
            JsonSerializer.Deserialize<TypeDescription>(((JsonElement)sse!.data).GetRawText())) // not translating to external for sse definition
        {
            if (sse == null || sse.type != (int)ServerSentEventType.SystemTypeAdd) {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
            }
        }

        /// <summary>
        /// JsonIgnore keeps this typed view out of the serialized output, since data already holds
        /// it.
        /// </summary>
        [JsonIgnore] public TypeDescription Description => (TypeDescription)data!;
    }
}
