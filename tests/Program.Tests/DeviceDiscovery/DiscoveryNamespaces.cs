using System.Net;
using Program.Tests.OmneoHelpers;

namespace Program.Tests.DeviceDiscovery;

/// <summary>
/// Two network namespaces of one test, joined by a veth pair: the discoverer's side (10.78.n.1) and the devices' side
/// (10.78.n.2), each with a multicast route on its veth end, so that multicast never reaches the machine's own
/// interfaces. Names are unique per instance, so tests may run in parallel. Code runs inside with
/// <see cref="NetworkNamespaces.RunIn"/>. Needs root and iproute2.
/// </summary>
internal sealed class DiscoveryNamespaces : IDisposable
{
    private static int s_count;

    public DiscoveryNamespaces()
    {
        int n = Interlocked.Increment(ref s_count);
        // The process id is cut to four digits so that the veth names stay within Linux's
        // 15-character interface names. E.g. process 123456, third instance: id "3456x3", veth
        // "pd3456x3d".
        string id = $"{Environment.ProcessId % 10000}x{n}";
        Discoverer = $"prgdisc-{id}-d";
        Devices = $"prgdisc-{id}-c";
        // n % 250 keeps the third octet in byte range, so instance 251 gets 10.78.1.x again.
        DiscovererAddress = IPAddress.Parse($"10.78.{n % 250}.1");
        DevicesAddress = IPAddress.Parse($"10.78.{n % 250}.2");
        string vethDiscoverer = $"pd{id}d";
        string vethDevices = $"pd{id}c";
        DevicesLink = vethDevices;

        // This first removes namespaces of the same names that an earlier process with the same
        // short id may have left, so that "netns add" does not fail on them.
        Dispose();
        NetworkNamespaces.Ip($"netns add {Discoverer}");
        NetworkNamespaces.Ip($"netns add {Devices}");
        NetworkNamespaces.Ip($"link add {vethDiscoverer} netns {Discoverer} type veth peer name {vethDevices} netns {Devices}");
        foreach (var (ns, veth, address) in new[] { (Discoverer, vethDiscoverer, DiscovererAddress), (Devices, vethDevices, DevicesAddress) })
        {
            NetworkNamespaces.Ip($"-n {ns} addr add {address}/24 dev {veth}");
            NetworkNamespaces.Ip($"-n {ns} link set lo up");
            NetworkNamespaces.Ip($"-n {ns} link set {veth} up");
            NetworkNamespaces.Ip($"-n {ns} route add 224.0.0.0/4 dev {veth}");
        }
    }

    public string Discoverer { get; }

    public string Devices { get; }

    public IPAddress DiscovererAddress { get; }

    public IPAddress DevicesAddress { get; }

    public string DevicesLink { get; }

    public void Dispose() => NetworkNamespaces.Delete(Discoverer, Devices);
}
