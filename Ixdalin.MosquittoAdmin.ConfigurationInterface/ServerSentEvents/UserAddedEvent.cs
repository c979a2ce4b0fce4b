/*
 * Typed server-sent event that announces a new user and carries its UserConfiguration as payload.
 * One constructor builds it for sending; the other rebuilds it from a received generic event whose
 * data is a JsonElement, then rejects any type other than UserAdded.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
using Ixdalin.MosquittoAdmin.ConfigurationInterface.SystemProperties;

namespace Ixdalin.MosquittoAdmin.ConfigurationInterface.ServerSentEvents;

public class UserAddedEvent : ServerSentEvent
{
    public UserAddedEvent(UserConfiguration configuration)
        : base((int)ServerEventType.UserAdded, configuration)
    {
        if (configuration is null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }
        // Clears the password on the caller's own configuration object, so the event carries no
        // password and the caller's instance loses it too.
        configuration.password = string.Empty;
    }

    public UserAddedEvent(ServerSentEvent? sse)
        : base(sse?.type, JsonSerializer.Deserialize<UserConfiguration>(((JsonElement)sse!.data).GetRawText()))
    {
        if (sse?.type != (int)ServerEventType.UserAdded)
        {
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
        }
    }

    [JsonIgnore]
    public UserConfiguration Configuration => (UserConfiguration)data;
}
