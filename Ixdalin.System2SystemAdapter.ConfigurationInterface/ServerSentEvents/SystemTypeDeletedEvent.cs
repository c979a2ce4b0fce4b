/*
 * Reports the deletion of a system type by its name, sent as a plain string payload of kind
 * SystemTypeDelete and built either from a name or from a received event.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

using Ixdalin.CalnoTor.Utilities.ServerSentEvents;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    public class SystemTypeDeletedEvent : ServerSentEvent
    {
        public SystemTypeDeletedEvent(string name) : base(
            (int)ServerSentEventType.SystemTypeDelete,
            name)
        {
            // Empty and whitespace-only names such as "   " are rejected the same way as null, all
            // with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(name)) {
                throw new ArgumentNullException(nameof(name));
            }
        }

        public SystemTypeDeletedEvent(ServerSentEvent sse) : base(
            sse?.type,
            ((JsonElement)sse!.data).GetString())
        {
            if (sse == null || sse.type != (int)ServerSentEventType.SystemTypeDelete) {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
            }
        }

        /// <summary>
        /// Casts the stored payload back to string.
        /// </summary>
        [JsonIgnore] public string Name => (string)data!;
    }
}
