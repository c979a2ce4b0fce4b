/*
 * Tracks the instances of one DNS-SD service type on selected network interfaces and reports them
 * through ServiceFound and ServiceLost, with log text passed out through LoggingChanged.
 * Initialize builds the multicast service and service discovery and starts a timer. Each timer
 * tick drops expired instances and sends a PTR query, while the discovery callbacks add, refresh
 * or remove entries in a dictionary keyed by instance name. All shared state is guarded by one
 * lock, and ServiceFound and ServiceLost are raised after it is released. Shutdown, also reached
 * through Dispose, tears everything down, after which Initialize can run again.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Makaretu.Dns;

namespace Ixdalin.DeviceDiscovery.Mdns
{
    /// <summary>
    /// Finds the instances of one DNS-SD service type (e.g. "_praoip._tcp.local.") over mDNS on the network interfaces
    /// that hold the given local addresses. The mDNS work is done by Makaretu.Dns.Multicast: the instances are asked for
    /// (PTR query, the first one shortly after Initialize, then one every query interval); an instance is found when it
    /// answers or announces itself, and lost when it says goodbye (TTL 0) or its PTR record expires. Nothing is found before
    /// the first query has gone out (an announcement before it is left to the query's answer).
    /// An instance is known by its instance name, the first label of its DNS name: it is found and lost under that name.
    /// </summary>
    public class MdnsDiscovery : IDisposable
    {
        #region Private Data

        /// <summary>
        /// Timer ticks run on thread-pool threads and the discovery callbacks come from the
        /// multicast service, so every field below is read and written under this lock.
        /// </summary>
        private readonly object m_locker = new object();
        /// <summary>
        /// Keyed by instance name; each entry holds the last reported args and the UTC time when
        /// its PTR TTL runs out.
        /// </summary>
        private readonly Dictionary<string, KnownInstance> m_instances = new();
        private MulticastService? m_mdns;
        private ServiceDiscovery? m_serviceDiscovery;
        private DomainName? m_serviceType;
        private Timer? m_queryTimer;
        /// <summary>
        /// Set by the first timer tick; until then found instances are neither stored nor reported.
        /// Shutdown clears it again.
        /// </summary>
        private bool m_bInitialized = false;
        private bool m_bQuerySent = false;

        /// <summary>
        /// Mutable so that a repeated answer refreshes the expiry and replaces the args in place.
        /// </summary>
        private sealed class KnownInstance
        {
            public KnownInstance(MdnsDeviceDiscoveredEventArgs instance, DateTime expires)
            {
                Instance = instance;
                Expires = expires;
            }

            public MdnsDeviceDiscoveredEventArgs Instance { get; set; }

            public DateTime Expires { get; set; }
        }

        #endregion

        #region Events

        public event EventHandler<DeviceDiscoveryLoggingEventArgs>? LoggingChanged;

        public event EventHandler<MdnsDeviceDiscoveredEventArgs>? ServiceFound;

        public event EventHandler<MdnsDeviceLostEventArgs>? ServiceLost;

        #endregion

        #region Timing

        /// <summary>Time from Initialize to the first query.</summary>
        internal TimeSpan FirstQueryDelay { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>Time between two queries.</summary>
        internal TimeSpan QueryInterval { get; set; } = TimeSpan.FromSeconds(60);

        #endregion

        #region Public methods

        /// <summary>
        /// Starts the discovery of the service type (e.g. "_praoip._tcp.local.") on the interfaces holding the given
        /// local addresses. Sockets are made on the calling thread.
        /// </summary>
        public void Initialize(List<IPAddress> localAddresses, string serviceType)
        {
            // Both checks run before the lock, so bad arguments throw even when the discovery is
            // already running.
            if (localAddresses == null)
            {
                throw new ArgumentNullException(nameof(localAddresses));
            }
            if (string.IsNullOrWhiteSpace(serviceType))
            {
                throw new ArgumentNullException(nameof(serviceType));
            }

            lock (m_locker)
            {
                // A second call while running is ignored, even with other addresses or another
                // service type.
                if (m_bInitialized)
                {
                    return;
                }

                // The set drops duplicate addresses. The interface filter below keeps each
                // interface holding at least one of them as a unicast address.
                var addresses = new HashSet<IPAddress>(localAddresses);
                m_serviceType = new DomainName(serviceType.TrimEnd('.'));
                try
                {
                    m_mdns = new MulticastService(nics => nics.Where(nic => nic.GetIPProperties().UnicastAddresses.Any(u => addresses.Contains(u.Address))).ToList())
                    {
                        // A family is used only when at least one given address belongs to it; an
                        // empty list enables neither.
                        UseIpv4 = addresses.Any(a => a.AddressFamily == AddressFamily.InterNetwork),
                        UseIpv6 = addresses.Any(a => a.AddressFamily == AddressFamily.InterNetworkV6),
                    };
                    m_serviceDiscovery = new ServiceDiscovery(m_mdns);
                    // Handlers are attached before Start so that answers arriving right after the
                    // start reach them.
                    m_serviceDiscovery.ServiceInstanceDiscovered += OnServiceInstanceDiscovered;
                    m_serviceDiscovery.ServiceInstanceShutdown += OnServiceInstanceShutdown;
                    m_mdns.Start();
                    Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Debug, "MdnsDiscovery.Initialize looking for " + m_serviceType + " on " + string.Join(",", addresses));
                }
                catch (Exception ex) when (ex is SocketException || ex is NetworkInformationException)
                {
                    // Only socket and network-information failures are caught. Initialization
                    // still goes on, and a later query that fails is logged by OnQueryTimer.
                    Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Error, "MdnsDiscovery.Initialize failed: " + ex.Message);
                }

                // First tick after FirstQueryDelay (5 s by default), then one every QueryInterval
                // (60 s by default). Changing these properties later does not affect this timer.
                m_queryTimer = new Timer(OnQueryTimer, null, FirstQueryDelay, QueryInterval);
                m_bInitialized = true;
            }
        }

        /// <summary>
        /// Stops the discovery and forgets the instances (without ServiceLost).
        /// </summary>
        public void Shutdown()
        {
            lock (m_locker)
            {
                // Cleared first, so a tick or callback that takes the lock afterwards returns
                // without acting.
                m_bInitialized = false;
                m_bQuerySent = false;

                // Disposing the timer does not wait for a tick that is already running; such a
                // tick finds m_bInitialized false once it gets the lock.
                m_queryTimer?.Dispose();
                m_queryTimer = null;

                if (m_serviceDiscovery != null)
                {
                    m_serviceDiscovery.ServiceInstanceDiscovered -= OnServiceInstanceDiscovered;
                    m_serviceDiscovery.ServiceInstanceShutdown -= OnServiceInstanceShutdown;
                    m_serviceDiscovery.Dispose();
                    m_serviceDiscovery = null;
                }

                if (m_mdns != null)
                {
                    m_mdns.Stop();
                    m_mdns.Dispose();
                    m_mdns = null;
                }

                // Known instances are dropped without ServiceLost, so an owner keeping its own
                // list must clear it itself.
                m_instances.Clear();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Shutdown();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Per tick: removes stale instances, sends the next PTR query, then reports the removed
        /// ones.
        /// </summary>
        private void OnQueryTimer(object? state)
        {
            try
            {
                List<string> lost = new();
                lock (m_locker)
                {
                    if (!m_bInitialized)
                    {
                        return;
                    }

                    // ToList copies the matches so entries can be removed during the loop.
                    // Example: with a 120 s TTL, an instance last heard at 0 s is kept at the 60 s
                    // tick and removed at the first tick after 120 s.
                    foreach (var instance in m_instances.Where(i => i.Value.Expires < DateTime.UtcNow).ToList())
                    {
                        m_instances.Remove(instance.Key);
                        lost.Add(instance.Key);
                    }

                    // With no multicast service nothing is sent, but the flag is still set.
                    m_mdns?.SendQuery(m_serviceType, DnsClass.IN, DnsType.PTR);
                    m_bQuerySent = true;
                }

                // ServiceLost is raised outside the lock, so handlers can call back into this
                // object.
                foreach (string name in lost)
                {
                    Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Info, "MdnsDiscovery instance " + name + " expired");
                    ServiceLost?.Invoke(this, new MdnsDeviceLostEventArgs(name));
                }
            }
            catch (Exception ex)
            {
                // A failing tick is logged as a warning; the timer keeps running.
                Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Warn, "MdnsDiscovery query failed: " + ex.Message);
            }
        }

        private void OnServiceInstanceDiscovered(object? sender, ServiceInstanceDiscoveryEventArgs e)
        {
            try
            {
                DomainName instanceName = e.ServiceInstanceName;
                // Names of another type, or with more or fewer labels than one instance label, are
                // ignored.
                if (m_serviceType == null || !IsInstanceOfServiceType(instanceName))
                {
                    return;
                }

                // The first label serves as unique id, display name and dictionary key.
                string name = instanceName.Labels[0];
                List<ResourceRecord> records = e.Message.Answers.Concat(e.Message.AdditionalRecords).ToList();

                // Uses the largest TTL among the PTR records pointing at this instance; with none,
                // the library's default TTL is used.
                TimeSpan ttl = records.OfType<PTRRecord>().Where(p => p.DomainName == instanceName).Select(p => p.TTL).DefaultIfEmpty(ResourceRecord.DefaultTTL).Max();

                // Falls back to the sender's address. An address record for the SRV target
                // replaces it when one is present, with IPv4 preferred over IPv6.
                string ipAddress = e.RemoteEndPoint?.Address.ToString() ?? string.Empty;
                SRVRecord? service = records.OfType<SRVRecord>().FirstOrDefault(s => s.Name == instanceName);
                if (service != null)
                {
                    AddressRecord? address = records.OfType<AddressRecord>()
                                                    .Where(a => a.Name == service.Target)
                                                    .OrderBy(a => a.Address.AddressFamily == AddressFamily.InterNetwork ? 0 : 1)
                                                    .FirstOrDefault();
                    if (address != null)
                    {
                        ipAddress = address.Address.ToString();
                    }
                }

                var found = new MdnsDeviceDiscoveredEventArgs(name, name, ipAddress);
                bool isNewOrChanged;
                lock (m_locker)
                {
                    // Before the first query, or after Shutdown, a result is dropped rather than
                    // stored, so an early announcement is picked up from the first query's answer.
                    if (!m_bInitialized || !m_bQuerySent)
                    {
                        return;
                    }
                    if (m_instances.TryGetValue(name, out KnownInstance? known))
                    {
                        // A repeated answer always refreshes the expiry but is reported again only
                        // when its args differ; with the same name, only the address can differ.
                        isNewOrChanged = !known.Instance.Equals(found);
                        known.Instance = found;
                        known.Expires = DateTime.UtcNow + ttl;
                    }
                    else
                    {
                        m_instances.Add(name, new KnownInstance(found, DateTime.UtcNow + ttl));
                        isNewOrChanged = true;
                    }
                }

                if (isNewOrChanged)
                {
                    Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Info, "MdnsDiscovery found " + name + " at " + ipAddress);
                    ServiceFound?.Invoke(this, found);
                }
            }
            catch (Exception ex)
            {
                Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Error, "MdnsDiscovery.OnServiceInstanceDiscovered failed: " + ex.Message);
            }
        }

        private void OnServiceInstanceShutdown(object? sender, ServiceInstanceShutdownEventArgs e)
        {
            try
            {
                if (m_serviceType == null || !IsInstanceOfServiceType(e.ServiceInstanceName))
                {
                    return;
                }

                string name = e.ServiceInstanceName.Labels[0];
                bool wasKnown;
                lock (m_locker)
                {
                    // Only a stored instance, and only while initialized, yields ServiceLost; a
                    // goodbye for an unknown name is ignored.
                    wasKnown = m_bInitialized && m_instances.Remove(name);
                }

                if (wasKnown)
                {
                    Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Info, "MdnsDiscovery " + name + " said goodbye");
                    ServiceLost?.Invoke(this, new MdnsDeviceLostEventArgs(name));
                }
            }
            catch (Exception ex)
            {
                Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Error, "MdnsDiscovery.OnServiceInstanceShutdown failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Whether the name is "instance.&lt;service type&gt;".
        /// </summary>
        private bool IsInstanceOfServiceType(DomainName instanceName)
        {
            // Example: with service type _praoip._tcp.local (3 labels), dev1._praoip._tcp.local (4
            // labels) is accepted, while a.b._praoip._tcp.local (5 labels) is not. Callers have
            // checked m_serviceType for null.
            return instanceName.Labels.Count == m_serviceType!.Labels.Count + 1 && instanceName.IsSubdomainOf(m_serviceType);
        }

        private void Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum level, string text)
        {
            try
            {
                // Handlers run synchronously on the logging thread, sometimes while the lock is
                // held, as in Initialize.
                LoggingChanged?.Invoke(this, new DeviceDiscoveryLoggingEventArgs(level, text));
            }
            catch (Exception)
            {
                // a failing logger must not stop the discovery
            }
        }

        #endregion
    }
}
