// Stands in for the CalnoTor platform: the stand-in's settings (command line, defaults from the snap environment).
namespace Platform;

public sealed class PlatformOptions
{
    public int Port { get; private set; } = 9480;

    public string SnapData { get; private set; } = Environment.GetEnvironmentVariable("SNAP_DATA") ?? "/tmp/snap-data";

    public string SnapCommon { get; private set; } = Environment.GetEnvironmentVariable("SNAP_COMMON") ?? "/tmp/snap-common";

    /// <summary>The certificate manager's applications: application id → the package (snap) that owns it.</summary>
    public Dictionary<string, string> CertificateApplications { get; } = new() { ["ixdalin-mqtt-broker"] = "calnotor-ixdalin-st-mqttbroker" };

    public string AuthSocketPath => Path.Combine(SnapData, "auth-service", "auth-service.sock");

    public static PlatformOptions Parse(string[] args)
    {
        var options = new PlatformOptions();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": options.Port = int.Parse(args[i + 1]); break;
                case "--snap-data": options.SnapData = args[i + 1]; break;
                case "--snap-common": options.SnapCommon = args[i + 1]; break;
                case "--certificate-application":
                    var pair = args[i + 1].Split('=', 2);
                    options.CertificateApplications[pair[0]] = pair[1];
                    break;
                default: throw new ArgumentException($"unknown option {args[i]} (known: --port, --snap-data, --snap-common, --certificate-application ID=PACKAGE)");
            }
        }
        return options;
    }
}
