/*
 * Runs the built CertificateManager program as a separate process, with the environment read from
 * .run/env, and checks the files it writes under SNAP_COMMON. The first test deletes the CA
 * certificate so that everything is made again, then checks that the server certificate verifies
 * against the CA, that the private key matches it and is readable only by its owner, and that
 * mosquitto starts with them and accepts a TLS publish. The second test makes the platform fail
 * every task, then checks that the program reports the failed key generation and leaves no key and
 * no CA certificate. RunProgram collects the output and stops the process early when a line
 * matches.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Program.Tests.MosquittoAdmin;
using static Program.Tests.TestPrograms;

namespace Program.Tests.CertificateManager;

/// <summary>
/// The CertificateManager program (004) run as a process against the platform stand-in's certificate manager
/// (https://localhost/certificate-manager/, after scripts/runtime up), with the snap environment of .run/env.
/// </summary>
[Collection(Name)]
public sealed class CertificateManagerTests
{
    /// <summary>
    /// Both the collection name and the attribute refer to this constant.
    /// </summary>
    public const string Name = "CertificateManager program";

    private static readonly string s_root = FindRoot();
    /// <summary>
    /// The env file supplies SNAP_COMMON and PLATFORM_PORT, which the tests use, and is passed
    /// whole to the program.
    /// </summary>
    private static readonly Dictionary<string, string> s_environment = ReadEnvFile(Path.Combine(s_root, ".run", "env"));
    private static readonly string s_common = s_environment["SNAP_COMMON"];
    private static readonly string s_mirror = Path.Combine(s_common, "package-certificates", "calnotor-ixdalin-st-mqttbroker", "ixdalin-mqtt-broker");
    private static readonly string s_caCertificate = Path.Combine(s_mirror, "ca", "mqttbroker_ca.crt");
    private static readonly string s_serverCertificate = Path.Combine(s_mirror, "own", "certs", "mqttbroker_server.crt");
    /// <summary>
    /// The private key is read from SNAP_COMMON itself; the mirror's own/private folder must hold
    /// only a file of the same name.
    /// </summary>
    private static readonly string s_serverKey = Path.Combine(s_common, "mqttbroker_server_private.key");

    [Fact]
    public void Run_MakesTheBrokersCertificatesAndKey_WithWhichTheBrokerStarts()
    {
        if (File.Exists(s_caCertificate))
        {
            File.Delete(s_caCertificate); // as after a lost CA: everything is made anew
        }
        // stopAt never matches, so the program runs until it exits or 90 s have passed.
        var (exitCode, output) = RunProgram(TimeSpan.FromSeconds(90), _ => false);
        // The program output is passed as the failure message.
        Assert.True(exitCode == 0, output);

        Assert.Contains(": OK", Cli.Run("openssl", "verify", "-CAfile", s_caCertificate, s_serverCertificate).Output);
        using var server = X509CertificateLoader.LoadCertificateFromFile(s_serverCertificate);
        // The certificate's common name must be the machine's host name.
        Assert.Equal(Dns.GetHostName(), server.GetNameInfo(X509NameType.SimpleName, false));
        using var key = RSA.Create();
        key.ImportFromPem(File.ReadAllText(s_serverKey));
        // Comparing the SubjectPublicKeyInfo bytes proves that the key belongs to the certificate.
        Assert.Equal(server.GetRSAPublicKey()!.ExportSubjectPublicKeyInfo(), key.ExportSubjectPublicKeyInfo());
        // The key must carry mode 0600: owner read and write, nothing for group or others.
        Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(s_serverKey));
        Assert.Equal(new[] { "mqttbroker_server_private.key" }, Directory.GetFiles(Path.Combine(s_mirror, "own", "private"), "*", SearchOption.AllDirectories).Select(Path.GetFileName));

        int port = FreePort();
        string configuration = Path.Combine(Path.GetTempPath(), $"mosquitto-{port}.conf");
        // The broker listens on localhost only and allows anonymous clients, so the publish tests
        // only TLS.
        File.WriteAllLines(configuration, new[] { "user root", $"listener {port} localhost", "allow_anonymous true", $"certfile {s_serverCertificate}", $"keyfile {s_serverKey}" });
        using var broker = Process.Start(new ProcessStartInfo("mosquitto", $"-c {configuration}") { RedirectStandardError = true })!;
        try
        {
            var published = (ExitCode: -1, Output: string.Empty);
            // Up to 50 tries 100 ms apart, about 5 s, while the broker starts; the loop stops at
            // the first successful publish.
            for (int i = 0; i < 50 && published.ExitCode != 0; i++)
            {
                Thread.Sleep(100);
                // --insecure skips only the host name check; the chain is still verified against
                // the CA file.
                published = Cli.Run("mosquitto_pub", "-h", "localhost", "-p", port.ToString(), "--cafile", s_caCertificate, "--insecure", "-t", "t", "-m", "m");
            }
            Assert.True(published.ExitCode == 0, published.Output);
        }
        finally
        {
            // The broker is killed and its temporary configuration deleted even if the publish
            // failed.
            broker.Kill();
            File.Delete(configuration);
        }
    }

    [Fact]
    public void FailedKeyGeneration_StopsWithAnError_AndLeavesNoKey()
    {
        if (File.Exists(s_caCertificate))
        {
            File.Delete(s_caCertificate);
        }
        using var platform = new HttpClient { BaseAddress = new Uri($"http://localhost:{s_environment["PLATFORM_PORT"]}/") };
        // The platform is told to fail its tasks ("1000"); the finally block sets this back to "0"
        // so that other tests are not affected.
        platform.PostAsync("stand-in/certificate-manager/fail-tasks", new StringContent("1000")).Result.EnsureSuccessStatusCode();
        try
        {
            // The program is stopped as soon as the failure line appears, or after 30 s.
            var (_, output) = RunProgram(TimeSpan.FromSeconds(30), line => line.Contains("Generating key for CA certificate failed", StringComparison.Ordinal));
            Assert.Contains("Final key generation result: TASK_FAILED", output);
            Assert.Contains("Generating key for CA certificate failed", output);
            string keys = Path.Combine(s_mirror, "own", "private");
            // The key folder may not exist at all, which counts as empty.
            Assert.Empty(Directory.Exists(keys) ? Directory.GetFiles(keys, "*", SearchOption.AllDirectories) : Array.Empty<string>());
            Assert.False(File.Exists(s_caCertificate));
        }
        finally
        {
            platform.PostAsync("stand-in/certificate-manager/fail-tasks", new StringContent("0")).Result.EnsureSuccessStatusCode();
        }
    }

    /// <summary>Runs the program until it exits, or until an output line matches (then it is stopped); its exit code and output.</summary>
    private static (int ExitCode, string Output) RunProgram(TimeSpan timeout, Func<string, bool> stopAt)
    {
        var dll = BuiltDll(s_root, "Ixdalin.MosquittoAdmin.CertificateManager", "Ixdalin.MosquittoAdmin.CertificateManager.dll");
        var output = new System.Text.StringBuilder();
        using var process = StartProcess(dll, s_environment, output);
        // The output is polled until the process exits or a line matches stopAt, bounded by the
        // timeout.
        WaitUntil(() => process.HasExited || Lines(output).Any(stopAt), timeout, null);
        if (!process.HasExited)
        {
            process.Kill();
        }
        // WaitForExit also covers a process that was just killed, so ExitCode can be read.
        process.WaitForExit();
        // The output is locked while it is read, because the output handlers may still be writing
        // to it.
        lock (output)
        {
            return (process.ExitCode, output.ToString());
        }
    }

    private static string[] Lines(System.Text.StringBuilder output)
    {
        lock (output)
        {
            // Splits on the platform's line separator.
            return output.ToString().Split(System.Environment.NewLine);
        }
    }

    private static int FreePort()
    {
        // The using disposes the listener on return, which frees the port for mosquitto.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
