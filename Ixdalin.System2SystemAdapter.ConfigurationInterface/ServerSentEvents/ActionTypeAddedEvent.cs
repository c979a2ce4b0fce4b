using System;
using System.Globalization;
using System.Text.Json.Serialization;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    /// <summary>
    /// Server Sent Event that is sent when an acton type was added by a system.
    /// </summary>
    public class ActionTypeAddedEvent : ServerSentEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionTypeAddedEvent"/> class.
        /// </summary>
        /// <param name="systemId">The system ID of the system.</param>
        /// <param name="description">The action type description.</param>
        public ActionTypeAddedEvent(int systemId, TypeDescription description)
            : base((int)SseEventTypeEnum.SseActionTypeAdded, new EntityWithTypeDescription(systemId, description?.TranslateToExternal()))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionTypeAddedEvent"/> class based on a <see cref="ServerSentEvent"/>.
        /// </summary>
        /// <param name="sse">A <see cref="ServerSentEvent"/>.</param>
        public ActionTypeAddedEvent(ServerSentEvent sse)
            : base(
                  type: sse?.type,
                  System.Text.Json.JsonSerializer.Deserialize<EntityWithTypeDescription>(((System.Text.Json.JsonElement)sse.data).GetRawText()))
        {
            // The payload has already been parsed as EntityWithTypeDescription in the base call.
            // Only the event type is checked here.
            if (sse?.type != (int)SseEventTypeEnum.SseActionTypeAdded)
            {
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
                // Here entityId carries the ID of the providing system, not an ID of the action
                // type.
                return ((EntityWithTypeDescription)data).entityId;
            }
        }

        /// <summary>
        /// Gets the action type description of this event.
        /// </summary>
        [JsonIgnore]
        public TypeDescription Description
        {
            get
            {
                // Outgoing events hold the result of TranslateToExternal. A null description is
                // not rejected by the constructor and stays null in the payload.
                return ((EntityWithTypeDescription)data).description;
            }
        }
    }
}
