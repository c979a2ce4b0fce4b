/*
 * Reads the "sse" event stream line by line. Every stream starts with three events: type -2 with
 * the connection id, then -3, then -4 with a boolean. After them come the events that the server
 * sends to all clients, to one connection id, or to local or remote hosts, with remote hosts told
 * apart by X-Forwarded-For. Next skips ping events of type -1. Closing a stream fires the server's
 * connection-closed callback with that id.
 */
using System.Text.Json;
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;

namespace Program.Tests.CalnoTorUtilities;

public class EventServerTests
{
    private sealed class TestEvent : ServerSentEvent
    {
        public TestEvent(string text)
            : base(0, text)
        {
        }
    }

    [Fact]
    public void ClientGetsItsConnectionStateThenItsEventsAndItsLeavingIsReported()
    {
        using TestWebApplication app = new TestWebApplication();
        TaskCompletionSource<string> closed = new TaskCompletionSource<string>();
        // The callback receives the id of the connection that closed.
        app.EventServer.RegisterConnectionClosedCallback(id => closed.TrySetResult(id));

        string connectionId;
        // Disposing the reader at the end of this block closes the connection, and that is what
        // fires the callback checked below.
        using (StreamReader stream = OpenStream(app, null))
        {
            ServerSentEvent connection = Next(stream);
            Assert.Equal(-2, connection.type);
            // data is deserialised as object, so it arrives as a JsonElement.
            connectionId = ((JsonElement)connection.data).GetString()!;
            Assert.Equal(-3, Next(stream).type);
            ServerSentEvent development = Next(stream);
            Assert.Equal(-4, development.type);
            Assert.False(((JsonElement)development.data).GetBoolean());

            app.EventServer.SendMessage(new TestEvent("to all"), EventClientDestinations.All);
            Assert.Equal("to all", ((JsonElement)Next(stream).data).GetString());
            app.EventServer.SendMessage(new TestEvent("to you"), connectionId);
            Assert.Equal("to you", ((JsonElement)Next(stream).data).GetString());
        }

        // Up to 10 s for the server to notice that the connection closed.
        Assert.True(closed.Task.Wait(10000));
        Assert.Equal(connectionId, closed.Task.Result);
    }

    [Fact]
    public void LocalHostEventsSkipClientsForwardedFromOtherHosts()
    {
        using TestWebApplication app = new TestWebApplication();
        using StreamReader remote = OpenStream(app, "192.0.2.10");
        using StreamReader local = OpenStream(app, "::1");
        // Drain the three opening events (-2, -3, -4) from each stream.
        for (int i = 0; i < 3; i++)
        {
            Next(remote);
            Next(local);
        }

        // If either event went to the wrong stream, it would be the next event read there and the
        // equality checks below would fail.
        app.EventServer.SendMessage(new TestEvent("local"), EventClientDestinations.LocalHost);
        app.EventServer.SendMessage(new TestEvent("remote"), EventClientDestinations.RemoteHosts);

        Assert.Equal("local", ((JsonElement)Next(local).data).GetString());
        Assert.Equal("remote", ((JsonElement)Next(remote).data).GetString());
    }

    [Fact]
    public void StreamRequestWithoutTheEventStreamMimeTypeIsNotAcceptable()
    {
        using TestWebApplication app = new TestWebApplication();
        using HttpResponseMessage response = app.Http.GetAsync("sse").Result;
        Assert.Equal(System.Net.HttpStatusCode.NotAcceptable, response.StatusCode);
    }

    private static StreamReader OpenStream(TestWebApplication app, string? forwardedFor)
    {
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "sse");
        // Without this Accept value the server answers 406, as the test above shows.
        request.Headers.Accept.ParseAdd("text/event-stream");
        if (forwardedFor != null)
        {
            // Makes the request look as if it had been forwarded from another host.
            request.Headers.Add("X-Forwarded-For", forwardedFor);
        }
        // ResponseHeadersRead returns once the headers arrive; otherwise the call would wait for a
        // body that never ends.
        HttpResponseMessage response = app.Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).Result;
        return new StreamReader(response.Content.ReadAsStream());
    }

    /// <summary>
    /// Reads the next event that is not a ping.
    /// </summary>
    private static ServerSentEvent Next(StreamReader stream)
    {
        while (true)
        {
            Task<string?> read = stream.ReadLineAsync();
            // Fails instead of blocking forever when the server sends nothing.
            Assert.True(read.Wait(10000), "no event within 10 s");
            string? line = read.Result;
            Assert.NotNull(line);
            // Lines without "data: " (blank separators and other fields) are skipped; Substring(6)
            // drops the prefix before the JSON.
            if (line!.StartsWith("data: ", StringComparison.Ordinal))
            {
                ServerSentEvent sse = JsonSerializer.Deserialize<ServerSentEvent>(line.Substring(6))!;
                // Type -1 is a ping and is skipped.
                if (sse.type != -1)
                {
                    return sse;
                }
            }
        }
    }
}
