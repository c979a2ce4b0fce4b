/*
 * Carries the id of a system definition whose lock was released, as a server-sent event of kind
 * SystemDefinitionUnlock built from the id or from a received event.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

using Ixdalin.CalnoTor.Utilities.ServerSentEvents;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    public class SystemDefinitionUnlockedEvent : ServerSentEvent
    {
        public SystemDefinitionUnlockedEvent(int systemId) : base(
            (int)ServerSentEventType.SystemDefinitionUnlock,
            systemId)
        {
        }

        /// <summary>
        /// GetInt32 needs a JSON number that fits in Int32; a string or an out-of-range value
        /// throws before the kind check runs.
        /// </summary>
        public SystemDefinitionUnlockedEvent(ServerSentEvent sse) : base(
            sse?.type,
            ((JsonElement)sse!.data).GetInt32())
        {
            // Any kind other than SystemDefinitionUnlock is rejected with ArgumentException.
            if (sse == null || sse.type != (int)ServerSentEventType.SystemDefinitionUnlock) {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
            }
        }

        [JsonIgnore] public int SystemId => (int)data!;
    }
}
