/*
 * Checks that the deleted-event messages for event types and action types survive the JSON trip
 * between server and proxy. Each event is serialized with camel-case names, read back as a plain
 * ServerSentEvent and wrapped again in its typed class, whose system id and name must match the
 * originals.
 */
using System.Text.Json;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents;

namespace Program.Tests.ConfigurationInterface;

public class ServerSentEventsTests
{
    /// <summary>
    /// Sends the event the way EventServer writes it and reads it back the way the proxy does.
    /// </summary>
    private static ServerSentEvent OverTheStream(ServerSentEvent evt)
    {
        string line = JsonSerializer.Serialize(evt, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
        return JsonSerializer.Deserialize<ServerSentEvent>(line)!;
    }

    [Fact]
    public void DeletedEventTypeAndActionTypeCarryTheirSystemAndName()
    {
        // The event read back is generic, so the typed constructor rebuilds SystemId and Name from
        // it; this tests the wire form and that constructor together.
        EventTypeDeletedEvent eventType = new EventTypeDeletedEvent(OverTheStream(new EventTypeDeletedEvent(3, "Door open")));
        Assert.Equal(3, eventType.SystemId);
        Assert.Equal("Door open", eventType.Name);

        ActionTypeDeletedEvent actionType = new ActionTypeDeletedEvent(OverTheStream(new ActionTypeDeletedEvent(4, "Arm area")));
        Assert.Equal(4, actionType.SystemId);
        Assert.Equal("Arm area", actionType.Name);
    }
}
