/*
 * Server-sent event whose only payload is the deleted user's id. A received event must hold a JSON
 * number in data, which is read with GetInt32, and must have the UserDeleted type.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;

namespace Ixdalin.MosquittoAdmin.ConfigurationInterface.ServerSentEvents;

public class UserDeletedEvent : ServerSentEvent
{
    public UserDeletedEvent(int userId)
        : base((int)ServerEventType.UserDeleted, userId)
    {
    }

    public UserDeletedEvent(ServerSentEvent? sse)
        : base(sse?.type, ((JsonElement)sse!.data).GetInt32())
    {
        if (sse?.type != (int)ServerEventType.UserDeleted)
        {
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
        }
    }

    /// <summary>
    /// Unboxes data, which both constructors fill with an int.
    /// </summary>
    [JsonIgnore]
    public int UserId => (int)data;
}
