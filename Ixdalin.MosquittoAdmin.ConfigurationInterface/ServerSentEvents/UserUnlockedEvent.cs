/*
 * Server-sent event carrying an unlocked user's id. It mirrors the deleted event with the
 * UserUnlocked type, an int payload read by GetInt32, and a type check that runs after parsing.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;

namespace Ixdalin.MosquittoAdmin.ConfigurationInterface.ServerSentEvents;

public class UserUnlockedEvent : ServerSentEvent
{
    public UserUnlockedEvent(int userId) :
        base((int)ServerEventType.UserUnlocked, userId)
    {
    }

    public UserUnlockedEvent(ServerSentEvent? sse)
        : base(sse?.type, ((JsonElement)sse!.data).GetInt32())
    {
        if (sse?.type != (int)ServerEventType.UserUnlocked)
        {
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
        }
    }

    [JsonIgnore]
    public int UserId => (int)data;
}
