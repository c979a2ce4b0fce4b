using System.Diagnostics;
using System.Net;
using System.Text;
using Ixdalin.MosquittoAdmin.ConfigurationInterface;
using Ixdalin.MosquittoAdmin.ConfigurationInterface.SystemProperties;
using Makaretu.Dns;
using OnvifCameraStandIn;
using Program.Tests.MosquittoAdmin;
using Program.Tests.OmneoHelpers;

namespace Program.Tests.DeviceDiscovery;

/// <summary>
/// One run of the DiscoveryAdapter program (005, as built beside its project) for the tests of a class, started once
/// by the first test: the program runs in the discoverer's namespace (ip netns exec) with the environment of
/// scripts/runtime up and reaches the broker (8883) and nginx (443, MosquittoAdmin) on its "localhost" through relays.
/// On the devices' side: the ONVIF camera stand-in (its HTTP relayed from the devices' address) with its WS-Discovery
/// responder, and a PRAESENSA service advertised over mDNS. Before the start its password file is removed (so it has
/// its user made again through MosquittoAdmin) and a stale discovery is left retained on the broker.
/// </summary>
public sealed class DiscoveryAdapterRun : IDisposable
{
    public const string ClientTopic = "S2S/Clients/Ixdalin.S2SAdapter.Discovery";
    public const string PraesensaName = "PRS-Stand-in";
    /// <summary>
    /// The program's password file is this user's name followed by "pwd.txt".
    /// </summary>
    private const string User = "s2sdiscovery";

    /// <summary>
    /// Tests of a class may call Start at once; the lock and the process check start the program
    /// only once.
    /// </summary>
    private readonly object m_lock = new();
    private readonly List<IDisposable> m_resources = new();
    private readonly StringBuilder m_output = new();
    private DiscoveryNamespaces? m_namespaces;
    private Process? m_process;

    /// <summary>
    /// A random suffix keeps users of different runs apart on the same broker.
    /// </summary>
    public string ObserverName { get; } = "disco" + Guid.NewGuid().ToString("N")[..8];

    public string StaleTopic { get; } = "S2S/Discovered/ONVIF Camera/stale-" + Guid.NewGuid().ToString("N")[..8];

    public string PasswordFile { get; private set; } = string.Empty;

    public WsDiscoveryResponder? Camera { get; private set; }

    public string CameraUrl { get; private set; } = string.Empty;

    public string CameraHostname { get; private set; } = string.Empty;

    public ServiceDiscovery? Praesensa { get; private set; }

    public ServiceProfile? PraesensaProfile { get; private set; }

    public IPAddress DevicesAddress => m_namespaces!.DevicesAddress;

    public string Output { get { lock (m_output) { return m_output.ToString(); } } }

