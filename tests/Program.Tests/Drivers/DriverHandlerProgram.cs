using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using BGPanel;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;
using Ixdalin.System2SystemAdapter.S2SInterfaces;
using OnvifCameraStandIn;
using PaController;
using Program.Tests.S2SCore;
using static Program.Tests.TestPrograms;

namespace Program.Tests.Drivers;

/// <summary>
/// Runs the DriverHandler program (009, as built beside its project) as a process the README's way: with the environment
/// of scripts/runtime up (.run/env: broker, nginx, platform stand-in) and MosquittoAdmin (started here from its built dll
/// when its port is free), so that it makes its broker users s2sdriverhandler and s2sgenericmqttuser itself. Its data
/// folder (SNAP_COMMON) is a fresh folder of its own. Beside it run one stand-in of each kind, in this process: the
/// B-series panel (TLS, free port), a PRAESENSA controller (TLS 9403) and a Brivavia controller (plain 9401) (the PA
/// clients' fixed ports), and the ONVIF camera (HTTP, free port). The tests play S2SAdapterService: they publish the
/// requests on the broker through 021's MqttCommunication, logged in as the generic MQTT user the program made.
/// </summary>
public sealed class DriverHandlerProgram : IDisposable
{
    public const string Intrusion = "Intrusion";
    public const string Praesensa = "PRAESENSA";
    public const string Brivavia = "Brivavia";
    public const string Camera = "ONVIF Camera";
    public const string MqttDevice = "Mqtt Device";

    private readonly List<Process> m_hosts = new();
    private readonly StringBuilder m_output = new();
    private readonly ConcurrentQueue<(string Topic, string Payload)> m_messages = new();
    private readonly List<string> m_connected = new();
    private Process? m_process;
    private MqttCommunication? m_mqtt;

    public DriverHandlerProgram()
    {
        Root = FindRoot();
        Environment = ReadEnvFile(Path.Combine(Root, ".run", "env"));
        // Run is set by its initializer before this constructor body runs, so each fixture gets a
        // data folder of its own.
        DataDirectory = Path.Combine(Path.GetTempPath(), "driverhandler-tests-" + Run);
        Directory.CreateDirectory(Path.Combine(DataDirectory, "logs"));
        // the program takes a log4net configuration from its data folder first: the runtime's one at debug level
        var log4net = File.ReadAllText(Path.Combine(Environment["SNAP"], "bin", "log4netLin.config"));
        // Every level element whose first attribute is value is set to DEBUG, e.g. <level
        // value="INFO" becomes <level value="DEBUG".
        File.WriteAllText(Path.Combine(DataDirectory, "log4netLin.config"), System.Text.RegularExpressions.Regex.Replace(log4net, "<level value=\"\\w+\"", "<level value=\"DEBUG\""));

        try
        {
            Start();
        }
        catch
        {
            // xunit does not dispose a fixture whose constructor threw: leave no process behind
            Dispose();
            throw;
        }
    }

