using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using Ixdalin.CalnoTor.Utilities.Json;
using Ixdalin.CalnoTor.Utilities.PlatformProxies;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.Proxies;
using MQTTnet;
using static Program.Tests.TestPrograms;

namespace Program.Tests.S2SAdapterService;

/// <summary>
/// Runs the S2SAdapterService program (002, as built beside its project) as a process the README's way: with the
/// environment of scripts/runtime up (.run/env: broker, nginx, platform stand-in), Node-RED from scripts/node-red, and
/// MosquittoAdmin and the LicenseServer (started here from their built dlls when their ports are free). Its data folder
/// (SNAP_COMMON) is a fresh folder of its own, so it starts with no configuration and makes its broker users
/// (s2sadapter, s2snodered) through MosquittoAdmin. It serves on the fixed port 9481: one instance for the collection.
/// </summary>
public sealed class S2SAdapterServiceProgram : IDisposable
{
    public const string ReadScope = "calnotor-ixdalin-st-intelligentcontrol.web.configuration.r";
    public const string ReadWriteScope = "calnotor-ixdalin-st-intelligentcontrol.web.configuration.rw";
    public const string NodeRedScope = "calnotor-node-red.web.rwx";
    public static readonly Uri DirectUrl = new("http://localhost:9481/intelligentcontrol/");
    public static readonly Uri ProxiedUrl = new("https://localhost/intelligentcontrol/");

    private readonly List<Process> m_hosts = new();
    private readonly StringBuilder m_output = new();
    private Process? m_process;
    private IMqttClient? m_mqtt;
    private readonly ConcurrentQueue<(string Topic, string Payload)> m_messages = new();

