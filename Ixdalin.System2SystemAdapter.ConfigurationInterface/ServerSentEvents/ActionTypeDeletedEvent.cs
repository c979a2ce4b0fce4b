using System;
using System.Globalization;
using System.Text.Json.Serialization;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    /// <summary>
    /// Server Sent Event that is sent when an acton type was deleted by a system.
    /// </summary>
    public class ActionTypeDeletedEvent : ServerSentEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionTypeDeletedEvent"/> class.
        /// </summary>
        /// <param name="systemId">The system ID of the system.</param>
        /// <param name="name">The name of the deleted action type.</param>
        public ActionTypeDeletedEvent(int systemId, string name)
            : base((int)SseEventTypeEnum.SseActionTypeDeleted, new EntityWithName(systemId, name))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionTypeDeletedEvent"/> class based on a <see cref="ServerSentEvent"/>.
        /// </summary>
        /// <param name="sse">A <see cref="ServerSentEvent"/>.</param>
        public ActionTypeDeletedEvent(ServerSentEvent sse)
            : base(
                  type: sse?.type,
                  System.Text.Json.JsonSerializer.Deserialize<EntityWithName>(((System.Text.Json.JsonElement)sse.data).GetRawText()))
        {
            // By the time this runs, the base constructor has already read the payload as an
            // EntityWithName, so this check is what rejects events of any other type.
            if (sse?.type != (int)SseEventTypeEnum.SseActionTypeDeleted)
            {
                // The invariant culture keeps the message the same whatever culture the process
                // runs under.
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
            }
        }

        /// <summary>
        /// Gets the system ID of the system of this event.
        /// </summary>
        [JsonIgnore]
        public int SystemId
        {
            get
            {
                // Both constructors store an EntityWithName in data, so this cast holds. The
                // entity ID carries the system ID.
                return ((EntityWithName)data).entityId;
            }
        }

        /// <summary>
        /// Gets the name of this event.
        /// </summary>
        [JsonIgnore]
        public string Name
        {
            get
            {
                // JsonIgnore keeps this and SystemId out of the serialized event, where the name
                // already travels inside data.
                return ((EntityWithName)data).name;
            }
        }
    }
}
