using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ixdalin.CalnoTor.Utilities.ServerSentEvents;

//Purpose of this class is to push connection id to a client as first event comming from server side
internal partial class ConnectionIdEvent : ServerSentEvent
{
    /// <summary>
    /// The connection id is stored as data unchanged and read back through ConnectionId.
    /// </summary>
    public ConnectionIdEvent(string connectionId) : base(Type, connectionId)
    {
    }

    /// <summary>
    /// The base call runs before the type check, so data must be a JSON string element, otherwise
    /// GetString throws InvalidOperationException.
    /// </summary>
    public ConnectionIdEvent(ServerSentEvent sse) : base(sse?.type, ((JsonElement)sse.data).GetString())
    {
        if (sse == null || sse.type != Type)
        {
            // Rejects events of any other type, even when their data is a string.
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
        }
    }

    //this property is for code readability purpose only
    [JsonIgnore]
    public string ConnectionId
    {
        get { return (string)data; }
    }
}
