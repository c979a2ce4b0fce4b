using System.Diagnostics;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using Ixdalin.CalnoTor.Utilities.Json;
using Ixdalin.CalnoTor.Utilities.PlatformProxies;
using Ixdalin.MosquittoAdmin.ConfigurationInterface.Proxies;
using static Program.Tests.TestPrograms;

namespace Program.Tests.MosquittoAdmin;

/// <summary>
/// Runs the MosquittoAdmin program (026, as built beside its project) as a process with the environment of
/// scripts/runtime up (.run/env: the broker, nginx and the platform stand-in must be up), for the tests of one
/// collection: it serves on the fixed port 9482. Before the start it puts the broker's admin password back to the
/// initial "admin" while adpwd.txt still holds the old one, so the start has to rotate it again.
/// </summary>
public sealed class MosquittoAdminProgram : IDisposable
{
    public const string ReadScope = "calnotor-ixdalin-st-mqttbroker.web.configuration.r";
    public const string ReadWriteScope = "calnotor-ixdalin-st-mqttbroker.web.configuration.rw";
    public static readonly Uri DirectUrl = new("http://localhost:9482/mqttbroker/");
    public static readonly Uri ProxiedUrl = new("https://localhost/mqttbroker/");

    private readonly Process m_process;
    private readonly StringBuilder m_output = new();

    public MosquittoAdminProgram()
    {
        Root = FindRoot();
        Environment = ReadEnvFile(Path.Combine(Root, ".run", "env"));
        PasswordFile = Path.Combine(Environment["SNAP_COMMON"], "adpwd.txt");
        // Polls for up to 60 s, so a previous instance that is still shutting down can free the
        // port.
        for (var free = DateTime.UtcNow.AddSeconds(60); PortInUse(9482); Thread.Sleep(500))
        {
            if (DateTime.UtcNow > free)
            {
                throw new InvalidOperationException("port 9482 stays taken: is MosquittoAdmin already running (scripts/start)?");
            }
        }
        // Without adpwd.txt there is no reset and OldPasswordFile stays null.
        if (File.Exists(PasswordFile))
        {
            // Read before the start, so a test can check that the start wrote something different.
            OldPasswordFile = File.ReadAllText(PasswordFile);
            // Logs in with the stored password and sets the broker's admin password back to
            // "admin". The start then has to rotate it again. The exit code is not checked.
            Cli.Run("mosquitto_ctrl", "-u", "admin", "-P", StoredAdminPassword(), "dynsec", "setClientPassword", "admin", "admin");
        }

        var dll = BuiltDll(Root, "Ixdalin.MosquittoAdmin", "Ixdalin.MosquittoAdmin.dll");
        m_process = StartProcess(dll, Environment, m_output);

        // up when its web server says so (not just when port 9482 answers: that may be another instance)
        var until = DateTime.UtcNow.AddSeconds(30);
        while (!Output.Contains("Web Server is running on port 9482", StringComparison.Ordinal))
        {
            if (m_process.HasExited || DateTime.UtcNow > until)
            {
                // Stopped here because a collection fixture whose constructor throws is never
                // disposed.
                Dispose();
                throw new InvalidOperationException("MosquittoAdmin did not come up:\n" + Output);
            }
            Thread.Sleep(100);
        }
    }

    public string Root { get; }

    public IReadOnlyDictionary<string, string> Environment { get; }

    public string PasswordFile { get; }

    public string? OldPasswordFile { get; }

    /// <summary>
    /// Locked on the builder that StartProcess fills while the process is running.
    /// </summary>
    public string Output { get { lock (m_output) { return m_output.ToString(); } } }

    /// <summary>The admin password the program keeps in adpwd.txt (base64 bytes, each mapped onto a printable character).</summary>
    public string StoredAdminPassword()
    {
        var bytes = Convert.FromBase64String(File.ReadAllText(PasswordFile));
        // Each byte becomes 32 + b % 95, which lies in 32..126. For example, byte 200 gives 32 +
        // 10 = 42, which is '*', and byte 0 gives a space. This has to match the program's own
        // mapping, or the password will not work with mosquitto_ctrl.
        return Encoding.ASCII.GetString(bytes.Select(b => (byte)((b % 95) + 32)).ToArray());
    }

    public AuthorizationToken Token(params string[] scopes)
    {
        // A missing token throws here, so the failure names the auth socket.
        return new AuthorizationServiceProxy(null!, Environment["SNAP_DATA"]).GetAuthorizationToken("Program.Tests", 1, scopes)
            ?? throw new InvalidOperationException("no token from the platform stand-in's auth socket");
    }

    /// <summary>A plain HTTP client with a platform token of the given scopes (none: no Authorization header).</summary>
    public HttpClient Http(Uri baseUrl, params string[] scopes)
    {
        var http = new HttpClient { BaseAddress = baseUrl, Timeout = TimeSpan.FromSeconds(20) };
        if (scopes.Length > 0)
        {
            var token = Token(scopes);
            // The scheme comes from the token's token_type rather than being fixed to Bearer.
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(token.token_type, token.access_token);
        }
        return http;
    }

    /// <summary>The configuration interface's own client (022), started, for the REST calls.</summary>
    public Client Connect(params string[] scopes)
    {
        var client = new Client(this, scopes);
        // Started before it is returned. Its Dispose calls Stop.
        client.Start();
        return client;
    }

