/*
 * Typed server-sent event for a changed user, shaped like the added event but tagged UserChanged.
 * Sending code builds it from a configuration, and receiving code rebuilds it from a generic event
 * and rejects other types with ArgumentException.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
using Ixdalin.MosquittoAdmin.ConfigurationInterface.SystemProperties;

namespace Ixdalin.MosquittoAdmin.ConfigurationInterface.ServerSentEvents;

public class UserChangedEvent : ServerSentEvent
{
    public UserChangedEvent(UserConfiguration configuration)
        : base((int)ServerEventType.UserChanged, configuration)
    {
        if (configuration is null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }
        // The password is blanked on the passed object itself, not on a copy.
        configuration.password = string.Empty;
    }

    public UserChangedEvent(ServerSentEvent? sse)
        : base(sse?.type, JsonSerializer.Deserialize<UserConfiguration>(((JsonElement)sse!.data).GetRawText()))
    {
        // This check runs after the base call has already parsed the payload.
        if (sse?.type != (int)ServerEventType.UserChanged)
        {
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
        }
    }

    [JsonIgnore]
    public UserConfiguration Configuration => (UserConfiguration)data;
}