    public void Start(MosquittoAdminProgram admin)
    {
        lock (m_lock)
        {
            if (m_process != null)
            {
                return;
            }

            using (var client = admin.Connect(MosquittoAdminProgram.ReadWriteScope))
            {
                // The observer may read and write S2S and its subtopics; it publishes the stale
                // topic and reads the retained ones.
                Assert.Equal(ConfigurationResult.Ok, client.AddUser(new UserConfiguration(null, ObserverName, "pw", "S2S", includeSubTopics: true, readAccess: true, writeAccess: true)));
            }
            // Retained with QoS 1, so it is still on the broker when the program starts.
            Assert.Equal(0, Cli.Run("mosquitto_pub", Cli.Tls(ObserverName, "pw", "-t", StaleTopic, "-m", "{}", "-r", "-q", "1")).ExitCode);
            PasswordFile = Path.Combine(admin.Environment["SNAP_COMMON"], User + "pwd.txt");
            // Without its password file the program has its broker user made again through
            // MosquittoAdmin.
            File.Delete(PasswordFile);

            m_namespaces = new DiscoveryNamespaces();
            // Resources are kept in creation order and disposed in reverse, so the namespaces go
            // last.
            m_resources.Add(m_namespaces);
            // Relays put the broker and nginx on the discoverer namespace's own localhost.
            m_resources.Add(new TcpRelay(m_namespaces.Discoverer, 8883, 8883));
            m_resources.Add(new TcpRelay(m_namespaces.Discoverer, 443, 443));

            var camera = new OnvifCameraServer();
            m_resources.Add(camera);
            // Port 0 lets the server pick a free port, read back as camera.Port.
            camera.Start(0);
            CameraHostname = camera.State.Hostname;
            // Relays the camera's HTTP port from the devices' address into its server.
            m_resources.Add(new TcpRelay(m_namespaces.Devices, camera.Port, camera.Port));
            CameraUrl = $"http://{m_namespaces.DevicesAddress}:{camera.Port}/onvif/device_service";
            Camera = new WsDiscoveryResponder(CameraUrl, "onvif://www.onvif.org/type/video_encoder onvif://www.onvif.org/name/" + camera.State.Hostname +
                                                         " onvif://www.onvif.org/hardware/" + camera.State.Model);
            m_resources.Add(Camera);
            NetworkNamespaces.RunIn(m_namespaces.Devices, () => { Camera.Start(m_namespaces.DevicesAddress); return 0; });

            Praesensa = NetworkNamespaces.RunIn(m_namespaces.Devices, () => new ServiceDiscovery());
            m_resources.Add(Praesensa);
            PraesensaProfile = new ServiceProfile(PraesensaName, "_praoip._tcp", 9403, new[] { m_namespaces.DevicesAddress });
            Praesensa.Advertise(PraesensaProfile);

            string dll = TestPrograms.BuiltDll(admin.Root, "Ixdalin.System2SystemAdapter.Discovery", "Ixdalin.System2SystemAdapter.Discovery.dll");
            // Started through "ip netns exec" so the program runs in the discoverer's namespace;
            // it runs from the dll's directory.
            var startInfo = new ProcessStartInfo("ip") { WorkingDirectory = Path.GetDirectoryName(dll)!, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string argument in new[] { "netns", "exec", m_namespaces.Discoverer, "dotnet", dll })
            {
                startInfo.ArgumentList.Add(argument);
            }
            foreach (var (name, value) in admin.Environment)
            {
                startInfo.Environment[name] = value;
            }
            m_process = Process.Start(startInfo)!;
            // Both streams are appended from other threads, hence the lock; a null Data at the end
            // adds an empty line.
            m_process.OutputDataReceived += (_, e) => { lock (m_output) { m_output.AppendLine(e.Data); } };
            m_process.ErrorDataReceived += (_, e) => { lock (m_output) { m_output.AppendLine(e.Data); } };
            m_process.BeginOutputReadLine();
            m_process.BeginErrorReadLine();
        }
    }

    /// <summary>The retained messages under the topic filter, as "topic payload" lines.</summary>
    public string Retained(string topicFilter)
    {
        // -W 1 ends the subscription after a second; -v prints "topic payload", and only lines
        // starting with "S2S/" are kept.
        string output = Cli.Run("mosquitto_sub", Cli.Tls(ObserverName, "pw", "-t", topicFilter, "--retained-only", "-v", "-W", "1")).Output;
        return string.Join('\n', output.Split('\n').Where(line => line.StartsWith("S2S/", StringComparison.Ordinal)));
    }

    /// <summary>Polls the retained messages under the filter until the condition holds (30 s at most, since the
    /// program's first start makes its broker user and reconnects after 5 s); returns the last answer.</summary>
    public string WaitForRetained(string topicFilter, Func<string, bool> condition)
    {
        var until = DateTime.UtcNow.AddSeconds(30);
        string retained;
        do
        {
            retained = Retained(topicFilter);
        }
        while (!condition(retained) && DateTime.UtcNow < until && m_process?.HasExited == false);
        return retained;
    }

    public void Dispose()
    {
        if (m_process != null)
        {
            if (!m_process.HasExited)
            {
                // Kills the whole tree started through ip netns exec and waits up to 5 s.
                m_process.Kill(entireProcessTree: true);
                m_process.WaitForExit(5000);
            }
            m_process.Dispose();
        }
        // Reverse creation order, so everything inside a namespace goes before the namespace
        // itself; socket and state errors of resources already down are ignored.
        for (int i = m_resources.Count - 1; i >= 0; i--)
        {
            try
            {
                m_resources[i].Dispose();
            }
            catch (Exception ex) when (ex is System.Net.Sockets.SocketException || ex is InvalidOperationException)
            {
            }
        }
    }
}
