/*
 * Announces that a system definition was locked by a connection. The system id and connection id
 * are packed into a LockData payload of kind SystemDefinitionLock, and received events are parsed
 * back into LockData.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

using Ixdalin.CalnoTor.Utilities.Json;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    public class SystemDefinitionLockedEvent : ServerSentEvent
    {
        public SystemDefinitionLockedEvent(int systemId, string connectionId) : base(
            (int)ServerSentEventType.SystemDefinitionLock,
            new LockData(systemId, connectionId))
        {
        }

        /// <summary>
        /// The raw JSON of data is deserialized into LockData in the base call, before the kind is
        /// checked below.
        /// </summary>
        public SystemDefinitionLockedEvent(ServerSentEvent sse) : base(
            sse?.type,
            JsonSerializer.Deserialize<LockData>(((JsonElement)sse!.data).GetRawText()))
        {
            if (sse == null || sse.type != (int)ServerSentEventType.SystemDefinitionLock) {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
            }
        }

        /// <summary>
        /// entityId holds the system id given to the first constructor.
        /// </summary>
        [JsonIgnore] public int SystemId => ((LockData)data!).entityId;
        /// <summary>
        /// connectionId is read from the payload and returned as non-null.
        /// </summary>
        [JsonIgnore] public string ConnectionId => ((LockData)data!).connectionId!;
    }
}
