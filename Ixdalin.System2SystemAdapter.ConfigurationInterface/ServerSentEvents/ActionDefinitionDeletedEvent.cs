using System;
using System.Globalization;
using System.Text.Json.Serialization;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    /// <summary>
    /// Server Sent Event that is sent when an action definition was deleted.
    /// </summary>
    public class ActionDefinitionDeletedEvent : ServerSentEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionDefinitionDeletedEvent"/> class.
        /// </summary>
        /// <param name="actionId">The system ID of the deleted action definition.</param>
        public ActionDefinitionDeletedEvent(int actionId)
            : base((int)SseEventTypeEnum.SseActionDefinitionDeleted, actionId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionDefinitionDeletedEvent"/> class based on a <see cref="ServerSentEvent"/>.
        /// </summary>
        /// <param name="sse">A <see cref="ServerSentEvent"/>.</param>
        public ActionDefinitionDeletedEvent(ServerSentEvent sse)
            : base(
                  type: sse?.type,
                  ((System.Text.Json.JsonElement)sse.data).GetInt32())
        {
            // GetInt32 in the base call throws unless data is a JSON number that fits in Int32.
            // This check covers only the event type.
            if (sse?.type != (int)SseEventTypeEnum.SseActionDefinitionDeleted)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
            }
        }

        /// <summary>
        /// Gets the ID of the action definition of this event.
        /// </summary>
        [JsonIgnore]
        public int ActionId
        {
            get
            {
                // Both constructors store a boxed int in data, so this unboxing cast matches
                // either way.
                return (int)data;
            }
        }
    }
}