    private void Start()
    {
        Panel = new BGPanelStandIn();
        Panel.Start(0);
        PraesensaController = new PaControllerServer(new ControllerOptions { Mode = ControllerMode.Praesensa, Log = PraesensaLog.Enqueue });
        PraesensaController.State.PhaseDuration = TimeSpan.FromMilliseconds(200);
        // The PA clients use fixed ports, so Start fails if another process holds 9403 or 9401.
        // For that reason these tests share a collection that runs alone.
        PraesensaController.Start(9403);
        BrivaviaController = new PaControllerServer(new ControllerOptions { Mode = ControllerMode.Brivavia, Tls = false, Log = BrivaviaLog.Enqueue });
        BrivaviaController.State.PhaseDuration = TimeSpan.FromMilliseconds(200);
        BrivaviaController.Start(9401);
        CameraServer = new OnvifCameraServer();
        // Port 0 lets the system pick a free port for the panel and the camera.
        CameraServer.Start(0);

        var mosquittoAdmin = BuiltDll(Root, "Ixdalin.MosquittoAdmin", "Ixdalin.MosquittoAdmin.dll");
        StartHost(9482, mosquittoAdmin);
        var dll = BuiltDll(Root, "Ixdalin.System2SystemAdapter.DriverHandling", "Ixdalin.System2SystemAdapter.DriverHandling.dll");
        m_process = StartProcess(dll, Environment.Append(new("SNAP_COMMON", DataDirectory)), m_output);
        // Up to 90 seconds are allowed for both of the program's clients to connect. StartHost is
        // tried again on every poll, for the reason given inside.
        WaitUntil(() =>
        {
            // one that was running already may go away before the users are made: then start one here
            StartHost(9482, mosquittoAdmin);
            return Output.Contains("\"Ixdalin.S2SAdapter.DriverHandler\" connected", StringComparison.Ordinal)
                   && Output.Contains("\"Ixdalin.S2SAdapter.GenericMqttDevice\" connected", StringComparison.Ordinal);
        }, TimeSpan.FromSeconds(90), () => "DriverHandler did not reach the broker:\n" + Tail(Output));

        // the tests' broker client, as the generic MQTT user that the program made (all topics, read and write)
        var bytes = Convert.FromBase64String(File.ReadAllText(Path.Combine(DataDirectory, "s2sgenericmqttuserpwd.txt")));
        // Each byte is mapped into printable ASCII 32..126. E.g. 0 gives ' ' (32) and 200 gives
        // 200 % 95 = 10, so 42 '*'. The login succeeds only if this yields the password the broker
        // user was made with.
        var password = Encoding.ASCII.GetString(bytes.Select(b => (byte)((b % 95) + 32)).ToArray());
        m_mqtt = new MqttCommunication(Logger);
        // The handler runs on the MQTT client's threads, so messages go into a concurrent queue.
        m_mqtt.OnMqttMessageReceived += (_, e) => m_messages.Enqueue((string.Join("/", e.TopicElements), e.Payload));
        // The client id carries Run, so it does not share a session with a client of an earlier
        // run.
        Assert.Equal(MqttCommunicationResult.ConnectOk, m_mqtt.Initialize("localhost", 8883, true, "s2sgenericmqttuser", password,
            "driverhandler-tests-" + Run, new List<string> { "S2S", RootTopic }, null!, null!));

        KeyWrapper = new KeyWrapAlgorithm(Logger, KeyWrapAlgorithm.CreateEncryptionKey(Logger));
    }

    /// <summary>A short id of this run: system names and topics of the tests carry it, so no retained value of an earlier run counts.</summary>
    public string Run { get; } = Guid.NewGuid().ToString("N")[..8];

    public string RootTopic => "DriverTests" + Run;

    public string Root { get; }

    public IReadOnlyDictionary<string, string> Environment { get; }

    public string DataDirectory { get; }

    public TestLogger Logger { get; } = new();

    /// <summary>The key wrap of the program (same platform key), to wrap passwords as S2SAdapterService does.</summary>
    public KeyWrapAlgorithm KeyWrapper { get; private set; } = null!;

    public BGPanelStandIn Panel { get; private set; } = null!;

    public PaControllerServer PraesensaController { get; private set; } = null!;

    public PaControllerServer BrivaviaController { get; private set; } = null!;

    /// <summary>What the controllers did: "session N: &lt;command&gt; -&gt; &lt;result&gt;" for each command they got.</summary>
    public ConcurrentQueue<string> PraesensaLog { get; } = new();

    public ConcurrentQueue<string> BrivaviaLog { get; } = new();

    public OnvifCameraServer CameraServer { get; private set; } = null!;

    /// <summary>
    /// StringBuilder is not thread safe, so it is read only under a lock on itself.
    /// </summary>
    public string Output { get { lock (m_output) { return m_output.ToString(); } } }

    public void Publish(string topic, string payload, bool retain = false)
    {
        Assert.True(m_mqtt!.Publish(topic, payload, retain), "publish failed: " + topic);
    }

