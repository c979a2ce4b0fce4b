using System;
using System.Globalization;
using System.Text.Json.Serialization;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    /// <summary>
    /// Server Sent Event that is sent when an action definition was changed.
    /// </summary>
    public class ActionDefinitionChangedEvent : ServerSentEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionDefinitionChangedEvent"/> class.
        /// </summary>
        /// <param name="definition">The changed action definition.</param>
        public ActionDefinitionChangedEvent(ActionDefinition definition)
            : base((int)SseEventTypeEnum.SseActionDefinitionChanged, definition?.TranslateToExternal())
        {
            // The base call uses ?. so a null definition reaches this check instead of throwing
            // NullReferenceException there, and the caller gets ArgumentNullException.
            if (definition == null)
            {
                throw new ArgumentNullException(paramName: nameof(definition));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionDefinitionChangedEvent"/> class based on a <see cref="ServerSentEvent"/>.
        /// </summary>
        /// <param name="sse">A <see cref="ServerSentEvent"/>.</param>
        public ActionDefinitionChangedEvent(ServerSentEvent sse)
            : base(
                  type: sse?.type,
                  System.Text.Json.JsonSerializer.Deserialize<ActionDefinition>(((System.Text.Json.JsonElement)sse.data).GetRawText()))
        {
            // This runs after the base call, so data has already been parsed as ActionDefinition.
            // Only the event type is checked here.
            if (sse?.type != (int)SseEventTypeEnum.SseActionDefinitionChanged)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
            }
        }

        /// <summary>
        /// Gets the action definition of this event.
        /// </summary>
        [JsonIgnore]
        public ActionDefinition Definition
        {
            get
            {
                // For outgoing events, data holds what TranslateToExternal returned, not the
                // instance passed to the constructor.
                return (ActionDefinition)data;
            }
        }
    }
}
