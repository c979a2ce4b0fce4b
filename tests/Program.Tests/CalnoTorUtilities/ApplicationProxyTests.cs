/*
 * Checks AuthorizedApplicationProxy against a real TestWebApplication. TestProxy supplies a fixed
 * bearer token, maps the three configuration outcomes to TestResult values and completes Received
 * with the first server-sent event passed to HandleServerSentEvent. The proxy must be started
 * before calls are made or the event stream is used. Once the stream is established, the test gets
 * a ConnectionId, which it uses to address events to this proxy alone.
 */
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.CalnoTor.Utilities.ApplicationProxies;
using Ixdalin.CalnoTor.Utilities.Json;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;

namespace Program.Tests.CalnoTorUtilities;

public class ApplicationProxyTests
{
    public enum TestResult
    {
        Ok,
        UnableToParseResponse,
        RequestFailed
    }

    private sealed class TestProxy : AuthorizedApplicationProxy<TestResult>
    {
        /// <summary>
        /// The raw JWT string that is returned in every token.
        /// </summary>
        private readonly string m_token;

        public TestProxy(Uri baseUrl, string token)
            : base(null, baseUrl, "wcf/", "sse")
        {
            m_token = token;
        }

        /// <summary>
        /// TrySetResult keeps only the first event; later events leave the result unchanged.
        /// </summary>
        public TaskCompletionSource<ServerSentEvent> Received { get; } = new TaskCompletionSource<ServerSentEvent>();

        /// <summary>
        /// A new token on every call, with a 3600 s lifetime and the Bearer type.
        /// </summary>
        protected override AuthorizationToken? GetAuthorizationToken() => new AuthorizationToken(m_token, 3600, "Bearer");

        protected override TestResult GetConfigurationResultOk() => TestResult.Ok;

        protected override TestResult GetConfigurationResultUnableToParseResponse() => TestResult.UnableToParseResponse;

        protected override TestResult GetConfigurationResultRequestFailed() => TestResult.RequestFailed;

        protected override void HandleServerSentEvent(ServerSentEvent sse) => Received.TrySetResult(sse);
    }

    private sealed class TestEvent : ServerSentEvent
    {
        /// <summary>
        /// Type 7 is what the test asserts on arrival.
        /// </summary>
        public TestEvent()
            : base(7, "application event")
        {
        }
    }

    [Fact]
    public void CallsTheApplicationWithItsTokenAndFollowsItsEventStream()
    {
        using TestWebApplication app = new TestWebApplication();
        using TestProxy proxy = new TestProxy(app.BaseUrl, TestWebApplication.Token(false, "test.read"));
        TaskCompletionSource established = new TaskCompletionSource();
        proxy.EventStreamConnectionEstablished += (s, e) => established.TrySetResult();
        proxy.Start();

        // The token carries test.read, which GetAuthorizations on TestController requires; a
        // refused call gives null, hence the null-forgiving operator.
        Assert.True(proxy.GetAuthorizations()!.loggedIn);

        Assert.True(established.Task.Wait(10000));
        // ConnectionId is known only after the stream is established, which is why the test waits
        // for that first.
        Assert.False(string.IsNullOrEmpty(proxy.ConnectionId));
        // Addressed to this proxy's connection only.
        app.EventServer.SendMessage(new TestEvent(), proxy.ConnectionId);
        Assert.True(proxy.Received.Task.Wait(10000));
        Assert.Equal(7, proxy.Received.Task.Result.type);

        TaskCompletionSource<ProgressData> progress = new TaskCompletionSource<ProgressData>();
        proxy.BulkProgress += (s, e) => progress.TrySetResult(e);
        // Received is already completed, so this event can show up only through BulkProgress.
        app.EventServer.SendMessage(new BulkProgressEvent(new ProgressData(3, 2, 1, 0)), proxy.ConnectionId);
        Assert.True(progress.Task.Wait(10000));
        // ProgressData(3, 2, 1, 0) reads back as requested 3, processed 2, lock-failed 1, and Done
        // false for the 0.
        Assert.Equal((3, 2, 1, false), (progress.Task.Result.NrRequested, progress.Task.Result.NrProcessed, progress.Task.Result.NrLockFailed, progress.Task.Result.Done));
        proxy.Stop();
    }

    [Fact]
    public void RefusedCallGivesNoResult()
    {
        using TestWebApplication app = new TestWebApplication();
        using TestProxy proxy = new TestProxy(app.BaseUrl, TestWebApplication.Token(false, "test.write"));
        proxy.Start();
        // Only test.write is granted and the controller needs Read, so GetAuthorizations returns
        // null.
        Assert.Null(proxy.GetAuthorizations());
        proxy.Stop();
    }
}
