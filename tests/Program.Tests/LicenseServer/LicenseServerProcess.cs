using System.Diagnostics;
using System.Text;

namespace Program.Tests.LicenseServer;

/// <summary>
/// The LicenseServer program (its built dll) started as a process with the environment of <c>.run/env</c>
/// (<c>scripts/runtime up</c> has run, the FlexClient stand-in is built into <c>$SNAP/bin</c>); stopped on Dispose.
/// </summary>
public sealed class LicenseServerProcess : IDisposable
{
    public const int Port = 9483;

    private readonly StringBuilder m_output = new StringBuilder();

    /// <param name="snap">a SNAP folder to use instead of the runtime's one</param>
    public LicenseServerProcess(string? snap = null)
    {
        Dictionary<string, string> environment = RuntimeEnvironment();
        if (snap != null)
        {
            environment["SNAP"] = snap;
        }
        // stdin stays an open pipe: a start that waited for <enter> would hang
        Process = TestPrograms.StartProcess(Path.Combine(AppContext.BaseDirectory, "Ixdalin.LicenseServer.LicenseServer.dll"), environment, m_output);
    }

    public Process Process { get; }

    public string Output
    {
        // Read under a lock on the same builder the process output is gathered into, because
        // output can still be arriving while a test reads it.
        get { lock (m_output) { return m_output.ToString(); } }
    }

    /// <summary>The value of one variable of <c>.run/env</c>.</summary>
    public static string Env(string name) => RuntimeEnvironment()[name];

    private static Dictionary<string, string> RuntimeEnvironment() => TestPrograms.ReadEnvFile(Path.Combine(TestPrograms.FindRoot(), ".run", "env"));

    public static bool PortInUse() => TestPrograms.PortInUse(Port);

    /// <summary>Waits until the web API answers; false when the program ends first or the time is over.</summary>
    public bool WaitForWebApi(TimeSpan timeout)
    {
        using HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
        Stopwatch watch = Stopwatch.StartNew();
        // A process that has already ended stops the wait at once instead of using up the whole
        // timeout.
        while (watch.Elapsed < timeout && !Process.HasExited)
        {
            try
            {
                using HttpResponseMessage response = http.GetAsync($"http://localhost:{Port}/licenseserver/wcf/GetAuthorizations").Result;
                // Any HTTP answer counts as up, even an error status, because this request carries
                // no token.
                return true;
            }
            catch (AggregateException)
            {
                // With .Result, a refused connection or the 2 s client timeout arrives as an
                // AggregateException. Any other exception ends the wait.
                Thread.Sleep(100);
            }
        }
        return false;
    }

    public void Dispose()
    {
        if (!Process.HasExited)
        {
            // Kill(true) also ends the child processes. The wait below is capped at 5 s.
            Process.Kill(true);
        }
        Process.WaitForExit(5000);
        Process.Dispose();
    }
}