    /// <summary>Publishes a request with properties (JsonSystemProperties, as S2SAdapterService sends them).</summary>
    public void Request(string topic, params SystemProperty[] properties)
    {
        Publish(topic, MqttClient.SerializeObject(new JsonSystemProperties(properties.ToList())));
    }

    /// <summary>Connects a system as S2SAdapterService does for a licensed one (the password wrapped) and waits for its Connected event.</summary>
    public void Connect(string type, string name, params SystemProperty[] properties)
    {
        Request($"S2S/Connection/{type}/{name}", properties);
        // The system is recorded only after its Connected value is "True", so Dispose disconnects
        // only systems that connected.
        WaitForValue($"S2S/Triggers/{type}/{name}/Connection/Connected", "True");
        m_connected.Add($"{type}/{name}");
    }

    public SystemProperty Property(string name, string value) => new(name, value);

    public SystemProperty Properties(string name, params string[] values) => new(name, values.ToList());

    public SystemProperty Wrapped(string name, string value) => new(name, KeyWrapper.Wrap(value));

    public void ClearMessages() => m_messages.Clear();

    public IReadOnlyList<(string Topic, string Payload)> Messages => m_messages.ToArray();

    /// <summary>The payload of the last message on the topic, waiting for one that matches.</summary>
    public string WaitForMessage(string topic, Func<string, bool>? payload = null, int timeoutSeconds = 10)
    {
        string? found = null;
        // The last matching payload wins, because the queue keeps older messages too. An empty
        // payload is non-null and so counts as found.
        WaitUntil(() => (found = m_messages.Where(m => m.Topic == topic && (payload == null || payload(m.Payload))).Select(m => m.Payload).LastOrDefault()) != null,
            TimeSpan.FromSeconds(timeoutSeconds),
            () => $"no matching message on {topic}; got:\n" + string.Join("\n", m_messages.Where(m => m.Topic.StartsWith(topic.Split('/')[0], StringComparison.Ordinal)).Select(m => $"{m.Topic} {m.Payload}").TakeLast(30)) + "\n" + Tail(Output));
        return found!;
    }

    /// <summary>Waits for an event value (JsonEventValue) on the topic.</summary>
    public void WaitForValue(string topic, string value, int timeoutSeconds = 10)
    {
        // This is an exact string match against the serialized JsonEventValue, so the value must
        // serialize identically.
        WaitForMessage(topic, p => p == MqttClient.SerializeObject(new JsonEventValue(value)), timeoutSeconds);
    }

    private void StartHost(int port, string dll) => TestPrograms.StartHost(m_hosts, Environment, port, dll);

    public void Dispose()
    {
        // Systems are disconnected only while the program still runs and the client exists, since
        // nothing else would clear their retained state.
        if (m_mqtt != null && m_process != null && !m_process.HasExited)
        {
            // disconnected systems leave no retained descriptions or values on the broker
            foreach (var system in m_connected)
            {
                m_mqtt.Publish("S2S/Connection/" + system, string.Empty, false);
            }
            WaitUntil(() => m_connected.All(s => m_messages.Any(m => m.Topic == $"S2S/Actions/{s}" && m.Payload.Length == 0)), TimeSpan.FromSeconds(5), null);
        }
        // The broker client is shut down before the program is killed.
        m_mqtt?.Shutdown();
        if (m_process != null && !m_process.HasExited)
        {
            m_process.Kill(entireProcessTree: true);
            m_process.WaitForExit(10000);
        }
        m_process?.Dispose();
        foreach (var host in m_hosts)
        {
            if (!host.HasExited)
            {
                host.Kill(entireProcessTree: true);
                host.WaitForExit(5000);
            }
            host.Dispose();
        }
        // These are null when Start threw before making them, hence the null checks.
        CameraServer?.Dispose();
        BrivaviaController?.Dispose();
        PraesensaController?.Dispose();
        Panel?.Dispose();
        try
        {
            // Deleting can fail while files are still held. The folder is then left in the temp
            // folder.
            Directory.Delete(DataDirectory, true);
        }
        catch (IOException)
        {
        }
    }
}
