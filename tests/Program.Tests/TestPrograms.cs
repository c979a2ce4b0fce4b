/*
 * Starts built programs as dotnet processes for tests and waits until they serve. StartHost ties
 * the helpers together: it skips a port that already accepts connections, starts the dll through
 * StartProcess with the given environment, adds the process to the caller's list, and polls
 * PortInUse through WaitUntil for up to 30 seconds.
 */
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;

namespace Program.Tests;

/// <summary>
/// What the fixtures that run the programs as processes share: the checkout, the environment of scripts/runtime up
/// (.run/env), the ports the programs serve on, and starting a built program with its output kept.
/// </summary>
internal static class TestPrograms
{
    /// <summary>
    /// A successful TCP connect to localhost means in use; a refused connect raises SocketException
    /// and gives false.
    /// </summary>
    public static bool PortInUse(int port)
    {
        try
        {
            using var socket = new TcpClient("localhost", port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    /// <summary>
    /// Walks up from the test binaries' folder to the first ancestor holding Program.slnx, falling
    /// back to a fixed path.
    /// </summary>
    public static string FindRoot()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            if (File.Exists(Path.Combine(dir.FullName, "Program.slnx")))
            {
                return dir.FullName;
            }
        }
        return "/work/main";
    }

    public static Dictionary<string, string> ReadEnvFile(string path)
    {
        if (!File.Exists(path))
        {
            throw new InvalidOperationException($"{path} is missing: run scripts/runtime up first");
        }
        var result = new Dictionary<string, string>();
        // For export A="b=c", splitting on the first '=' gives key A and value b=c once the quotes
        // are trimmed; a repeated key keeps its last value.
        foreach (var line in File.ReadAllLines(path).Where(l => l.StartsWith("export ", StringComparison.Ordinal)))
        {
            var parts = line["export ".Length..].Split('=', 2);
            result[parts[0]] = parts[1].Trim('"');
        }
        return result;
    }

    /// <summary>A program's dll as built beside its project, in the configuration (Debug or Release) of these tests.</summary>
    public static string BuiltDll(string root, string folder, string dll) =>
        Path.Combine(root, folder, "bin", AppContext.BaseDirectory.Contains("/bin/Release/", StringComparison.Ordinal) ? "Release" : "Debug", "net10.0", dll);

    public static Process StartProcess(string dll, IEnumerable<KeyValuePair<string, string>> environment, StringBuilder output)
    {
        var startInfo = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Path.GetDirectoryName(dll)!,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
        };
        startInfo.ArgumentList.Add(dll);
        foreach (var (name, value) in environment)
        {
            startInfo.Environment[name] = value;
        }
        var process = Process.Start(startInfo)!;
        // Both streams write to one builder under a lock because the two handlers can run at once;
        // e.Data is null at stream end, which appends an empty line.
        process.OutputDataReceived += (_, e) => { lock (output) { output.AppendLine(e.Data); } };
        process.ErrorDataReceived += (_, e) => { lock (output) { output.AppendLine(e.Data); } };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    public static void WaitUntil(Func<bool> condition, TimeSpan timeout, Func<string>? failure)
    {
        // Polls every 50 ms; past the deadline it fails the test with failure's message, or
        // returns quietly when failure is null.
        var until = DateTime.UtcNow + timeout;
        while (!condition())
        {
            if (DateTime.UtcNow > until)
            {
                if (failure != null)
                {
                    Assert.Fail(failure());
                }
                return;
            }
            Thread.Sleep(50);
        }
    }

    /// <summary>
    /// Keeps the last 4000 characters, or all of a shorter text.
    /// </summary>
    public static string Tail(string text) => text[Math.Max(0, text.Length - 4000)..];

    public static void StartHost(List<Process> hosts, IEnumerable<KeyValuePair<string, string>> environment, int port, string dll)
    {
        if (PortInUse(port))
        {
            return;
        }
        var output = new StringBuilder();
        var process = StartProcess(dll, environment, output);
        hosts.Add(process);
        // The port is checked again afterwards because the wait returns silently on timeout or
        // exit.
        WaitUntil(() => PortInUse(port) || process.HasExited, TimeSpan.FromSeconds(30), null);
        if (!PortInUse(port))
        {
            throw new InvalidOperationException($"{dll} did not come up on port {port}:\n" + Tail(output.ToString()));
        }
    }
}
