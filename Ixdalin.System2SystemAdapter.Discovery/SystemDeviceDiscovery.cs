/*
 * Runs ONVIF WS-Discovery and an mDNS browser side by side, both fed the local IPv4 addresses of
 * multicast-capable, up, non-loopback interfaces. Initialize builds that address list, creates
 * both discoverers and subscribes to their events and to operating-system address changes. The
 * private handlers re-raise found and lost devices as this class's own events and route library
 * log messages to the injected logger. When an address changes, both discoverers are restarted on
 * a freshly built list. The m_bInitialized flag gates Initialize, Shutdown and the address-change
 * handler, so repeated calls to Initialize or Shutdown do nothing.
 */
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.DeviceDiscovery;
using Ixdalin.DeviceDiscovery.Mdns;
using Ixdalin.DeviceDiscovery.WebServices;
using Ixdalin.System2SystemAdapter.S2SInterfaces;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
namespace Ixdalin.System2SystemAdapter.Discovery
{
    public class SystemDeviceDiscovery : ISystemDiscovery, IDisposable
    {
        /// <summary>
        /// Selects which address families GetLocalNetworkInformation collects; both gathers IPv4
        /// and IPv6 for each interface.
        /// </summary>
        internal enum IpvToUse
        {
            both = 0,
            ipv4 = 1,
            ipv6 = 2
        }

        private OnvifWebServiceDiscovery? m_onvifDiscovery;
        private MdnsDiscovery? m_mdnsDiscovery;
        /// <summary>
        /// Set only at the end of Initialize and cleared at the start of Shutdown; the
        /// address-change handler checks it before restarting anything.
        /// </summary>
        private bool m_bInitialized = false;

        /// <summary>
        /// mDNS service type passed to MdnsDiscovery; its found and lost results surface as
        /// PraesensaDiscovered and PraesensaLost.
        /// </summary>
        private const string Praesensa_Service = "_praoip._tcp.local.";

        private readonly ILogging? m_logger;
        /// <summary>
        /// Fixed to ipv4, so no IPv6 address reaches either discoverer even though
        /// GetLocalNetworkInformation can collect them.
        /// </summary>
        private readonly IpvToUse LocalIpsToDiscover = IpvToUse.ipv4;