    public S2SAdapterServiceProgram()
    {
        Root = FindRoot();
        Environment = ReadEnvFile(Path.Combine(Root, ".run", "env"));
        // A fresh folder per construction, with eight hex characters of a new GUID, keeps runs
        // apart and makes the service start with no configuration.
        DataDirectory = Path.Combine(Path.GetTempPath(), "s2sadapterservice-tests-" + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(Path.Combine(DataDirectory, "logs"));
        // Node-RED is not started here, so it is checked before any host process starts; a missing
        // Node-RED then leaves nothing running to clean up.
        if (!PortInUse(1880))
        {
            throw new InvalidOperationException("Node-RED is not running on localhost:1880: run scripts/node-red first");
        }
        // If a host or the service fails to start, Dispose kills the hosts already started and
        // deletes the folder. The bare throw keeps the original exception and stack.
        try
        {
            StartHost(9482, BuiltDll(Root, "Ixdalin.MosquittoAdmin", "Ixdalin.MosquittoAdmin.dll"));
            StartHost(9483, BuiltDll(Root, "Ixdalin.LicenseServer.LicenseServer", "Ixdalin.LicenseServer.LicenseServer.dll"));
            Start();
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    public string Root { get; }

    public IReadOnlyDictionary<string, string> Environment { get; }

    /// <summary>The service's SNAP_COMMON: s2ssettings.xml, s2ssystemsdata.xml, the broker users' password files.</summary>
    public string DataDirectory { get; }

    public string Output { get { lock (m_output) { return m_output.ToString(); } } }

    /// <summary>Starts the service and waits until it serves REST and has reached both the broker and Node-RED.</summary>
    public void Start()
    {
        // A service already on the port would leave the new process unable to serve, and the wait
        // below would only fail after 90 s; this fails at once with the likely cause.
        if (PortInUse(9481))
        {
            throw new InvalidOperationException("port 9481 is taken: is S2SAdapterService already running (scripts/start)?");
        }
        // Cleared so the wait below sees only this start's lines; after Stop and Start the old
        // "connected" lines would otherwise pass it at once.
        lock (m_output)
        {
            m_output.Clear();
        }
        var dll = BuiltDll(Root, "Ixdalin.System2SystemAdapter.S2SAdapterService", "Ixdalin.System2SystemAdapter.S2SAdapterService.dll");
        m_process = StartProcess(dll, Environment.ToDictionary(e => e.Key, e => e.Value).Append(new("SNAP_COMMON", DataDirectory)), m_output);
        // Ready means both lines have appeared in the output, in either order; a service that
        // reaches only one of them fails after 90 s with the output's tail.
        WaitUntil(() => Output.Contains("MQTT broker connected", StringComparison.Ordinal) && Output.Contains("Rule engine connected", StringComparison.Ordinal),
            TimeSpan.FromSeconds(90), () => "S2SAdapterService did not reach the broker and Node-RED:\n" + Tail(Output));
    }

    /// <summary>Stops the service (as a service manager would) and waits for its end.</summary>
    public void Stop()
    {
        if (m_process != null)
        {
            if (!m_process.HasExited)
            {
                // The whole process tree is killed. The process is disposed and forgotten even if
                // it did not exit within the 10 s.
                m_process.Kill(entireProcessTree: true);
                m_process.WaitForExit(10000);
            }
            m_process.Dispose();
            m_process = null;
        }
    }

    public AuthorizationToken Token(params string[] scopes)
    {
        AuthorizationToken? token = null;
        // The auth socket may not answer yet, so the token is asked for again until one comes or
        // 10 s pass; the assignment in the lambda keeps the token that ended the wait.
        WaitUntil(() => (token = new AuthorizationServiceProxy(null!, Environment["SNAP_DATA"]).GetAuthorizationToken("Program.Tests", 1, scopes)) != null,
            TimeSpan.FromSeconds(10), () => "no token from the platform stand-in's auth socket");
        return token!;
    }

    /// <summary>A plain HTTP client through nginx with a platform token of the given scopes (none: no Authorization header).</summary>
    public HttpClient Http(params string[] scopes)
    {
        var http = new HttpClient { BaseAddress = ProxiedUrl, Timeout = TimeSpan.FromSeconds(20) };
        if (scopes.Length > 0)
        {
            var token = Token(scopes);
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(token.token_type, token.access_token);
        }
        return http;
    }

    /// <summary>The configuration interface's own client (012) through nginx, with an event stream of its own.</summary>
    public Client Connect(string scope = ReadWriteScope)
    {
        var client = new Client(this, scope);
        client.Start();
        // Id is set by the event reader when the event of type -2 arrives, so a returned client
        // always has a connection id for the locking calls.
        WaitUntil(() => !string.IsNullOrEmpty(client.Id), TimeSpan.FromSeconds(10), () => "no connection id from the event stream");
        return client;
    }

    /// <summary>
    /// A broker client of the tests, logged in as the rule engine's user that the service made (its password file in
    /// the data folder), subscribed to S2S/#. Messages it receives are kept for <see cref="WaitForMessage"/>.
    /// </summary>
    public IMqttClient Mqtt
    {
        get
        {
            if (m_mqtt == null || !m_mqtt.IsConnected)
            {
                // The file holds base64 bytes; each is mapped into printable ASCII 32..126 as (b %
                // 95) + 32. For example, byte 0 gives 32 (space) and byte 200 gives 200 % 95 + 32
                // = 42 ('*').
                var bytes = Convert.FromBase64String(File.ReadAllText(Path.Combine(DataDirectory, "s2snoderedpwd.txt")));
                var password = Encoding.ASCII.GetString(bytes.Select(b => (byte)((b % 95) + 32)).ToArray());
                m_mqtt = new MqttClientFactory().CreateMqttClient();
                m_mqtt.ApplicationMessageReceivedAsync += e =>
                {
                    // A null payload is kept as an empty string, so matchers can test
                    // Payload.Length without a null check.
                    m_messages.Enqueue((e.ApplicationMessage.Topic, e.ApplicationMessage.ConvertPayloadToString() ?? string.Empty));
                    return Task.CompletedTask;
                };
                // A random suffix on the client id keeps a reconnect from taking over an earlier
                // session, since a broker drops the older connection of a duplicate MQTT client
                // id.
                var options = new MqttClientOptionsBuilder().WithTcpServer("localhost", 8883).WithCredentials("s2snodered", password)
                    .WithClientId("program-tests-" + Guid.NewGuid().ToString("N")[..8])
                    .WithTlsOptions(tls => tls.UseTls(true).WithIgnoreCertificateRevocationErrors(true)).Build();
                // Each wait ends after 10 s without throwing; a connect that faults throws here,
                // but one that hangs is only noticed by later timeouts.
                m_mqtt.ConnectAsync(options).Wait(TimeSpan.FromSeconds(10));
                // The queue is never drained, so it holds every S2S message since the first
                // subscription, earlier tests' included; matchers must use unique names.
                m_mqtt.SubscribeAsync(new MqttClientSubscribeOptionsBuilder().WithTopicFilter("S2S/#").Build()).Wait(TimeSpan.FromSeconds(10));
            }
            return m_mqtt;
        }
    }

    public void Publish(string topic, string payload, bool retain = false)
    {
        Mqtt.PublishStringAsync(topic, payload, retain: retain).Wait(TimeSpan.FromSeconds(10));
    }

    /// <summary>Waits for a message on the broker that matches; null when none came in time.</summary>
    public (string Topic, string Payload)? WaitForMessage(Func<(string Topic, string Payload), bool> match, TimeSpan timeout)
    {
        // Reading Mqtt makes sure the subscription exists before waiting; a non-retained message
        // published before it is never seen.
        _ = Mqtt;
        (string, string)? found = null;
        // Cast to a nullable tuple so that no match gives null, not a default tuple of two null
        // strings.
        WaitUntil(() => (found = m_messages.Where(match).Cast<(string, string)?>().FirstOrDefault()) != null, timeout, null);
        return found;
    }

    public IReadOnlyList<(string Topic, string Payload)> Messages => m_messages.ToArray();

    /// <summary>The flows Node-RED runs (GET flows through nginx with a platform token, as the rule creator reads them).</summary>
    public JsonArray NodeRedFlows()
    {
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        var token = Token(NodeRedScope);
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(token.token_type, token.access_token);
        return JsonNode.Parse(http.GetStringAsync("https://localhost/node-red/flows").Result)!.AsArray();
    }

    private void StartHost(int port, string dll) => TestPrograms.StartHost(m_hosts, Environment, port, dll);

    public void Dispose()
    {
        // The MQTT client goes first and the service before the hosts. The output is written to a
        // fixed file in the temp folder, overwritten by each run, so it outlives the data folder.
        m_mqtt?.Dispose();
        Stop();
        File.WriteAllText(Path.Combine(Path.GetTempPath(), "s2sadapterservice-tests.log"), Output);
        foreach (var host in m_hosts)
        {
            if (!host.HasExited)
            {
                host.Kill(entireProcessTree: true);
                host.WaitForExit(5000);
            }
            host.Dispose();
        }
        try
        {
            // A file still held open must not fail teardown, so only IOException is ignored; other
            // errors still propagate.
            Directory.Delete(DataDirectory, true);
        }
        catch (IOException)
        {
        }
    }

    /// <summary>
    /// The S2S configuration interface's client (012's ServerCommunicationProxy) for the REST calls, its token from the
    /// platform's auth socket, and the event stream read as a browser reads it (the events' data is camelCase JSON).
    /// </summary>
    public sealed class Client : ServerCommunicationProxy
    {
        private readonly S2SAdapterServiceProgram m_program;
        private readonly string m_scope;
        private readonly HttpClient m_events;
        private readonly CancellationTokenSource m_stop = new();
        private readonly ConcurrentQueue<(int Type, JsonNode? Data)> m_received = new();

        public Client(S2SAdapterServiceProgram program, string scope)
            : base(null!, ProxiedUrl)
        {
            m_program = program;
            m_scope = scope;
            m_events = program.Http(scope);
            // The event stream stays open for the client's whole life, so it has no timeout; it
            // ends through m_stop.
            m_events.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
            m_events.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/event-stream"));
            // The reader starts in the constructor and is not awaited; its end is only observed
            // through Id and Received.
            _ = Task.Run(ReadEvents);
        }

        /// <summary>The connection id the event stream gave (ci of the locking calls).</summary>
        public string Id { get; private set; } = string.Empty;

        public IReadOnlyList<(int Type, JsonNode? Data)> Received => m_received.ToArray();

        public JsonNode? WaitFor(int type, Func<JsonNode?, bool> match)
        {
            JsonNode? found = null;
            // The assignment compared with itself is always true. It only captures the matching
            // data inside Any, and events received before the call match too.
            WaitUntil(() => m_received.Any(e => e.Type == type && match(e.Data) && (found = e.Data) == e.Data), TimeSpan.FromSeconds(15),
                () => $"no event of type {type} that matches; received: " + string.Join(" ", m_received.Select(e => e.Type)));
            return found;
        }

        /// <summary>
        /// Every REST call of the base class asks for a fresh token with this client's scope.
        /// </summary>
        protected override AuthorizationToken? GetAuthorizationToken() => m_program.Token(m_scope);

        protected override void Dispose(bool disposing)
        {
            // Cancelled first so the pending read ends with an exception the reader ignores, then
            // the stream's client is disposed.
            m_stop.Cancel();
            m_events.Dispose();
            base.Dispose(disposing);
        }

        private async Task ReadEvents()
        {
            try
            {
                using var stream = await m_events.GetStreamAsync("sse", m_stop.Token);
                using var reader = new StreamReader(stream);
                while (await reader.ReadLineAsync(m_stop.Token) is { } line)
                {
                    // Only single "data: " lines are read. Event names, ids, comments and blank
                    // lines are skipped, and data spread over several lines is not joined.
                    if (line.StartsWith("data: ", StringComparison.Ordinal))
                    {
                        var sse = JsonNode.Parse(line["data: ".Length..])!;
                        int type = sse["type"]!.GetValue<int>();
                        // The event of type -2 carries the connection id; it is still queued like
                        // any other event.
                        if (type == -2)
                        {
                            Id = sse["data"]!.GetValue<string>();
                        }
                        m_received.Enqueue((type, sse["data"]));
                    }
                }
            }
            catch (Exception e) when (e is OperationCanceledException or HttpRequestException or IOException or ObjectDisposedException)
            {
            }
        }
    }
}

/// <summary>The event types of the service's stream (012's ServerEventType, 010's BulkProgressEvent.Type).</summary>
public static class Sse
{
    /// <summary>
    /// These values must equal the service's own event numbering, or WaitFor never matches.
    /// </summary>
    public const int SystemTypeAdded = 0, SystemDefinitionAdded = 3, SystemDefinitionDeleted = 5, SystemDefinitionConnected = 8, BulkProgress = -5;
}

/// <summary>
/// xUnit builds the fixture once for all classes in this collection and runs them one after
/// another, which the fixed port 9481 needs.
/// </summary>
[CollectionDefinition(Name)]
public sealed class S2SAdapterServiceCollection : ICollectionFixture<S2SAdapterServiceProgram>
{
    public const string Name = "S2SAdapterService program";
}
