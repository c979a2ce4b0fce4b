using System;
using System.Globalization;
using System.Text.Json.Serialization;
using Ixdalin.CalnoTor.Utilities.Json;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    /// <summary>
    /// Server Sent Event that is sent when an action definition was locked by a websocket client.
    /// </summary>
    public class ActionDefinitionLockedEvent : ServerSentEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionDefinitionLockedEvent"/> class.
        /// </summary>
        /// <param name="actionId">The system ID of the locked action definition.</param>
        /// <param name="connectionId">The connection GUID, identifying the locking websocket client.</param>
        public ActionDefinitionLockedEvent(int actionId, string connectionId)
            : base((int)SseEventTypeEnum.SseActionDefinitionLocked, new LockData(actionId, connectionId))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionDefinitionLockedEvent"/> class based on a <see cref="ServerSentEvent"/>.
        /// </summary>
        /// <param name="sse">A <see cref="ServerSentEvent"/>.</param>
        public ActionDefinitionLockedEvent(ServerSentEvent sse)
            : base(
                  type: sse?.type,
                  System.Text.Json.JsonSerializer.Deserialize<LockData>(((System.Text.Json.JsonElement)sse.data).GetRawText()))
        {
            // The payload has already been parsed as LockData in the base call. Only the event
            // type is verified here.
            if (sse?.type != (int)SseEventTypeEnum.SseActionDefinitionLocked)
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
                // LockData keeps the action ID in entityId. Both constructors store a LockData in
                // data, so this cast holds for either path.
                return ((LockData)data).entityId;
            }
        }

        /// <summary>
        /// Gets the connection GUID, identifying the locking websocket client..
        /// </summary>
        [JsonIgnore]
        public string ConnectionId
        {
            get
            {
                // This reads the same LockData instance as ActionId, so both values always come
                // from one payload.
                return ((LockData)data).connectionId;
            }
        }
    }
}
