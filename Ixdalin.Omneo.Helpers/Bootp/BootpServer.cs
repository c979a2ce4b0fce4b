/*
 * Hands out IPv4 addresses to BOOTP and DHCP clients from a private or link-local pool derived
 * from the server's own address. Initialize opens a UDP socket on the server port and starts two
 * threads. The listener thread receives each request, picks an address, broadcasts a reply to the
 * client port and queues an event; the notification thread dequeues those events and raises
 * BootRequest, so handlers run apart from the network loop. Leases are kept per hardware address
 * with a stopwatch timestamp and are dropped after maxLeaseTime seconds without a renewing
 * request. Teardown, which Dispose also runs, stops both threads.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Linq;

namespace Ixdalin.Omneo.Helpers.Bootp
{
    public class BootpServer : BaseClass
    {
        #region Nested types

        /// <summary>
        /// One lease: the address given out, plus the stopwatch milliseconds of its owner's last
        /// request. A repeat request refreshes the timestamp.
        /// </summary>
        private class AssignmentData
        {
            private IPAddress m_ipAddress;
            private long m_timestamp;

            public AssignmentData(IPAddress ipAddress, long timestamp)
            {
                m_ipAddress = ipAddress;
                m_timestamp = timestamp;
            }

            public IPAddress IPAddress
            {
                get { return m_ipAddress; }
            }

            public long Timestamp
            {
                get { return m_timestamp; }
                set { m_timestamp = value; }
            }
        }

        #endregion Nested types
    
        #region Constants

        /// <summary>
        /// Sent as the boot file name in every reply.
        /// </summary>
        private const string BOOT_FILE_NAME = "boot.img";

        // Use the default port for bootp server.
        private const int DEFAULTBOOTPSERVERPORT = 67;
        // Use the default port for bootp client.
        private const int DEFAULTBOOTPCLIENTPORT = 68;
        // Use a timeout of 3s when waiting for threads to join after closing the sockets & stuff.
        private const int THREADJOINTIMEOUT = 3000;        

        #endregion Constants

        #region Class members

        /// <summary>
        /// Lease length in seconds. It also serves as the socket receive timeout, so the expiry
        /// sweep runs at least that often even without traffic.
        /// </summary>
        private int m_maxLeaseTime;
        private IPAddress m_ipAddress;
        private int m_serverPort;
        private int m_clientPort;
        private UdpClient m_server;
        private bool m_done;
        private Thread m_listenThread;
        /// <summary>
        /// First address of the pool, computed once in the constructor from the server's first
        /// octet.
        /// </summary>
        private byte[] m_baseClientAddress;
        /// <summary>
        /// The next pool offset GetFreeAddress will try. It persists across calls, so each search
        /// resumes after the last address given out and wraps back to 0.
        /// </summary>
        private int m_currentClientAddressOffset;
        /// <summary>
        /// Number of offsets in the pool, which is 2 to the power of the free host bits, for
        /// example 256 for a server in 169.
        /// </summary>
        private int m_maximumClientAddressOffset;
        /// <summary>
        /// Keyed by the client's hardware address, so each client holds at most one lease. Only the
        /// listener thread reads or writes it, directly or through the helpers it calls.
        /// </summary>
        private Dictionary<PhysicalAddress, AssignmentData> m_assignedAddresses = new Dictionary<PhysicalAddress,AssignmentData>();

        /// <summary>
        /// Carries events from the listener thread to the notification thread. Teardown closes it
        /// to release the notification thread from its wait.
        /// </summary>
        private BlockingQueue<BootpRequestEventArgs> m_notificationQueue;
        private Thread m_notificationThread;

        /// <summary>
        /// Clock for lease timestamps. It is started in Initialize.
        /// </summary>
        private Stopwatch m_timer;        

        #endregion Class members
        
        #region Events

        /// <summary>
        /// Raised on the notification thread once for every request received, whether or not an
        /// address was assigned.
        /// </summary>
        public event EventHandler<BootpRequestEventArgs> BootRequest;

        #endregion Events

        #region Constructors

        public BootpServer(int maxLeaseTime, IPAddress ipAddress) : this(maxLeaseTime, ipAddress, DEFAULTBOOTPSERVERPORT, DEFAULTBOOTPCLIENTPORT)
        {            
        }

        /// <summary>
        /// Rejects a non-positive lease time and a null or non-IPv4 server address. The pool is
        /// derived here, but no socket is opened until Initialize.
        /// </summary>
        public BootpServer(int maxLeaseTime, IPAddress ipAddress, int serverPort, int clientPort)
        {
            if (maxLeaseTime <= 0)
            {
                throw new ArgumentOutOfRangeException("maxLeaseTime", "The value should be larger than 0");
            }
            if (ipAddress == null)
            {
                throw new ArgumentNullException("ipAddress");
            }
            if (ipAddress.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentOutOfRangeException("ipAddress", "Only address family InterNetwork supported");
            }
            m_maxLeaseTime = maxLeaseTime;
            m_ipAddress = ipAddress;
            m_serverPort = serverPort;
            m_clientPort = clientPort;

            this.DetermineBaseClientAddress();
        }
        #endregion Constructors

        #region Instance methods (protected)

        /// <summary>
        /// Teardown runs only on an explicit dispose of an object not yet disposed. The base
        /// disposal runs in every case, even if Teardown throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!this.Disposed)
                {
                    if (disposing)
                    {
                        this.Teardown();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion Instance methods (protected)

        #region Instance methods (public)

        /// <summary>
        /// Must run before the server answers anything. Each call opens a new socket on the server
        /// port and starts two new threads, so Teardown has to come in between repeated calls.
        /// </summary>
        public void Initialize()
        {
            m_timer = new Stopwatch();
            m_timer.Start();

            // If there is no server object yet (not restart from DHCP, create a new queue).
            if (m_server == null)
            {
                m_notificationQueue = new BlockingQueue<BootpRequestEventArgs>();                
            }

            // Create the UDP listener on any address (a socket bound to the server address gets no broadcast requests on Linux),
            // tied to the interface that holds the server address.
            IPEndPoint serverEndpoint = new IPEndPoint(IPAddress.Any, m_serverPort);
            // Server socket - TUDP - for bootp messages.
            m_server = new UdpClient(AddressFamily.InterNetwork);
            // Finds the interface whose unicast addresses include the server address. When no
            // interface holds it, the result is null and the socket is not tied to any interface.
            NetworkInterface serverInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(i => i.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(m_ipAddress)));
            // The device binding has to be set before Bind. The interface name is passed as a
            // null-terminated ASCII string.
            if (serverInterface != null && OperatingSystem.IsLinux())
            {
                // SOL_SOCKET, SO_BINDTODEVICE
                m_server.Client.SetRawSocketOption(1, 25, System.Text.Encoding.ASCII.GetBytes(serverInterface.Name + "\0"));
            }
            // Bound to the wildcard address, so broadcast requests from clients that have no
            // address yet are still received.
            m_server.Client.Bind(serverEndpoint);
            // Use lease time to read with timeout.
            m_server.Client.ReceiveTimeout = m_maxLeaseTime * 1000;
            // Enable broadcast.
            m_server.EnableBroadcast = true;

            // Start thread that will listen for bootp messages.
            m_listenThread = new Thread(Listener);
            m_listenThread.Name = "BootpServerListenThread";
            m_listenThread.Start();

            // Start thread for notifications.
            m_notificationThread = new Thread(RunNotifications);
            m_notificationThread.Name = "BootpServerNotificationThread";
            m_notificationThread.Start();
        }

        /// <summary>
        /// The order matters. Setting m_done first makes both loops stop after their current pass.
        /// Closing the socket makes the listener's blocking Receive end in an exception it catches,
        /// and closing the queue lets the notification thread leave Dequeue. Each thread then gets
        /// 3 seconds to end before an abort is tried; on runtimes without Thread.Abort the
        /// PlatformNotSupportedException is ignored and the thread is left to finish. The socket
        /// and queue fields end up null, so a later Initialize builds fresh ones.
        /// </summary>
        public void Teardown()
        {
            // Indicate that we're done.
            m_done = true;

            // Dispose network stuff.
            if (m_server != null)
            {
                m_server.Close();
                m_server = null;
            }
            
            if (m_notificationQueue != null)
            {
                m_notificationQueue.Close();
            }

            // Wait for (and kill?) the threads to end.
            if (m_notificationThread != null)
            {
                if (!m_notificationThread.Join(THREADJOINTIMEOUT))
                {
                    try
                    {
                        m_notificationThread.Abort();
                    }
                    catch (PlatformNotSupportedException)
                    {
                        // Thread abort is not available on this runtime.
                    }
                }
                m_notificationThread = null;
            }
            if (m_listenThread != null)
            {
                if (!m_listenThread.Join(THREADJOINTIMEOUT))
                {
                    try
                    {
                        m_listenThread.Abort();
                    }
                    catch (PlatformNotSupportedException)
                    {
                        // Thread abort is not available on this runtime.
                    }
                }
                m_listenThread = null;
            }

            // Clean-up notification stuff.
            m_notificationQueue = null;

            m_timer.Stop();
        }
        #endregion Instance methods (public)

        #region Instance methods (private)

        /// <summary>
        /// Runs until m_done is set. Each pass blocks in Receive for up to maxLeaseTime seconds,
        /// handles at most one datagram and then sweeps expired leases. A receive timeout surfaces
        /// as a SocketException, is logged, and still leads to the sweep.
        /// </summary>
        private void Listener()
        {
            while (!m_done)
            {
                try
                {
                    // Read data.
                    IPEndPoint remoteEndPoint = null;
                    // Check again if not shut down - can be shut down through the queue.
                    UdpClient server = m_server;
                    // Uses a local copy because Teardown may set m_server to null from another
                    // thread in the middle of a pass.
                    if (server != null)
                    {
                        // Data that Create cannot parse yields null and only a warning, so
                        // malformed packets do not end the loop.
                        BootpMessage msg = BootpMessage.Create(server.Receive(ref remoteEndPoint));
                        if (msg != null)
                        {
                            switch (msg.Type)
                            {
                                case BootpMessage.MessageType.BOOTP_REQUEST:
                                    OmneoHelpersLogger.LogInfo(string.Format(CultureInfo.InvariantCulture, "Received request for hardware address {0}", msg.HardwareAddress));

                                    // At this point we can monitor the status of hardware addresses, TID etc.
                                    BootpVendorOptions vendorOptions = msg.VendorOptions;
                                    BootpDHCPMessageTypeOption requestType = null;
                                    BootpRequestedIPAddressOption requestedAddressType = null;
                                    BootpParameterRequestListOption parameterRequestList = null;
                                    if (vendorOptions != null) 
                                    {
                                        // Keeps the first option of each of the three kinds. Later
                                        // duplicates and all other option kinds are ignored.
                                        foreach (BootpOption option in vendorOptions.Options)
                                        {
                                            if (requestType == null)
                                            {
                                                requestType = option as BootpDHCPMessageTypeOption;
                                            }
                                            if (requestedAddressType == null)
                                            {
                                                requestedAddressType = option as BootpRequestedIPAddressOption;
                                            }
                                            if (parameterRequestList == null) {
                                                parameterRequestList = option as BootpParameterRequestListOption;
                                            }
                                        }
                                    }

                                    // Assign an address to the requesting hardware address.
                                    IPAddress assignedClientAddress = null;
                                    // Chooses an address in this order: the client's existing
                                    // lease (renewing its timestamp), the ciaddr the client
                                    // already uses, a DHCP Request's requested-IP option, then the
                                    // next free pool address. Every choice except the existing
                                    // lease must pass IsAddressFreeAndInRange. When all of them
                                    // fail, no reply is sent and the event reports
                                    // NoMoreAddressesAvailable.
                                    if (m_assignedAddresses.ContainsKey(msg.HardwareAddress))
                                    {                                            
                                        OmneoHelpersLogger.LogInfo(string.Format(CultureInfo.InvariantCulture, "Hardware address {0} found in list of assigned addresses", msg.HardwareAddress));
                                        assignedClientAddress = m_assignedAddresses[msg.HardwareAddress].IPAddress;
                                        m_assignedAddresses[msg.HardwareAddress].Timestamp = m_timer.ElapsedMilliseconds;
                                    }
                                    else if (IsAddressFreeAndInRange(msg.ClientAddress))
                                    {
                                        OmneoHelpersLogger.LogInfo(string.Format(CultureInfo.InvariantCulture, "Client address {0} of {1} free and in range", msg.ClientAddress, msg.HardwareAddress));
                                        assignedClientAddress = msg.ClientAddress;
                                        m_assignedAddresses.Add(msg.HardwareAddress, new AssignmentData(assignedClientAddress, m_timer.ElapsedMilliseconds));
                                    }
                                    else if ((requestType != null) && (requestType.Type == BootpDHCPMessageTypeOption.MessageType.DhcpRequest) 
                                        && (requestedAddressType != null) && IsAddressFreeAndInRange(requestedAddressType.RequestedAddress)) 
                                    {                        
                                        OmneoHelpersLogger.LogInfo(string.Format(CultureInfo.InvariantCulture, "DHCP requested address {0} of {1} free and in range", requestedAddressType.RequestedAddress, msg.HardwareAddress));
                                        assignedClientAddress = requestedAddressType.RequestedAddress;
                                        m_assignedAddresses.Add(msg.HardwareAddress, new AssignmentData(assignedClientAddress, m_timer.ElapsedMilliseconds));
                                    }
                                    else
                                    {
                                        assignedClientAddress = GetFreeAddress();
                                        if (assignedClientAddress != null)
                                        {
                                            OmneoHelpersLogger.LogInfo(string.Format(CultureInfo.InvariantCulture, "Free address {0} assigned to {1}", assignedClientAddress, msg.HardwareAddress));
                                            m_assignedAddresses.Add(msg.HardwareAddress, new AssignmentData(assignedClientAddress, m_timer.ElapsedMilliseconds));
                                        }
                                    }

                                    // The reply copies the request's hardware type, transaction
                                    // id, flags and hardware address so the client can match it.
                                    // It names this server's address, leaves the gateway null, and
                                    // sends the local host name and boot.img.
                                    if (assignedClientAddress != null)
                                    {
                                        // Create reply.
                                        BootpReplyMessage replyMsg = new BootpReplyMessage(msg.HardwareAddressType, msg.TransactionId, msg.Flags, 
                                            msg.HardwareAddress, assignedClientAddress, m_ipAddress, null, Dns.GetHostName(), BOOT_FILE_NAME);

                                        // Only return vendor options if sent in the request.
                                        if (vendorOptions != null)
                                        {
                                            // The reply's vendor area reuses the request's magic
                                            // cookie. A request carrying any DHCP message type
                                            // option, whatever its type, gets a DHCP Ack option
                                            // back. The host name option is added only when the
                                            // parameter request list asks for it.
                                            BootpVendorOptions returnedVendorOptions = new BootpVendorOptions(vendorOptions.MagicCookie);
                                            // Add acknowledge option in case of DHCP.
                                            if (requestType != null)
                                            {
                                                returnedVendorOptions.AddOption(new BootpDHCPMessageTypeOption(BootpDHCPMessageTypeOption.MessageType.DhcpAck));
                                            }
                                            // Add host name option if requested.
                                            if (parameterRequestList != null)
                                            {
                                                if (parameterRequestList.Parameters.Contains(BootpOption.OptionId.HostName))
                                                {
                                                    returnedVendorOptions.AddOption(new BootpHostNameOption(Dns.GetHostName()));
                                                }
                                            }
                                            replyMsg.VendorOptions = returnedVendorOptions;
                                        }

                                        byte[] replyData = replyMsg.GetMarshalledData();
                                        if (server != null)
                                        {
                                            // Sent to the limited broadcast address on the client
                                            // port, since the client may not yet hold the address
                                            // it is being given.
                                            server.Send(replyData, replyData.Length, IPAddress.Broadcast.ToString(), m_clientPort);
                                        }
                                    }

                                    // Enqueue notification.
                                    BootpRequestEventArgs eventArgs = new BootpRequestEventArgs((assignedClientAddress != null) ? BootpRequestState.Successful : BootpRequestState.NoMoreAddressesAvailable, 
                                        msg.HardwareAddress,
                                        msg.SecondsBooting, msg.ClientAddress, assignedClientAddress);                                    
                                    // Queued rather than raised here, so a slow BootRequest
                                    // handler cannot delay the next receive.
                                    m_notificationQueue.Enqueue(eventArgs);
                                    break;
                                case BootpMessage.MessageType.BOOTP_REPLY:
                                    // Replies, such as those from another server on the network,
                                    // are only logged.
                                    OmneoHelpersLogger.LogInfo(string.Format(CultureInfo.InvariantCulture, "Reply message received from {0}", remoteEndPoint.Address));
                                    break;
                            }
                        }
                        else
                        {
                            OmneoHelpersLogger.LogWarning(string.Format(CultureInfo.InvariantCulture, "Unknown message received from {0}", remoteEndPoint.Address));
                        }
                    }
                }
                catch (SocketException)
                {
                    OmneoHelpersLogger.LogInfo("Socket connection closed");
                }
                catch (ObjectDisposedException)
                {
                    OmneoHelpersLogger.LogInfo("Socket connection closed");
                }

                // Release old entries.
                long limit = (m_timer.ElapsedMilliseconds - (m_maxLeaseTime * 1000L));
                // Drops leases whose last request is older than maxLeaseTime seconds. The product
                // uses 1000L so it is computed in 64 bits. For example, after 500,000 ms with a 60
                // s lease the limit is 440,000, so a lease stamped 430,000 is removed. Keys are
                // collected first because removing entries while enumerating the dictionary's keys
                // throws InvalidOperationException.
                List<PhysicalAddress> timedOutAddresses = new List<PhysicalAddress>();
                OmneoHelpersLogger.LogInfo(string.Format(CultureInfo.InvariantCulture, "Cleaning up list of {0} assigned addresses", m_assignedAddresses.Count));
                foreach (PhysicalAddress physicalAddress in m_assignedAddresses.Keys)
                {
                    if (m_assignedAddresses[physicalAddress].Timestamp.CompareTo(limit) < 0)
                    {
                        timedOutAddresses.Add(physicalAddress);
                    }
                }
                foreach (PhysicalAddress timeOutAddress in timedOutAddresses)
                {
                    OmneoHelpersLogger.LogInfo(string.Format(CultureInfo.InvariantCulture, "Removing hardware address {0} from list of assigned addresses", timeOutAddress));
                    m_assignedAddresses.Remove(timeOutAddress);
                }
            }
        }

        /// <summary>
        /// Raises BootRequest on this thread for each queued event until m_done is set. The catch
        /// below only lets the loop check m_done again.
        /// </summary>
        private void RunNotifications()
        {
            while (!m_done)
            {
                // Dequeue request from the notification queue.
                try
                {
                    BootpRequestEventArgs eventArg = m_notificationQueue.Dequeue();
                    if (this.BootRequest != null)
                    {
                        BootRequest(this, eventArg);
                    }
                }
                catch (System.InvalidOperationException)
                {
                    // not handling - happens when notification queue is closed
                }
            }
        }

        private bool IsAddressFreeAndInRange(IPAddress address)
        {
            bool free = true;

            if (address != null)
            {
                if (m_ipAddress.Equals(address))
                {
                    free = false;
                }
                else
                {
                    bool subnetResult = false;
                    byte[] serverAddress = m_ipAddress.GetAddressBytes();
                    byte[] clientAddress = address.GetAddressBytes();
                    switch (serverAddress[0])
                    {
                        case 10:
                            subnetResult = (clientAddress[0] == 10);
                            break;
                        case 172:
                            subnetResult = ((clientAddress[0] == 172) && ((clientAddress[1] >= 16) && (clientAddress[1] <= 31)));
                            break;
                        case 192:
                            subnetResult = ((clientAddress[0] == 192) && (clientAddress[1] == 168));
                            break;
                        case 169:
                            // For a server in 169 the range is only 169.254.255.x, which matches
                            // the pool that DetermineBaseClientAddress builds.
                            subnetResult = ((clientAddress[0] == 169) && (clientAddress[1] == 254) && (clientAddress[2] == 255));
                            break;
                    }
                    if (subnetResult)
                    {
                        // A linear scan over all leases, so the cost of each check grows with the
                        // number of clients.
                        foreach (AssignmentData data in m_assignedAddresses.Values)
                        {
                            if (data.IPAddress.Equals(address))
                            {
                                free = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        free = false;
                    }
                }
            }
            else
            {
                free = false;
            }

            return free;
        }

        private void DetermineBaseClientAddress()
        {
            m_baseClientAddress = m_ipAddress.GetAddressBytes();            
            // Zero the lowest 3 bytes - this means that are 2^(32-X) client addresses
            // that this server can issue. For 10x this means that the first IP address received
            // by a client is 10.0.0.1, then 10.0.0.2, 10.0.0.3 and so on up to 10.255.255.254
            byte nrBits = 0;

            switch (m_baseClientAddress[0])
            {
                case 10:
                    m_baseClientAddress[1] = 0;
                    m_baseClientAddress[2] = 0;
                    m_baseClientAddress[3] = 0;
                    nrBits = 24;
                    break;
                case 172:
                    m_baseClientAddress[1] = 16;
                    m_baseClientAddress[2] = 0;
                    m_baseClientAddress[3] = 0;
                    nrBits = 20;
                    break;
                case 192:
                    m_baseClientAddress[2] = 0;
                    m_baseClientAddress[3] = 0;
                    nrBits = 16;
                    break;
                case 169:
                    m_baseClientAddress[1] = 254;
                    m_baseClientAddress[2] = 255;
                    m_baseClientAddress[3] = 0;
                    nrBits = 8;
                    break;
            }
            m_maximumClientAddressOffset = (int)Math.Pow(2, nrBits);
        }

        /// <summary>
        /// Walks the pool round-robin from m_currentClientAddressOffset and returns the first
        /// address that is in range and not leased. It returns null once the walk reaches the
        /// offset just before its starting point. From offset 0, the base itself is tried first and
        /// skipped because its last byte is 0, then base+1. In a one-offset pool the start and stop
        /// offsets are both 0, so the loop never runs and the result is null.
        /// </summary>
        private IPAddress GetFreeAddress()
        {            
            IPAddress freeAddress = null;
            byte[] address = new byte[m_baseClientAddress.Length];
            int firstAddressTested = m_currentClientAddressOffset - 1;
            if (firstAddressTested < 0)
            {
                firstAddressTested = m_maximumClientAddressOffset - 1;
            }
            while ((freeAddress == null) && ((m_currentClientAddressOffset < m_maximumClientAddressOffset) && (m_currentClientAddressOffset != firstAddressTested)))
            {
                // Restore the base address.
                Array.Copy(m_baseClientAddress, address, m_baseClientAddress.Length);

                address[0] += (byte)((m_currentClientAddressOffset >> 24) & 0xFF);
                address[1] += (byte)((m_currentClientAddressOffset >> 16) & 0xFF);
                address[2] += (byte)((m_currentClientAddressOffset >> 8) & 0xFF);
                address[3] += (byte)((m_currentClientAddressOffset) & 0xFF);
                // Addresses ending in .0 or .255 are never handed out.
                if ((address[3] != 0) && (address[3] != 255))
                {
                    IPAddress ipAddress = new IPAddress(address);
                    if (IsAddressFreeAndInRange(ipAddress))
                    {
                        freeAddress = ipAddress;
                    }
                }
                // The offset advances even after a hit, so the next call starts with the following
                // address.
                m_currentClientAddressOffset++;
                if (m_currentClientAddressOffset >= m_maximumClientAddressOffset)
                {
                    m_currentClientAddressOffset = 0;
                }
            }
            return freeAddress;
        }

        #endregion Instance methods (private)
    }
}
