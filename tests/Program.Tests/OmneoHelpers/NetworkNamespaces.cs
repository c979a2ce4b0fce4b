using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Program.Tests.OmneoHelpers;

/// <summary>
/// Two network namespaces joined by a veth pair (10.77.0.1/24 and 10.77.0.2/24), made for one test and removed after it,
/// so that broadcasts never reach the machine's own interfaces. Needs root and iproute2.
/// </summary>
internal sealed class NetworkNamespaces : IDisposable
{
    /// <summary>
    /// Passed as nstype, it makes setns accept only a network namespace descriptor.
    /// </summary>
    private const int CLONE_NEWNET = 0x40000000;

    public const string First = "prgtest-a";
    public const string Second = "prgtest-b";

    public NetworkNamespaces()
    {
        // Removes namespaces left by an aborted earlier run; otherwise "netns add" fails and Ip
        // throws. Delete ignores names that do not exist.
        Dispose();
        Ip($"netns add {First}");
        Ip($"netns add {Second}");
        // Each end of the veth pair is created directly inside its namespace.
        Ip($"link add prgtest-veth-a netns {First} type veth peer name prgtest-veth-b netns {Second}");
        Ip($"-n {First} addr add 10.77.0.1/24 dev prgtest-veth-a");
        Ip($"-n {Second} addr add 10.77.0.2/24 dev prgtest-veth-b");
        foreach (string ns in new[] { First, Second })
        {
            Ip($"-n {ns} link set lo up");
        }
        Ip($"-n {First} link set prgtest-veth-a up");
        Ip($"-n {Second} link set prgtest-veth-b up");
    }

    /// <summary>
    /// Runs the action on a thread that has entered the namespace; sockets made there stay in it.
    /// </summary>
    public static T RunIn<T>(string ns, Func<T> action)
    {
        T result = default!;
        Exception? failure = null;
        // setns changes only the calling thread. A dedicated thread keeps the test thread and pool
        // threads in the host namespace, and the change ends with that thread.
        Thread thread = new Thread(() =>
        {
            try
            {
                // Flags 0 opens read-only, which is enough for setns.
                int fd = open("/var/run/netns/" + ns, 0);
                if (fd < 0 || setns(fd, CLONE_NEWNET) != 0)
                {
                    throw new InvalidOperationException("setns failed: " + Marshal.GetLastPInvokeError());
                }
                close(fd);
                result = action();
            }
            catch (Exception ex)
            {
                failure = ex;
            }
        });
        thread.Start();
        thread.Join();
        // An exception from the action or from setns is raised again on the caller's thread, so
        // the test sees it.
        if (failure != null)
        {
            throw failure;
        }
        return result;
    }

    public void Dispose() => Delete(First, Second);

    /// <summary>Deletes the namespaces that exist of those named.</summary>
    public static void Delete(params string[] namespaces)
    {
        // The exit code is not checked, so deleting a namespace that is absent is not an error.
        foreach (string ns in namespaces)
        {
            using Process? process = Process.Start(new ProcessStartInfo("ip", $"netns del {ns}") { RedirectStandardError = true });
            process?.WaitForExit();
        }
    }

    public static void Ip(string arguments)
    {
        using Process process = Process.Start(new ProcessStartInfo("ip", arguments) { RedirectStandardError = true })!;
        // Reading stderr before WaitForExit keeps a full pipe from blocking the child.
        string error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
        {
            throw new InvalidOperationException($"ip {arguments}: {error}");
        }
    }

    [DllImport("libc", SetLastError = true)]
    private static extern int open(string path, int flags);

    [DllImport("libc", SetLastError = true)]
    private static extern int close(int fd);

    [DllImport("libc", SetLastError = true)]
    private static extern int setns(int fd, int nstype);
}
