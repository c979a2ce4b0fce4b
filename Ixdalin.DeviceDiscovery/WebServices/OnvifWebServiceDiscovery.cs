/*
 * Finds ONVIF video transmitters on local IPv4 networks over WS-Discovery and keeps a table of
 * them keyed by endpoint id. Initialize opens one probe socket per local address and one shared
 * listener on port 3702, starts a receive loop on each socket, and starts a timer. Each timer tick
 * drops stale devices and multicasts a Probe. The receive loops parse each datagram and pass
 * ProbeMatch and Hello entries to HandleDevice and Bye to HandleBye. All shared state sits behind
 * one lock, and events and log calls are raised outside it from timer and socket threads.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Ixdalin.DeviceDiscovery.WebServices
{
    /// <summary>
    /// WS-Discovery (the 2005/04 version that ONVIF uses) client for ONVIF NetworkVideoTransmitters over UDP multicast
    /// 239.255.255.250:3702 on the given local addresses: it sends a Probe on each address (the first one shortly after
    /// Initialize, then one every probe interval), takes the ProbeMatches that come back to it, and listens on port 3702
    /// for the devices' Hello and Bye. A device is discovered when it is first seen or its data change, and lost when it
    /// says Bye or has not answered for some probe intervals. Nothing is reported before the first Probe has gone out (a
    /// Hello before it is left to the Probe's answer), so that a caller may drop what it holds from an earlier run until then.
    /// </summary>
    public class OnvifWebServiceDiscovery : IDisposable
    {
        #region Constants

        /// <summary>
        /// The listener binds this port, and every Probe is sent to it on the multicast group;
        /// answers to a Probe come back to the probe socket's own port instead.
        /// </summary>
        private const int WS_DISCOVERY_PORT = 3702;
        private const int MAX_DATAGRAM_SIZE = 65535;

        private const string SOAP_ENVELOPE_NAMESPACE = "http://www.w3.org/2003/05/soap-envelope";
        private const string ADDRESSING_NAMESPACE = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
        private const string DISCOVERY_NAMESPACE = "http://schemas.xmlsoap.org/ws/2005/04/discovery";
        private const string ONVIF_NETWORK_NAMESPACE = "http://www.onvif.org/ver10/network/wsdl";
        private const string ONVIF_DEVICE_TYPE = "NetworkVideoTransmitter";
        private const string ONVIF_SCOPE_PREFIX = "onvif://www.onvif.org/";
        private const string UUID_PREFIX = "urn:uuid:";

        private static readonly IPAddress s_multicastAddress = IPAddress.Parse("239.255.255.250");

        #endregion

        #region Private Data

        /// <summary>
        /// Guards the device table, the probe socket list and both flags, which the timer callback,
        /// the receive loops and the public methods all touch from different threads.
        /// </summary>
        private readonly object m_locker = new object();
        private readonly List<UdpClient> m_probeClients = new();
        /// <summary>
        /// Keyed by UniqueId, the endpoint address without urn:uuid:. An entry exists for a device
        /// that DeviceDiscovered has reported and DeviceLost has not yet removed; Shutdown clears
        /// the table without raising DeviceLost.
        /// </summary>
        private readonly Dictionary<string, KnownDevice> m_devices = new();
        private UdpClient? m_listener;
        private Timer? m_probeTimer;
        private CancellationTokenSource? m_cancellation;
        private bool m_bInitialized = false;
        /// <summary>
        /// Set by the first timer tick and cleared by Shutdown; until it is set, HandleDevice drops
        /// every ProbeMatch and Hello.
        /// </summary>
        private bool m_bProbeSent = false;

        /// <summary>
        /// Pairs the last reported data with the UTC time of the latest answer, which the timer
        /// compares against the lost threshold.
        /// </summary>
        private sealed class KnownDevice
        {
            public KnownDevice(OnvifDeviceDiscoveredEventArgs device, DateTime lastSeen)
            {
                Device = device;
                LastSeen = lastSeen;
            }

            public OnvifDeviceDiscoveredEventArgs Device { get; set; }

            public DateTime LastSeen { get; set; }
        }

        #endregion

        #region Events

        /// <summary>
        /// All three events are raised outside the lock on thread-pool threads (timer ticks and
        /// receive loops), so handlers may run concurrently and may call back into this object
        /// without deadlocking.
        /// </summary>
        public event EventHandler<DeviceDiscoveryLoggingEventArgs>? LoggingChanged;

        public event EventHandler<OnvifDeviceDiscoveredEventArgs>? DeviceDiscovered;

        public event EventHandler<OnvifDeviceLostEventArgs>? DeviceLost;

        #endregion

        #region Timing

        /// <summary>Time from Initialize to the first Probe.</summary>
        internal TimeSpan FirstProbeDelay { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>Time between two Probes.</summary>
        internal TimeSpan ProbeInterval { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>Probe intervals without an answer after which a device is lost.</summary>
        internal int MissedProbesUntilLost { get; set; } = 3;

        #endregion

        #region Public methods

        /// <summary>
        /// Starts the discovery on the given local addresses (IPv4; others are skipped): a probe socket on each, and the
        /// listener for Hello and Bye on port 3702 joined to the multicast group on each. Sockets are made on the calling thread.
        /// </summary>
        public void Initialize(List<IPAddress> localAddresses)
        {
            if (localAddresses == null)
            {
                throw new ArgumentNullException(nameof(localAddresses));
            }

            lock (m_locker)
            {
                // A second Initialize before Shutdown is ignored, even when it is given other
                // addresses.
                if (m_bInitialized)
                {
                    return;
                }

                // One token source is shared by every receive loop started here, so a single
                // Cancel in Shutdown ends them all.
                m_cancellation = new CancellationTokenSource();
                CancellationToken cancel = m_cancellation.Token;

                try
                {
                    m_listener = new UdpClient(AddressFamily.InterNetwork);
                    // ReuseAddress is set before Bind so the bind can succeed when another socket
                    // on the host already uses port 3702. If the bind still fails, only Hello and
                    // Bye are lost, and probing goes on below with m_listener null.
                    m_listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    m_listener.Client.Bind(new IPEndPoint(IPAddress.Any, WS_DISCOVERY_PORT));
                }
                catch (SocketException ex)
                {
                    Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Warn, "OnvifWebServiceDiscovery.Initialize cannot listen on port " + WS_DISCOVERY_PORT + " (no Hello/Bye): " + ex.Message);
                    m_listener?.Dispose();
                    m_listener = null;
                }

                // Non-IPv4 addresses are filtered out and duplicates removed, so each address gets
                // at most one probe socket and one group membership. A SocketException on one
                // address skips only that address.
                foreach (IPAddress localAddress in localAddresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork).Distinct())
                {
                    try
                    {
                        // Joins the group on this interface so the single listener hears Hello and
                        // Bye arriving on every given network.
                        m_listener?.JoinMulticastGroup(s_multicastAddress, localAddress);

                        // Port 0 lets the system pick a free port. Devices send their ProbeMatches
                        // back to that port, which is why a receive loop runs on each probe socket
                        // too.
                        var probeClient = new UdpClient(new IPEndPoint(localAddress, 0));
                        probeClient.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, localAddress.GetAddressBytes());
                        // The interface option makes the Probe leave through this address, and a
                        // time-to-live of 1 keeps it on the directly attached network.
                        probeClient.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 1);
                        m_probeClients.Add(probeClient);
                        // The task is not awaited; the loop ends on cancellation or disposal and
                        // logs its own failures.
                        _ = ReceiveAsync(probeClient, cancel);
                        Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Debug, "OnvifWebServiceDiscovery.Initialize probing on " + localAddress);
                    }
                    catch (SocketException ex)
                    {
                        Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Error, "OnvifWebServiceDiscovery.Initialize cannot use " + localAddress + ": " + ex.Message);
                    }
                }

                if (m_listener != null)
                {
                    _ = ReceiveAsync(m_listener, cancel);
                }

                // Probes start after FirstProbeDelay (5 s by default) and repeat every
                // ProbeInterval (30 s). A tick that fires while this lock is still held waits for
                // it and then finds m_bInitialized true.
                m_probeTimer = new Timer(OnProbeTimer, null, FirstProbeDelay, ProbeInterval);
                m_bInitialized = true;
            }
        }

        /// <summary>
        /// Stops probing and listening and forgets the devices (without DeviceLost).
        /// </summary>
        public void Shutdown()
        {
            lock (m_locker)
            {
                // The flags are cleared first, under the lock, so a HandleDevice or HandleBye that
                // takes the lock afterwards drops its message instead of refilling the table.
                m_bInitialized = false;
                m_bProbeSent = false;

                m_probeTimer?.Dispose();
                m_probeTimer = null;

                // Cancel comes before the sockets are disposed, so a receive loop that wakes with
                // an error already finds the token cancelled.
                m_cancellation?.Cancel();
                m_cancellation?.Dispose();
                m_cancellation = null;

                foreach (UdpClient client in m_probeClients)
                {
                    client.Dispose();
                }
                m_probeClients.Clear();

                m_listener?.Dispose();
                m_listener = null;

                // Each step tolerates null and an empty list, so Shutdown is harmless before
                // Initialize or when called twice, and Initialize may start again afterwards.
                m_devices.Clear();
            }
        }

        /// <summary>
        /// Only the disposing path does work, by calling Shutdown; derived classes may override
        /// this to release their own resources.
        /// </summary>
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
        /// Runs on a thread-pool thread at each tick. Under the lock it removes stale devices,
        /// copies the socket list and marks that a Probe is going out; it then raises DeviceLost
        /// and sends outside the lock.
        /// </summary>
        private void OnProbeTimer(object? state)
        {
            try
            {
                List<string> lost = new();
                List<UdpClient> clients;
                lock (m_locker)
                {
                    if (!m_bInitialized)
                    {
                        return;
                    }

                    // With the defaults, a device is lost once it has gone 30 s × 3 = 90 s without
                    // a ProbeMatch or Hello. One last seen 95 s ago is removed; one seen 80 s ago
                    // stays.
                    DateTime oldest = DateTime.UtcNow - TimeSpan.FromTicks(ProbeInterval.Ticks * MissedProbesUntilLost);
                    foreach (var device in m_devices.Where(d => d.Value.LastSeen < oldest).ToList())
                    {
                        m_devices.Remove(device.Key);
                        lost.Add(device.Key);
                    }
                    // The list is copied because Shutdown may clear it while the sends below run.
                    // A socket disposed in the meantime throws ObjectDisposedException, which is
                    // caught per socket.
                    clients = new List<UdpClient>(m_probeClients);
                    // Set before the sends, so ProbeMatches answering this first Probe are already
                    // accepted by HandleDevice.
                    m_bProbeSent = true;
                }

                foreach (string id in lost)
                {
                    Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Info, "OnvifWebServiceDiscovery device " + id + " stopped answering");
                    DeviceLost?.Invoke(this, new OnvifDeviceLostEventArgs(id));
                }

                // One Probe, with one fresh MessageID, is built per tick and sent on every probe
                // socket.
                byte[] probe = Encoding.UTF8.GetBytes(CreateProbe());
                IPEndPoint target = new IPEndPoint(s_multicastAddress, WS_DISCOVERY_PORT);
                foreach (UdpClient client in clients)
                {
                    try
                    {
                        client.Send(probe, probe.Length, target);
                    }
                    catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                    {
                        Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Warn, "OnvifWebServiceDiscovery probe failed: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from a DeviceLost handler ends up here and skips this tick's Probe;
                // catching it keeps the exception off the timer's thread-pool thread, where it
                // would end the process.
                Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Error, "OnvifWebServiceDiscovery.OnProbeTimer unhandled exception " + ex.Message);
            }
        }

        /// <summary>
        /// Runs one loop per socket. Cancellation or disposal ends it; other socket errors are
        /// logged and the receive is retried. A datagram that cannot be handled is logged without
        /// stopping the loop.
        /// </summary>
        private async Task ReceiveAsync(UdpClient client, CancellationToken cancel)
        {
            while (!cancel.IsCancellationRequested)
            {
                UdpReceiveResult received;
                try
                {
                    received = await client.ReceiveAsync(cancel).ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is OperationCanceledException || ex is ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException ex)
                {
                    // Disposing a socket during Shutdown can surface as a SocketException; the
                    // token check tells that case apart from a real error.
                    if (cancel.IsCancellationRequested)
                    {
                        return;
                    }
                    Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Warn, "OnvifWebServiceDiscovery receive failed: " + ex.Message);
                    continue;
                }

                try
                {
                    HandleMessage(received.Buffer, received.RemoteEndPoint);
                }
                catch (Exception ex)
                {
                    Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Error, "OnvifWebServiceDiscovery message from " + received.RemoteEndPoint + " not handled: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs on the receive loop's thread for every datagram on any socket, so Hello, Bye and
        /// ProbeMatches are handled alike whichever socket they arrive on.
        /// </summary>
        private void HandleMessage(byte[] datagram, IPEndPoint sender)
        {
            XElement? body;
            try
            {
                // Decodes the datagram as UTF-8 and looks for the SOAP 1.2 Body under the root; a
                // document without such a Body yields null and is dropped below.
                body = XDocument.Parse(Encoding.UTF8.GetString(datagram)).Root?.Element(XName.Get("Body", SOAP_ENVELOPE_NAMESPACE));
            }
            catch (XmlException)
            {
                Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Debug, "OnvifWebServiceDiscovery ignores a datagram that is no XML from " + sender);
                return;
            }

            // Only the first element in the Body counts, and only if it is in the 2005/04
            // discovery namespace. Messages of other WS-Discovery versions end here, and other
            // actions, such as Probes from other clients, fall through the switch.
            XElement? message = body?.Elements().FirstOrDefault();
            if (message == null || message.Name.NamespaceName != DISCOVERY_NAMESPACE)
            {
                return;
            }

            switch (message.Name.LocalName)
            {
                case "ProbeMatches":
                    // A ProbeMatches may list several devices, and each is handled separately.
                    foreach (XElement match in message.Elements(XName.Get("ProbeMatch", DISCOVERY_NAMESPACE)))
                    {
                        HandleDevice(match);
                    }
                    break;

                case "Hello":
                    HandleDevice(message);
                    break;

                case "Bye":
                    HandleBye(message);
                    break;
            }
        }

        /// <summary>
        /// Parses a ProbeMatch or Hello completely before taking the lock, so the lock covers only
        /// the table lookup and update.
        /// </summary>
        private void HandleDevice(XElement device)
        {
            string uniqueId = GetUniqueId(device);
            string types = device.Element(XName.Get("Types", DISCOVERY_NAMESPACE))?.Value ?? string.Empty;
            // A device without an endpoint id, or whose Types do not name the ONVIF transmitter,
            // is ignored; the id is the table key, so it cannot be empty.
            if (string.IsNullOrEmpty(uniqueId) || !HasOnvifType(device, types))
            {
                return;
            }

            List<string> addresses = SplitList(device.Element(XName.Get("XAddrs", DISCOVERY_NAMESPACE))?.Value);
            if (addresses.Count == 0)
            {
                // A Hello/ProbeMatch without addresses would need a Resolve; the device answers the next Probe with them.
                return;
            }

            string hostname = string.Empty;
            if (Uri.TryCreate(addresses[0], UriKind.Absolute, out Uri? firstAddress))
            {
                hostname = firstAddress.Host;
            }

            string manufacturer = string.Empty;
            string hardware = string.Empty;
            string macAddress = string.Empty;
            foreach (string scope in SplitList(device.Element(XName.Get("Scopes", DISCOVERY_NAMESPACE))?.Value))
            {
                if (!scope.StartsWith(ONVIF_SCOPE_PREFIX, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string[] parts = scope.Substring(ONVIF_SCOPE_PREFIX.Length).Split('/', 2);
                if (parts.Length != 2)
                {
                    continue;
                }
                string value = Uri.UnescapeDataString(parts[1]);
                // Keys match case-insensitively, so .../MAC/... fills macAddress. When a key
                // appears more than once the last scope wins, and unknown keys are ignored.
                switch (parts[0].ToLowerInvariant())
                {
                    case "name":
                        manufacturer = value;
                        break;
                    case "hardware":
                        hardware = value;
                        break;
                    case "mac":
                        macAddress = value;
                        break;
                }
            }

            var discovered = new OnvifDeviceDiscoveredEventArgs(hostname, uniqueId, addresses, manufacturer, hardware, macAddress);
            bool isNewOrChanged;
            lock (m_locker)
            {
                // Drops answers until the first Probe has gone out, and after Shutdown.
                if (!m_bInitialized || !m_bProbeSent)
                {
                    return;
                }
                if (m_devices.TryGetValue(uniqueId, out KnownDevice? known))
                {
                    // Equals compares all six values, with addresses in order. LastSeen is
                    // refreshed either way, so a device that keeps answering stays known without
                    // raising DeviceDiscovered again.
                    isNewOrChanged = !known.Device.Equals(discovered);
                    known.Device = discovered;
                    known.LastSeen = DateTime.UtcNow;
                }
                else
                {
                    m_devices.Add(uniqueId, new KnownDevice(discovered, DateTime.UtcNow));
                    isNewOrChanged = true;
                }
            }

            // The event gets the same object that is stored in the table.
            if (isNewOrChanged)
            {
                Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Info, "OnvifWebServiceDiscovery device " + uniqueId + " at " + string.Join(' ', addresses));
                DeviceDiscovered?.Invoke(this, discovered);
            }
        }

        /// <summary>
        /// A Bye is applied even before the first Probe. It only removes a device that is in the
        /// table, and raises DeviceLost only in that case.
        /// </summary>
        private void HandleBye(XElement bye)
        {
            string uniqueId = GetUniqueId(bye);
            bool wasKnown;
            lock (m_locker)
            {
                wasKnown = m_bInitialized && m_devices.Remove(uniqueId);
            }

            if (wasKnown)
            {
                Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Info, "OnvifWebServiceDiscovery device " + uniqueId + " said Bye");
                DeviceLost?.Invoke(this, new OnvifDeviceLostEventArgs(uniqueId));
            }
        }

        /// <summary>
        /// Takes the trimmed EndpointReference Address and removes a leading urn:uuid: in any
        /// letter case; for example, urn:uuid:abc-1 gives abc-1. Other forms are kept whole, and a
        /// missing address gives an empty string.
        /// </summary>
        private static string GetUniqueId(XElement device)
        {
            string address = device.Element(XName.Get("EndpointReference", ADDRESSING_NAMESPACE))?
                                   .Element(XName.Get("Address", ADDRESSING_NAMESPACE))?.Value.Trim() ?? string.Empty;
            return address.StartsWith(UUID_PREFIX, StringComparison.OrdinalIgnoreCase) ? address.Substring(UUID_PREFIX.Length) : address;
        }

        /// <summary>
        /// Whether the Types name the ONVIF NetworkVideoTransmitter (qualified names are resolved in the element's scope).
        /// A ProbeMatch without Types answers our Probe for that type and counts as one.
        /// </summary>
        private static bool HasOnvifType(XElement device, string types)
        {
            // Without Types, a ProbeMatch is taken as an answer to the NetworkVideoTransmitter
            // Probe, while a Hello is not accepted.
            if (string.IsNullOrWhiteSpace(types))
            {
                return device.Name.LocalName == "ProbeMatch";
            }
            foreach (string type in SplitList(types))
            {
                // For dn:NetworkVideoTransmitter, the prefix dn is looked up among the namespace
                // declarations in scope at the element. The type counts if the prefix maps to the
                // ONVIF network namespace or is not declared at all. An unprefixed name counts
                // only when the element's default namespace is the ONVIF one.
                string[] parts = type.Split(':', 2);
                string localName = parts.Length == 2 ? parts[1] : parts[0];
                if (localName != ONVIF_DEVICE_TYPE)
                {
                    continue;
                }
                XNamespace? ns = parts.Length == 2 ? device.GetNamespaceOfPrefix(parts[0]) : device.GetDefaultNamespace();
                if (ns == null || ns.NamespaceName == ONVIF_NETWORK_NAMESPACE)
                {
                    return true;
                }
            }
            return false;
        }

        private static List<string> SplitList(string? value)
        {
            // Splits a whitespace-separated list, as used by Types, Scopes and XAddrs; null or
            // blank input gives an empty list.
            return (value ?? string.Empty).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private static string CreateProbe()
        {
            // {2} is used twice, for the namespace and for the Action. A fresh Guid per call gives
            // each Probe its own MessageID, and the anonymous ReplyTo has devices answer the
            // sending socket. Types limits answers to NetworkVideoTransmitters in the ONVIF
            // network namespace.
            return string.Format(CultureInfo.InvariantCulture,
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<s:Envelope xmlns:s=\"{0}\" xmlns:a=\"{1}\" xmlns:d=\"{2}\" xmlns:dn=\"{3}\">" +
                "<s:Header>" +
                "<a:Action s:mustUnderstand=\"1\">{2}/Probe</a:Action>" +
                "<a:MessageID>uuid:{4}</a:MessageID>" +
                "<a:ReplyTo><a:Address>{1}/role/anonymous</a:Address></a:ReplyTo>" +
                "<a:To s:mustUnderstand=\"1\">urn:schemas-xmlsoap-org:ws:2005:04:discovery</a:To>" +
                "</s:Header>" +
                "<s:Body><d:Probe><d:Types>dn:{5}</d:Types></d:Probe></s:Body>" +
                "</s:Envelope>",
                SOAP_ENVELOPE_NAMESPACE, ADDRESSING_NAMESPACE, DISCOVERY_NAMESPACE, ONVIF_NETWORK_NAMESPACE, Guid.NewGuid(), ONVIF_DEVICE_TYPE);
        }

        /// <summary>
        /// All log output passes through here, and it may be called from the timer and several
        /// receive loops at once.
        /// </summary>
        private void Log(DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum level, string text)
        {
            try
            {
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
