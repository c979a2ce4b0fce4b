/*
 * Drives the ONVIF WS-Discovery and mDNS discovery classes across a fresh pair of network
 * namespaces per test. Each discovery object is initialized inside the discoverer namespace on its
 * own address, while responders, a hand-sent Hello or an mDNS advertiser run in the devices
 * namespace. Discovered and lost events are added to blocking collections and taken with timeouts,
 * so a missing event fails the test instead of hanging it. The ONVIF tests cover a ProbeMatch
 * followed by a Bye, a Hello sent before the first Probe, a Hello from a non-camera type, and loss
 * after missed probes; the mDNS test covers advertising and then unadvertising.
 */
using System.Collections.Concurrent;
using System.Net;
using Ixdalin.DeviceDiscovery.Mdns;
using Ixdalin.DeviceDiscovery.WebServices;
using Makaretu.Dns;
using OnvifCameraStandIn;
using Program.Tests.OmneoHelpers;

namespace Program.Tests.DeviceDiscovery;

/// <summary>
/// The discovery library (WS-Discovery for ONVIF cameras, mDNS for PRAESENSA) between two network namespaces:
/// the camera stand-in's WS-Discovery responder and a Makaretu advertiser on the devices' side.
/// </summary>
public sealed class DeviceDiscoveryTests
{
    /// <summary>
    /// This limits how long a test waits for an event that never arrives.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    [Fact]
    public void Onvif_ProbeMatchIsDiscovered_AndByeIsLost()
    {
        using var namespaces = new DiscoveryNamespaces();
        var uuid = Guid.NewGuid();
        // The test expects this URL back unchanged as the device's only address, and its host part
        // as Hostname.
        string xAddr = $"http://{namespaces.DevicesAddress}:8080/onvif/device_service";
        // The scopes carry name, hardware and MAC entries; the hardware value is percent-encoded,
        // and the assertion below expects it decoded as "Onvif Camera".
        using var camera = new WsDiscoveryResponder(xAddr, "onvif://www.onvif.org/name/Stand-in onvif://www.onvif.org/hardware/Onvif%20Camera onvif://www.onvif.org/MAC/02:00:00:00:00:01", uuid);
        // started before the discovery: its Hello goes unheard, so only the Probe finds it
        NetworkNamespaces.RunIn(namespaces.Devices, () => { camera.Start(namespaces.DevicesAddress); return 0; });

        using var discovery = new OnvifWebServiceDiscovery { FirstProbeDelay = TimeSpan.FromMilliseconds(100) };
        var found = new BlockingCollection<OnvifDeviceDiscoveredEventArgs>();
        var lost = new BlockingCollection<string>();
        discovery.DeviceDiscovered += (_, e) => found.Add(e);
        discovery.DeviceLost += (_, e) => lost.Add(e.Identification);
        // Initialize runs inside the discoverer namespace, so its sockets bind there; the 0 only
        // satisfies RunIn's value-returning delegate.
        NetworkNamespaces.RunIn(namespaces.Discoverer, () => { discovery.Initialize(new List<IPAddress> { namespaces.DiscovererAddress }); return 0; });

        Assert.True(found.TryTake(out var device, Wait), "no ProbeMatch came back");
        Assert.Equal(uuid.ToString(), device.UniqueId);
        Assert.Equal(new[] { xAddr }, device.Addresses);
        Assert.Equal(namespaces.DevicesAddress.ToString(), device.Hostname);
        Assert.Equal(("Stand-in", "Onvif Camera", "02:00:00:00:00:01"), (device.Manufacturer, device.Hardware, device.MACAddress));

        camera.Stop();
        Assert.True(lost.TryTake(out var id, Wait), "the Bye was not taken");
        Assert.Equal(device.UniqueId, id);
        // The camera must have been reported only once, by the ProbeMatch.
        Assert.Empty(found);
    }

