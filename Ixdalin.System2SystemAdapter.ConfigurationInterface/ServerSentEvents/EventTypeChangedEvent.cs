/*
 * Reports that an event type of a system changed. The system id and the description are sent as an
 * EntityWithTypeDescription payload of kind EventTypeChange, and received events are deserialized
 * back into that payload type.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    public class EventTypeChangedEvent : ServerSentEvent
    {
        /// <summary>
        /// A null description is passed on as null rather than rejected, so consumers must expect
        /// Description to be null.
        /// </summary>
        public EventTypeChangedEvent(int systemId, TypeDescription description) : base(
            (int)ServerSentEventType.EventTypeChange,
            new EntityWithTypeDescription(systemId, description?.TranslateToExternal()))
        {
        }

        /// <summary>
        /// Deserialization happens in the base call, so a data value that is not a JsonElement
        /// fails on the cast before the kind check.
        /// </summary>
        public EventTypeChangedEvent(ServerSentEvent sse) : base(
            sse?.type,
            JsonSerializer.Deserialize<EntityWithTypeDescription>(((JsonElement)sse!.data).GetRawText()))
        {
            if (sse == null || sse.type != (int)ServerSentEventType.EventTypeChange) {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
            }
        }

        /// <summary>
        /// Both properties read the payload fields; JsonIgnore keeps them from being written next
        /// to data.
        /// </summary>
        [JsonIgnore] public int SystemId => ((EntityWithTypeDescription)data!).entityId;
        [JsonIgnore] public TypeDescription? Description => ((EntityWithTypeDescription)data!).description;
    }
}