        public SystemDeviceDiscovery(ILogging logger)
        {
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public event EventHandler<WSDiscoveredDeviceEventArgs>? WSDeviceDiscovered;

        public event EventHandler<LostDeviceEventArgs>? WSDeviceLost;

        public event EventHandler<PraesensaDiscoverdEventArgs>? PraesensaDiscovered;

        public event EventHandler<LostDeviceEventArgs>? PraesensaLost;

        /// <summary>
        /// Returns true only when it actually starts discovery; a second call before Shutdown
        /// returns false and leaves the running discoverers as they are.
        /// </summary>
        public bool Initialize()
        {
            bool rc = false;
            if (!m_bInitialized)
            {
                List<IPAddress> ipsToUse = new();
                // Flattens the per-interface lists into one list, dropping the interface grouping.
                foreach (var listIpAddresses in GetLocalNetworkInformation(LocalIpsToDiscover).Values)
                {
                    ipsToUse.AddRange(listIpAddresses);
                }

                m_onvifDiscovery = new OnvifWebServiceDiscovery();
                m_onvifDiscovery.LoggingChanged += OnOnvifDiscoveryLoggingChanged;
                m_onvifDiscovery.DeviceDiscovered += OnOnvifDeviceDiscovered;
                m_onvifDiscovery.DeviceLost += OnOnvifDeviceLost;

                // Each discoverer gets its own copy of the list rather than sharing one mutable
                // instance.
                m_onvifDiscovery.Initialize(new List<IPAddress>(ipsToUse));

                m_mdnsDiscovery = new MdnsDiscovery();
                // mDNS log messages go through the same level-mapping handler as the ONVIF ones.
                m_mdnsDiscovery.LoggingChanged += OnOnvifDiscoveryLoggingChanged;
                m_mdnsDiscovery.ServiceFound += OnPraesensaServiceFound;
                m_mdnsDiscovery.ServiceLost += OnPraesensaServiceLost;

                m_mdnsDiscovery.Initialize(new List<IPAddress>(ipsToUse), Praesensa_Service);

                // The handler checks m_bInitialized, so until the flag is set two lines below it
                // does nothing.
                NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;

                m_bInitialized = true;
                rc = true;
            }
            return rc;
        }

        public void Shutdown()
        {
            if (m_bInitialized)
            {
                // Cleared before teardown so that the address-change handler, if it runs during
                // teardown, finds the flag false and does not restart the discoverers.
                m_bInitialized = false;

                NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;

                if (m_onvifDiscovery != null)
                {
                    m_onvifDiscovery.LoggingChanged -= OnOnvifDiscoveryLoggingChanged;
                    m_onvifDiscovery.DeviceDiscovered -= OnOnvifDeviceDiscovered;
                    m_onvifDiscovery.DeviceLost -= OnOnvifDeviceLost;

                    // Shutdown runs before Dispose on each discoverer, after its handlers are
                    // detached.
                    m_onvifDiscovery.Shutdown();
                    m_onvifDiscovery.Dispose();
                }
                m_onvifDiscovery = null;

                if (m_mdnsDiscovery != null)
                {
                    m_mdnsDiscovery.LoggingChanged -= OnOnvifDiscoveryLoggingChanged;
                    m_mdnsDiscovery.ServiceFound -= OnPraesensaServiceFound;
                    m_mdnsDiscovery.ServiceLost -= OnPraesensaServiceLost;

                    m_mdnsDiscovery.Shutdown();
                    m_mdnsDiscovery.Dispose();
                }
                m_mdnsDiscovery = null;
            }
        }

        /// <summary>
        /// Only disposes and clears the two discoverers; detaching events and resetting
        /// m_bInitialized happen in Shutdown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_onvifDiscovery != null)
                {
                    m_onvifDiscovery.Dispose();
                    m_onvifDiscovery = null;
                }
                if (m_mdnsDiscovery != null)
                {
                    m_mdnsDiscovery.Dispose();
                    m_mdnsDiscovery = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void OnOnvifDeviceDiscovered(object? sender, OnvifDeviceDiscoveredEventArgs e)
        {
            // The null-conditional makes a null address list compare as false, so devices with no
            // addresses are not reported; with several addresses only the first is forwarded.
            if (e.Addresses?.Count > 0)
            {
                WSDeviceDiscovered?.Invoke(this, new WSDiscoveredDeviceEventArgs(e.Hostname, e.UniqueId, e.Addresses.ElementAt(0), e.Manufacturer, e.Hardware, e.MACAddress));
            }
        }

        private void OnOnvifDeviceLost(object? sender, OnvifDeviceLostEventArgs e)
        {
            // Lost devices are reported by identification only, without address details.
            WSDeviceLost?.Invoke(this, new LostDeviceEventArgs(e.Identification));
        }

        private void OnPraesensaServiceFound(object? sender, MdnsDeviceDiscoveredEventArgs e)
        {
            PraesensaDiscovered?.Invoke(this, new PraesensaDiscoverdEventArgs(e.UniqueId, e.DisplayName, e.IpAddress));
        }

        private void OnPraesensaServiceLost(object? sender, MdnsDeviceLostEventArgs e)
        {
            PraesensaLost?.Invoke(this, new LostDeviceEventArgs(e.Identification));
        }

        /// <summary>
        /// Maps the library's five levels one-to-one onto the logger's methods; any other level
        /// value matches no case and is dropped.
        /// </summary>
        private void OnOnvifDiscoveryLoggingChanged(object? sender, DeviceDiscoveryLoggingEventArgs e)
        {
            switch (e.Level)
            {
                case DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Debug:
                    m_logger?.LogDebug(e.Logging);
                    break;

                case DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Info:
                    m_logger?.LogInfo(e.Logging);
                    break;

                case DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Warn:
                    m_logger?.LogWarning(e.Logging);
                    break;

                case DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Error:
                    m_logger?.LogError(e.Logging);
                    break;

                case DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Fatal:
                    m_logger?.LogFatal(e.Logging);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the address list the same way Initialize does and restarts both discoverers on
        /// it.
        /// </summary>
        private void OnNetworkAddressChanged(object? sender, EventArgs e)
        {
            if (m_bInitialized)
            {
                List<IPAddress> ipsToUse = new();
                foreach (var listIpAddresses in GetLocalNetworkInformation(LocalIpsToDiscover).Values)
                {
                    ipsToUse.AddRange(listIpAddresses);
                }

                m_logger?.LogWarning("SystemDeviceDiscovery.OnNetworkAddressChanged new/changed ips: {0}", new object[] { string.Join(',', ipsToUse) });

                if (m_mdnsDiscovery != null)
                {
                    // Shutdown comes before Initialize so the mDNS browser is restarted on the new
                    // addresses rather than initialized on top of its running state.
                    m_mdnsDiscovery.Shutdown();
                    m_mdnsDiscovery.Initialize(new List<IPAddress>(ipsToUse), Praesensa_Service);
                }

                if (m_onvifDiscovery != null)
                {
                    m_onvifDiscovery.Shutdown();
                    m_onvifDiscovery.Initialize(new List<IPAddress>(ipsToUse));
                }
            }
        }

        /// <summary>
        /// Returns lists of unicast addresses keyed by interface index; with both, an interface's
        /// IPv4 and IPv6 addresses end up under one key.
        /// </summary>
        private static Dictionary<int, List<IPAddress>> GetLocalNetworkInformation(IpvToUse iptouse = IpvToUse.both)
        {
            Dictionary<int, List<IPAddress>> localIpAddresses = new();

            foreach (var iface in NetworkInterface.GetAllNetworkInterfaces())
            {
                var iptv4ips = new List<IPAddress>();
                var iptv6ips = new List<IPAddress>();
                // Addresses are split by family for every interface, including ones the filter
                // below skips.
                foreach (var ipadress in iface.GetIPProperties().UnicastAddresses)
                {
                    if (ipadress.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        iptv4ips.Add(ipadress.Address);
                    }
                    else if (ipadress.Address.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        iptv6ips.Add(ipadress.Address);
                    }
                }

                // Only interfaces that support multicast, are up and are not loopback contribute
                // addresses.
                if (iface.SupportsMulticast && OperationalStatus.Up == iface.OperationalStatus && NetworkInterfaceType.Loopback != iface.NetworkInterfaceType)
                {
                    if (IpvToUse.ipv4 == iptouse || IpvToUse.both == iptouse)
                    {
                        if (iptv4ips.Count > 0)
                        {
                            var ipv4prop = iface.GetIPProperties().GetIPv4Properties();
                            // The IPv4 list is stored under the interface's IPv4 index.
                            localIpAddresses.Add(ipv4prop.Index, new(iptv4ips));
                        }
                    }
                    if (IpvToUse.ipv6 == iptouse || IpvToUse.both == iptouse)
                    {
                        if (iptv6ips.Count > 0)
                        {
                            var ipv6prop = iface.GetIPProperties().GetIPv6Properties();

                            // When the IPv6 index matches a key already added from IPv4, the IPv6
                            // addresses are appended to that list; for example, interface index 7
                            // with one address of each family yields key 7 holding the IPv4
                            // address followed by the IPv6 one.
                            if (!localIpAddresses.ContainsKey(ipv6prop.Index))
                            {
                                localIpAddresses.Add(ipv6prop.Index, new(iptv6ips));
                            }
                            else
                            {
                                localIpAddresses[ipv6prop.Index].AddRange(iptv6ips);
                            }
                        }
                    }
                }
            }

            return localIpAddresses;
        }
    }
}
