/*
 * Server-sent event for a locked user, whose payload is a LockData that pairs the user id with a
 * connection id. The receiving constructor parses the JSON payload into LockData and rejects other
 * event types. UserId and ConnectionId read its entityId and connectionId fields.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixdalin.CalnoTor.Utilities.Json;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;

namespace Ixdalin.MosquittoAdmin.ConfigurationInterface.ServerSentEvents;

public class UserLockedEvent : ServerSentEvent
{
    public UserLockedEvent(int userId, string connectionId)
        : base((int)ServerEventType.UserLocked, new LockData(userId, connectionId))
    {
    }

    public UserLockedEvent(ServerSentEvent? sse)
        : base(sse?.type, JsonSerializer.Deserialize<LockData>(((JsonElement)sse!.data).GetRawText()))
    {
        if (sse?.type != (int)ServerEventType.UserLocked)
        {
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
        }
    }

    [JsonIgnore]
    public int UserId => ((LockData)data).entityId;

    [JsonIgnore]
    public string ConnectionId => ((LockData)data).connectionId;
}