    /// <summary>An event stream (sse) read as a browser reads it, through nginx, with a token of the given scopes.</summary>
    public EventStream Events(params string[] scopes) => new(Http(ProxiedUrl, scopes));

    public void Dispose()
    {
        if (!m_process.HasExited)
        {
            // Kills the whole process tree and waits at most 5 s.
            m_process.Kill(entireProcessTree: true);
            m_process.WaitForExit(5000);
        }
        m_process.Dispose();
    }

    /// <summary>The MosquittoAdmin client of the configuration interface, with its token from the platform's auth socket.</summary>
    public sealed class Client : ServerCommunicationProxy
    {
        private readonly MosquittoAdminProgram m_program;
        private readonly string[] m_scopes;

        public Client(MosquittoAdminProgram program, string[] scopes)
            : base(null!, ProxiedUrl)
        {
            m_program = program;
            m_scopes = scopes;
        }

        protected override AuthorizationToken? GetAuthorizationToken() => m_program.Token(m_scopes);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop(); // cancels the event stream's read, which Dispose alone waits out
            }
            base.Dispose(disposing);
        }
    }
}

/// <summary>
/// One MosquittoAdminProgram is shared by every test class in this collection. xUnit runs those
/// tests one after another, which the fixed port 9482 needs.
/// </summary>
[CollectionDefinition(Name)]
public sealed class MosquittoAdminCollection : ICollectionFixture<MosquittoAdminProgram>
{
    public const string Name = "MosquittoAdmin program";
}

/// <summary>
/// One connection to the program's event stream: the events as (type, data) in arrival order, and the connection id
/// that the program gives it (the "ci" of the lock calls); disposing it closes the connection.
/// </summary>
public sealed class EventStream : IDisposable
{
    private readonly HttpClient m_http;
    private readonly CancellationTokenSource m_stop = new();

    public EventStream(HttpClient http)
    {
        m_http = http;
        var request = new HttpRequestMessage(HttpMethod.Get, "sse");
        request.Headers.Accept.ParseAdd("text/event-stream");
        // ResponseHeadersRead makes the call return while the body stays open as a stream.
        var response = m_http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).Result;
        var reader = new StreamReader(response.Content.ReadAsStream());
        // The reader runs in the background. It ends on m_stop or when the server closes the
        // stream.
        _ = Task.Run(async () =>
        {
            while (!m_stop.IsCancellationRequested && await reader.ReadLineAsync(m_stop.Token) is { } line)
            {
                // Only "data: " lines are kept, and each must hold one whole JSON object with
                // "type" and "data". Other lines, such as blank separators, are skipped.
                if (line.StartsWith("data: ", StringComparison.Ordinal))
                {
                    var root = System.Text.Json.JsonDocument.Parse(line["data: ".Length..]).RootElement;
                    // Clone gives the element a copy of its own, so it stays valid apart from the
                    // parsed document.
                    Received.Enqueue((root.GetProperty("type").GetInt32(), root.GetProperty("data").Clone()));
                }
            }
        });
        // The first event of type -2 carries the connection id as a string. The constructor blocks
        // for up to 10 s and throws TimeoutException without it.
        ConnectionId = WaitFor(-2, _ => true).GetString()!;
    }

    public System.Collections.Concurrent.ConcurrentQueue<(int Type, System.Text.Json.JsonElement Data)> Received { get; } = new();

    public string ConnectionId { get; }

    /// <summary>The data of the first event of the type that matches, waiting a few seconds for it.</summary>
    public System.Text.Json.JsonElement WaitFor(int type, Func<System.Text.Json.JsonElement, bool> match)
    {
        var until = DateTime.UtcNow.AddSeconds(10);
        while (DateTime.UtcNow < until)
        {
            // Events are never removed, so an event that came before the call matches too, and one
            // event can satisfy several calls.
            foreach (var (eventType, data) in Received)
            {
                if (eventType == type && match(data))
                {
                    return data;
                }
            }
            Thread.Sleep(50);
        }
        throw new TimeoutException($"no event of type {type}; received: " + string.Join(", ", Received.Select(e => $"{e.Type}:{e.Data}")));
    }

    public void Dispose()
    {
        // Cancelling first ends the read loop. Disposing the client then closes the connection.
        m_stop.Cancel();
        m_http.Dispose();
    }
}

/// <summary>The mosquitto command-line tools (mosquitto_ctrl, mosquitto_pub, mosquitto_sub).</summary>
public static class Cli
{
    public static (int ExitCode, string Output) Run(string file, params string[] args)
    {
        var startInfo = new ProcessStartInfo(file) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in args)
        {
            startInfo.ArgumentList.Add(arg);
        }
        using var process = Process.Start(startInfo)!;
        // Both streams are read asynchronously before the wait, so a full pipe cannot stall the
        // child.
        var stdout = process.StandardOutput.ReadToEndAsync();
        var stderr = process.StandardError.ReadToEndAsync();
        if (!process.WaitForExit(15000))
        {
            process.Kill();
        }
        // Also waits after a kill, so ExitCode can be read.
        process.WaitForExit();
        // stdout comes first, then stderr, not interleaved.
        return (process.ExitCode, stdout.Result + stderr.Result);
    }

    /// <summary>Arguments to reach the broker's TLS listener as the given user (the local CA is in the OS trust store).</summary>
    public static string[] Tls(string user, string password, params string[] more)
    {
        return new[] { "-h", "localhost", "-p", "8883", "--capath", "/etc/ssl/certs", "-u", user, "-P", password }.Concat(more).ToArray();
    }
}
