using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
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
        ProcessStartInfo startInfo = new ProcessStartInfo("bash")
        {
            // stdin stays an open pipe: a start that waited for <enter> would hang
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        foreach (string argument in new[] { "-c", ". \"$0\" && if [ -n \"$1\" ]; then SNAP=\"$1\"; fi && exec dotnet \"$2\"",
                     EnvFile, snap ?? string.Empty, Path.Combine(AppContext.BaseDirectory, "Ixdalin.LicenseServer.LicenseServer.dll") })
        {
            startInfo.ArgumentList.Add(argument);
        }
        Process = Process.Start(startInfo)!;
        Process.OutputDataReceived += (s, e) => { lock (m_output) { m_output.AppendLine(e.Data); } };
        Process.ErrorDataReceived += (s, e) => { lock (m_output) { m_output.AppendLine(e.Data); } };
        Process.BeginOutputReadLine();
        Process.BeginErrorReadLine();
    }

    public Process Process { get; }

    public string Output
    {
        get { lock (m_output) { return m_output.ToString(); } }
    }

    public static string EnvFile => FindEnvFile();

    private static string FindEnvFile([CallerFilePath] string sourceFile = "")
    {
        // the checkout: above this source file
        DirectoryInfo? directory = new DirectoryInfo(Path.GetDirectoryName(sourceFile)!);
        while (directory != null && !File.Exists(Path.Combine(directory.FullName, "Program.slnx")))
        {
            directory = directory.Parent;
        }
        Assert.True(directory != null, "the checkout holding Program.slnx is not above " + sourceFile);
        string envFile = Path.Combine(directory!.FullName, ".run", "env");
        Assert.True(File.Exists(envFile), envFile + " is missing: run scripts/runtime up first");
        return envFile;
    }

    /// <summary>The value of one variable of <c>.run/env</c>.</summary>
    public static string Env(string name)
    {
        ProcessStartInfo startInfo = new ProcessStartInfo("bash") { RedirectStandardOutput = true, UseShellExecute = false };
        foreach (string argument in new[] { "-c", ". \"$0\" && printf %s \"${!1}\"", EnvFile, name })
        {
            startInfo.ArgumentList.Add(argument);
        }
        using Process process = Process.Start(startInfo)!;
        string value = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return value;
    }

    public static bool PortInUse() => TestPrograms.PortInUse(Port);

    /// <summary>Waits until the web API answers; false when the program ends first or the time is over.</summary>
    public bool WaitForWebApi(TimeSpan timeout)
    {
        using HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
        Stopwatch watch = Stopwatch.StartNew();
        while (watch.Elapsed < timeout && !Process.HasExited)
        {
            try
            {
                using HttpResponseMessage response = http.GetAsync($"http://localhost:{Port}/licenseserver/wcf/GetAuthorizations").Result;
                return true;
            }
            catch (AggregateException)
            {
                Thread.Sleep(100);
            }
        }
        return false;
    }

    public void Dispose()
    {
        if (!Process.HasExited)
        {
            Process.Kill(true);
        }
        Process.WaitForExit(5000);
        Process.Dispose();
    }
}