    [Fact]
    public void Onvif_NothingBeforeTheFirstProbe_ThenAHelloOfACameraIsDiscovered_OtherDevicesAreNot_AndSilenceIsLost()
    {
        using var namespaces = new DiscoveryNamespaces();
        // Timing: the first Probe goes out about 1 s after Initialize, later Probes every 2 s, and
        // a device is lost after 2 Probes go unanswered.
        using var discovery = new OnvifWebServiceDiscovery { FirstProbeDelay = TimeSpan.FromSeconds(1), ProbeInterval = TimeSpan.FromSeconds(2), MissedProbesUntilLost = 2 };
        var found = new BlockingCollection<OnvifDeviceDiscoveredEventArgs>();
        var lost = new BlockingCollection<string>();
        discovery.DeviceDiscovered += (_, e) => found.Add(e);
        discovery.DeviceLost += (_, e) => lost.Add(e.Identification);
        NetworkNamespaces.RunIn(namespaces.Discoverer, () => { discovery.Initialize(new List<IPAddress> { namespaces.DiscovererAddress }); return 0; });

        // a Hello before the first Probe is not reported: the Probe's answer is
        using var early = new WsDiscoveryResponder($"http://{namespaces.DevicesAddress}/onvif/early", "onvif://www.onvif.org/name/Cam");
        NetworkNamespaces.RunIn(namespaces.Devices, () => { early.Start(namespaces.DevicesAddress); return 0; });
        // 700 ms is shorter than the 1 s first-probe delay, so the early Hello's arrival must
        // produce no report.
        Assert.False(found.TryTake(out _, TimeSpan.FromMilliseconds(700)), "reported before the first Probe");
        Assert.True(found.TryTake(out var first, Wait), "the first Probe found nothing");
        // EndpointAddress is "urn:uuid:" followed by the UniqueId that the discovery reports.
        Assert.Equal(early.EndpointAddress, "urn:uuid:" + first.UniqueId);

        using var camera = new WsDiscoveryResponder($"http://{namespaces.DevicesAddress}/onvif/device_service", "onvif://www.onvif.org/name/Cam");
        NetworkNamespaces.RunIn(namespaces.Devices, () =>
        {
            // a printer's Hello (other type) first, then the camera's, both well before the next Probe
            using var printer = new System.Net.Sockets.UdpClient(new IPEndPoint(namespaces.DevicesAddress, 0));
            // A hand-written Hello whose Types is a print device type; a camera filter must ignore
            // it.
            byte[] hello = System.Text.Encoding.UTF8.GetBytes(
                "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\" " +
                "xmlns:d=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\" xmlns:p=\"http://schemas.microsoft.com/windows/2006/08/wdp/print\">" +
                "<s:Body><d:Hello><a:EndpointReference><a:Address>urn:uuid:printer</a:Address></a:EndpointReference>" +
                "<d:Types>p:PrintDeviceType</d:Types><d:XAddrs>http://printer/</d:XAddrs></d:Hello></s:Body></s:Envelope>");
            // This is the WS-Discovery multicast group and port, routed over the veth by the
            // namespaces' multicast route.
            printer.Send(hello, hello.Length, new IPEndPoint(IPAddress.Parse("239.255.255.250"), 3702));
            camera.Start(namespaces.DevicesAddress);
            return 0;
        });

        // 800 ms is well short of the 2 s probe interval, so this report has to come from the
        // camera's Hello and not from the next Probe.
        Assert.True(found.TryTake(out var device, TimeSpan.FromMilliseconds(800)), "the Hello was not taken");
        Assert.Equal(camera.EndpointAddress, "urn:uuid:" + device.UniqueId);

        // the cameras go silent (their link down, no Bye): lost after two probe intervals without an answer
        NetworkNamespaces.Ip($"-n {namespaces.Devices} link set {namespaces.DevicesLink} down");
        // At about 4 s to loss (2 intervals of 2 s), the 10 s limit on each take leaves slack.
        var silent = new[] { lost.Take(new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token), lost.Take(new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token) };
        // The two losses may arrive in either order, so both lists are sorted before comparing.
        Assert.Equal(new[] { first.UniqueId, device.UniqueId }.Order(), silent.Order());
        Assert.Empty(found);
    }

    [Fact]
    public void Mdns_AdvertisedInstanceIsFound_AndLostUnderTheSameName()
    {
        using var namespaces = new DiscoveryNamespaces();
        var profile = new ServiceProfile("PRS-Test 1", "_praoip._tcp", 9403, new[] { namespaces.DevicesAddress });
        // The advertiser is created inside the devices namespace, so its mDNS sockets use that
        // side's interfaces.
        using var advertiser = NetworkNamespaces.RunIn(namespaces.Devices, () => new ServiceDiscovery());
        advertiser.Advertise(profile);

        using var discovery = new MdnsDiscovery { FirstQueryDelay = TimeSpan.FromMilliseconds(100) };
        var found = new BlockingCollection<MdnsDeviceDiscoveredEventArgs>();
        var lost = new BlockingCollection<string>();
        discovery.ServiceFound += (_, e) => found.Add(e);
        discovery.ServiceLost += (_, e) => lost.Add(e.Identification);
        NetworkNamespaces.RunIn(namespaces.Discoverer, () => { discovery.Initialize(new List<IPAddress> { namespaces.DiscovererAddress }, "_praoip._tcp.local."); return 0; });

        Assert.True(found.TryTake(out var instance, Wait), "the advertised instance was not found");
        // The instance name serves as both the unique id and the display name.
        Assert.Equal(("PRS-Test 1", "PRS-Test 1", namespaces.DevicesAddress.ToString()), (instance.UniqueId, instance.DisplayName, instance.IpAddress));

        // Unadvertising sends the mDNS goodbye, which must raise ServiceLost under the same
        // instance name.
        advertiser.Unadvertise(profile);
        Assert.True(lost.TryTake(out var id, Wait), "the goodbye was not taken");
        Assert.Equal(instance.UniqueId, id);
    }
}
