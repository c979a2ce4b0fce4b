using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Globalization;

namespace Ixdalin.Omneo.Helpers.Tftp
{
    /// <summary>
    /// TFTP server that serves registered in-memory data to clients.
    /// </summary>
    public class TftpServer : BaseClass
    {
        /// <summary> The default port to listen to tftp messages. </summary>
        private const int DEFAULTTFTPLISTENPORT = 69;
        /// <summary> The time to wait for a thread to end </summary>
        private const int THREADJOINTIMEOUT = 3000;
        /// <summary> The default value of the progress update interval [0-100] </summary>
        private const int DEFAULTPROGRESSEINTERVAL = 5;
        /// <summary> The default number of retries after a timeout. </summary>
        private const int DEFAULTNRRETRIES = -1;

        /// <summary> The IP address the TFTP server should listen to. </summary>
        private IPAddress m_ipAddress;
        /// <summary> The port to listen to tftp messages. </summary>
        private int m_port;
        /// <summary> The TFTP server. </summary>
        private UdpClient m_server;
        /// <summary> The TFTP server completion flag </summary>
        private bool m_done;
        /// <summary> The Tftp server listener thread </summary>
        private Thread m_listenThread;

        // For request handling:
        /// <summary> The request handlers. </summary>
        private List<TftpRequestHandler> m_requestHandlers = new List<TftpRequestHandler>();
        /// <summary> Queue of TFTP_RRQ messages. </summary>
        private BlockingQueue<ReadRequest> m_readRequestQueue;
        /// <summary> List of names and data available on the server. </summary>
        private Dictionary<string, byte[]> m_availableData = new Dictionary<string, byte[]>();
        /// <summary> Object used for locking shared resources. </summary>
        private object m_locker = new object();

        // For notification of progress & finished:
        /// <summary> The notification event queue. </summary>
        private BlockingQueue<TftpEventArgs> m_notificationQueue;
        /// <summary> The notification thread. </summary>
        private Thread m_notificationThread;

        /// <summary>
        /// Event announcing TFTP session progress.
        /// </summary>
        public event EventHandler<TftpProgressEventArgs> SessionProgress;
        /// <summary>
        /// Event announcing TFTP session completed.
        /// </summary>
        public event EventHandler<TftpFinishedEventArgs> SessionFinished;

        /// <summary>
        /// Gets the local endpoint at which the TFTP service is listening.
        /// </summary>
        /// <value>
        /// The local endpoint.
        /// </value>
        public IPEndPoint LocalEndPoint
        {
            get
            {
                if (null != m_server)
                {
                    // Before Initialize and after Teardown m_server is null, so this returns null.
                    // With port 0 the socket binds to a port chosen by the system, and this is the
                    // only way to learn which one it was.
                    return m_server.Client.LocalEndPoint as IPEndPoint;
                }

                return null;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Ixdalin.Omneo.Helpers.Tftp.TftpServer" /> class, constructor. The
        /// TFTP service will listen on all available IP addresses on port 69.
        /// </summary>
        public TftpServer()
        {
            m_port = DEFAULTTFTPLISTENPORT;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Ixdalin.Omneo.Helpers.Tftp.TftpServer" /> class, constructor. The
        /// TFTP service will listen on all available IP addresses.
        /// </summary>
        /// <param name="port"> The UDP port the TFTP service should listen to. </param>
        public TftpServer(int port)
        {
            m_port = port;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Ixdalin.Omneo.Helpers.Tftp.TftpServer" /> class, constructor.
        /// </summary>
        /// <param name="ipAddress"> The IP address the TFTP service should listen to. </param>
        public TftpServer(IPAddress ipAddress)
        {
            m_ipAddress = ipAddress;
            m_port = DEFAULTTFTPLISTENPORT;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Ixdalin.Omneo.Helpers.Tftp.TftpServer" /> class, constructor.
        /// </summary>
        /// <param name="ipAddress"> The IP address the TFTP service should listen to. </param>
        /// <param name="port"> The UDP port the TFTP service should listen to. </param>
        public TftpServer(IPAddress ipAddress, int port)
        {
            m_ipAddress = ipAddress;
            m_port = port;
        }

        /// <summary>
        /// Releases the unmanaged and - optionally - the managed resources.
        /// </summary>
        /// <param name="disposing"> Dispose managed resources if true. </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!Disposed)
                {
                    if (disposing)
                    {
                        Teardown();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Initialization of the TFTP service
        /// </summary>
        /// <param name="nrHandlers">The number of concurrent handlers.</param>
        public void Initialize(int nrHandlers)
        {
            Initialize(nrHandlers, DEFAULTPROGRESSEINTERVAL, DEFAULTNRRETRIES);
        }

        /// <summary>
        /// Initialization of the TFTP service
        /// </summary>
        /// <param name="nrHandlers">The number of concurrent handlers.</param>
        /// <param name="progressInterval">The interval at which to report file transfer progress (in percentages [0-100]).</param>
        public void Initialize(int nrHandlers, byte progressInterval)
        {
            // Initialize(n, 10) with an int literal binds to the (int, int) overload and sets the
            // retries, not the interval. The interval only lands here when the argument is typed
            // as byte.
            Initialize(nrHandlers, progressInterval, DEFAULTNRRETRIES);
        }

        /// <summary>
        /// Initialization of the TFTP service
        /// </summary>
        /// <param name="nrHandlers">The number of concurrent handlers.</param>
        /// <param name="nrRetries">The number of retries after a timeout.</param>
        public void Initialize(int nrHandlers, int nrRetries)
        {
            Initialize(nrHandlers, DEFAULTPROGRESSEINTERVAL, nrRetries);
        }

        /// <summary>
        /// Initialization of the TFTP service
        /// </summary>
        /// <param name="nrHandlers">The number of concurrent handlers.</param>
        /// <param name="progressInterval">The interval at which to report file transfer progress (in percentages [0-100]).</param>
        /// <param name="nrRetries">The number of retries after a timeout.</param>
        public void Initialize(int nrHandlers, byte progressInterval, int nrRetries)
        {
            // A second call while the server is running does nothing. It adds no handlers and
            // ignores the new arguments. After Teardown, m_server is null again, so a call
            // rebuilds everything.
            if (null == m_server)
            {
                // Setup the queues & threads for the request and notification handling
                m_notificationQueue = new BlockingQueue<TftpEventArgs>();
                m_readRequestQueue = new BlockingQueue<ReadRequest>();

                // A count of zero or less creates no handler.
                for (int i = 0; i < nrHandlers; i++)
                {
                    TftpRequestHandler handler = new TftpRequestHandler(m_readRequestQueue);
                    // Subscribe to events.
                    handler.SessionProgress += OnTftpRequestHandlerSessionProgress;
                    // Both events go to the same callback because it accepts the shared
                    // TftpEventArgs base type. RunNotifications later sorts them by their concrete
                    // type.
                    handler.SessionFinished += OnTftpRequestHandlerSessionProgress;

                    handler.Initialize(progressInterval, nrRetries);
                    m_requestHandlers.Add(handler);
                }

                // Without an address the socket listens on every local interface at m_port.
                if (m_ipAddress != null)
                {
                    IPEndPoint ep = new IPEndPoint(m_ipAddress, m_port);
                    m_server = new UdpClient(ep);
                }
                else
                {
                    m_server = new UdpClient(m_port);
                }

                // This is reset before the threads start so that a server torn down earlier can
                // run its loops again.
                m_done = false;
                m_listenThread = new Thread(Listener);
                m_listenThread.Name = "TftpServerListenThread";
                m_listenThread.Start();

                m_notificationThread = new Thread(RunNotifications);
                // Subscriber callbacks run on this thread rather than on the handler threads. A
                // slow subscriber therefore only delays notifications.
                m_notificationThread.Priority = ThreadPriority.Lowest;
                m_notificationThread.Name = "TftpServerNotificationThread";
                m_notificationThread.Start();
            }
        }

        /// <summary>
        /// Teardown of the TFTP-server.
        /// </summary>
        public void Teardown()
        {
            // This is set first so each loop stops on its next check. Closing the socket and
            // queues below then wakes threads that are blocked in Receive or Dequeue.
            m_done = true;

            lock (m_locker)
            {
                // Clear the available images on the server
                m_availableData.Clear();
            }

            if (m_server != null)
            {
                // Closing makes a pending Receive throw. Listener catches that and rechecks
                // m_done. The field is cleared so Listener's null check stops it from using the
                // closed client.
                m_server.Close();
                m_server = null;
            }
            if (m_notificationQueue != null)
            {
                m_notificationQueue.Close();
            }
            if (m_readRequestQueue != null)
            {
                m_readRequestQueue.Close();
            }

            // Handlers are detached before their teardown, so anything they raise while stopping
            // no longer reaches the notification queue.
            foreach (TftpRequestHandler handler in m_requestHandlers)
            {
                // Detach events for the request handlers.
                handler.SessionProgress -= OnTftpRequestHandlerSessionProgress;
                handler.SessionFinished -= OnTftpRequestHandlerSessionProgress;
                handler.Teardown();
                handler.Dispose();
            }
            // The list is emptied so that a later Initialize does not keep or tear down these
            // disposed handlers again.
            m_requestHandlers.Clear();

            if (null != m_notificationThread)
            {
                // The wait is at most 3000 ms. If the runtime does not support Abort, the thread
                // is left to finish alone and only the reference is dropped.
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
                // On Windows 7 can't rely on UdpClient.Close() to immediately break the UdpClient.Receive call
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

            // The queues are dropped last, after both threads have been joined or given up on. The
            // threads dereference these fields.
            m_notificationQueue = null;
            m_readRequestQueue = null;
        }

        /// <summary>
        /// Add data to the available data on the TFTP server.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="data">Data to be added.</param>
        public bool AddData(string fileName, byte[] data)
        {
            // A null fileName makes the dictionary throw ArgumentNullException, and the method
            // returns false. Duplicate keys cannot throw because the check and the add happen
            // under one lock. A null data array is stored but is later answered as "file not
            // found".
            bool bRetval = true;

            try
            {
                lock (m_locker)
                {
                    // Only the array reference is stored. If the caller changes the array
                    // afterwards, later transfers see the change.
                    if (!m_availableData.ContainsKey(fileName))
                    {
                        m_availableData.Add(fileName, data);
                    }
                    else
                    {
                        OmneoHelpersLogger.LogInfo(string.Format(CultureInfo.InvariantCulture, "Replacing image {0} in TFTP server", fileName));
                        m_availableData[fileName] = data;
                    }
                }
            }
            catch (ArgumentNullException ane)
            {
                OmneoHelpersLogger.LogError(string.Format(CultureInfo.InvariantCulture, "Passing null argument to AddData, exception {0}", ane));
                bRetval = false;
            }
            catch (ArgumentException aie)
            {
                OmneoHelpersLogger.LogError(string.Format(CultureInfo.InvariantCulture, "Passing invalid argument to AddData, exception {0}", aie));
                bRetval = false;
            }

            return bRetval;
        }

        /// <summary>
        /// Remove data to the available data on the TFTP server.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public void RemoveData(string fileName)
        {
            lock (m_locker)
            {
                // Removing an unknown name does nothing. A null name throws ArgumentNullException
                // from ContainsKey.
                if (m_availableData.ContainsKey(fileName))
                {
                    m_availableData.Remove(fileName);
                }
            }
        }

        /// <summary>
        /// Resets the tftp server
        /// </summary>
        public void ClearAllData()
        {
            lock (m_locker)
            {
                // Transfers that are already queued keep their own data reference, so clearing
                // affects only new requests.
                m_availableData.Clear();
            }
        }

        /// <summary>
        /// TFTP listener thread.
        /// </summary>
        private void Listener()
        {
            while (!m_done)
            {
                // Get all messages that were sent to the server
                try
                {
                    IPEndPoint? endpoint = null;
                    // The field is copied because Teardown can set it to null between the check
                    // and the Receive call.
                    UdpClient? server = m_server;

                    if (null != server)
                    {
                        // Receive blocks until a datagram arrives and fills endpoint with the
                        // sender's address.
                        TftpMessage? message = TftpMessage.Create(server.Receive(ref endpoint));

                        if (message != null)
                        {
                            switch (message.Type)
                            {
                                case TftpMessage.MessageType.TFTP_RRQ:
                                        // Make a new request handler and forward the request
                                        TftpRRQMessage rrqMessage = message as TftpRRQMessage;
                                        byte[]? data = null;

                                        // Only the reference is taken under the lock. A transfer
                                        // keeps serving this array even if the name is removed or
                                        // replaced afterwards.
                                        lock (m_locker)
                                        {
                                            if (m_availableData.ContainsKey(rrqMessage.FileName))
                                            {
                                                // Get the data needed for the transfer
                                                data = m_availableData[rrqMessage.FileName];
                                            }
                                        }

                                        // A name that maps to null is treated the same as a
                                        // missing name.
                                        if (data != null)
                                        {
                                            // Enqueue the request to start a TftpRequestHandler
                                            EnqueueRequest(endpoint, rrqMessage.FileName, data, rrqMessage.BlockSize, rrqMessage.TimeOut, rrqMessage.Options);
                                        }
                                        else
                                        {
                                            // Note the socket is not yet waiting for incoming transfer ACKS, so
                                            // sending here outside tftp request handler is the correct approach.
                                            TftpErrorMessage errorMessage = new TftpErrorMessage(TftpErrorMessage.ErrorCode.TFTP_ERROR_FILE_NOT_FOUND, string.Format(CultureInfo.InvariantCulture, "File {0} not available", rrqMessage.FileName));
                                            byte[] marshalledMessage = errorMessage.GetMarshalledData();
                                            server.Send(marshalledMessage, marshalledMessage.Length, endpoint);
                                            OmneoHelpersLogger.LogWarning(string.Format(CultureInfo.InvariantCulture, "Requested file {0} not available on TFTP server.", rrqMessage.FileName));

                                            // This event is raised directly on the listener
                                            // thread. All other progress events arrive on the
                                            // notification thread. A subscriber that blocks here
                                            // stalls all incoming requests.
                                            if (null != SessionProgress)
                                            {
                                                // Use -1 to signal file not available
                                                SessionProgress(this, new TftpProgressEventArgs(endpoint.Address.ToString(), endpoint.Port, rrqMessage.FileName, -1));
                                            }
                                        }
                                        break;

                                    // Error packets are only logged and never answered. Answering
                                    // an error with an error could loop between the two peers.
                                    case TftpMessage.MessageType.TFTP_ERROR:
                                        // Log TFTP_ERROR messages received from clients
                                        TftpErrorMessage tftpErrorMessage = message as TftpErrorMessage;
                                        OmneoHelpersLogger.LogWarning(string.Format(CultureInfo.InvariantCulture, "Error message from {0}: {1} - {2}", endpoint, tftpErrorMessage.Error, tftpErrorMessage.ErrorMessage));
                                        break;

                                    case TftpMessage.MessageType.TFTP_ACK:
                                        // An ACK is not expected on the listening socket, so send an error back.
                                        TftpErrorMessage errorMessageIllegalOpRequest = new TftpErrorMessage(TftpErrorMessage.ErrorCode.TFTP_ERROR_ILLEGAL_OP, "Unexpected ACK");
                                        byte[] marshalledErrorMessage = errorMessageIllegalOpRequest.GetMarshalledData();
                                        server.Send(marshalledErrorMessage, marshalledErrorMessage.Length, endpoint);
                                        OmneoHelpersLogger.LogWarning(string.Format(CultureInfo.InvariantCulture, "Unexpected acknowledge message from {0}", endpoint));
                                        break;

                                    // An OACK sent to the listening port is rejected like any
                                    // other unsupported opcode.
                                    case TftpMessage.MessageType.TFTP_OACK:
                                    default:
                                        // All other messages are unsupported. Send back an error.
                                        TftpErrorMessage tftpGeneralError = new TftpErrorMessage(TftpErrorMessage.ErrorCode.TFTP_ERROR_ILLEGAL_OP, "Unsupported request");
                                        byte[] marshalledDataIllegalOp = tftpGeneralError.GetMarshalledData();
                                        server.Send(marshalledDataIllegalOp, marshalledDataIllegalOp.Length, endpoint);
                                        OmneoHelpersLogger.LogWarning(string.Format(CultureInfo.InvariantCulture, "Unsupported message request {0} from {1}", message.Type, endpoint));
                                        break;
                            }
                        }
                        else
                        {
                            // TftpMessage.Create returned null, so the datagram could not be
                            // parsed. The sender still gets an undefined-error reply.
                            TftpErrorMessage tftpGeneralError = new TftpErrorMessage(TftpErrorMessage.ErrorCode.TFTP_ERROR_UNDEFINED, "Bad message");
                            byte[] marshalledDataCorruptMessage = tftpGeneralError.GetMarshalledData();
                            server.Send(marshalledDataCorruptMessage, marshalledDataCorruptMessage.Length, endpoint);
                        }
                    }
                }
                catch (SocketException)
                {
                    // Ignore the socket due to closing of the connection
                    OmneoHelpersLogger.LogWarning("Socket connection closed");
                }
                catch (ObjectDisposedException)
                {
                    // The socket was disposed while closing the connection
                    OmneoHelpersLogger.LogWarning("Socket connection closed");
                }
            }
        }

        /// <summary>
        /// Notifies the external clients for transfer progress and finished.
        /// </summary>
        private void RunNotifications()
        {
            while (!m_done)
            {
                try
                {
                    // Retrieve the event
                    TftpEventArgs? e = m_notificationQueue.Dequeue();

                    // Inform on who we are
                    TftpProgressEventArgs? pe = e as TftpProgressEventArgs;
                    TftpFinishedEventArgs? fe = e as TftpFinishedEventArgs;

                    // Event args of any other type are dropped without notice.
                    if (pe != null)
                    {
                        if (null != SessionProgress)
                        {
                            SessionProgress(this, pe);
                        }
                    }
                    else if (fe != null)
                    {
                        if (null != SessionFinished)
                        {
                            SessionFinished(this, fe);
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    // This happens when Omneo switches to low power mode. Runtime closes socket
                    // during notification queue operation.
                }
            }
        }

        /// <summary>
        /// Event callback that passes the event to the notification queue.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The event. </param>
        private void OnTftpRequestHandlerSessionProgress(object? sender, TftpEventArgs e)
        {
            // This runs on the request handler threads. It only enqueues, so a transfer never
            // waits for a subscriber. It requires Initialize to have created the queue.
            m_notificationQueue.Enqueue(e);
        }

        /// <summary>
        /// Enqueues the request.
        /// </summary>
        /// <param name="endpoint"> The endpoint. </param>
        /// <param name="fileName"> The requested filename. </param>
        /// <param name="data"> The data. </param>
        /// <param name="blockSize"> The requested block size. </param>
        /// <param name="timeout"> The requested timeout in seconds. </param>
        /// <param name="options"> The requested options. </param>
        public void EnqueueRequest(IPEndPoint? endpoint, string fileName, byte[] data, ushort blockSize, ushort timeout, Dictionary<string, string> options)
        {
            // Make the request and add it to the queue
            ReadRequest request = new ReadRequest(endpoint, fileName, data, blockSize, timeout, options);

            // This requires Initialize, because before it the queue is null. A retransmitted RRQ
            // that matches a request still waiting in the queue is dropped here instead of
            // starting a second transfer. Which requests count as equal is decided by ReadRequest.
            // A request a handler has already taken is no longer in the queue and so cannot match.
            if (!m_readRequestQueue.Contains(request))
            {
                m_readRequestQueue.Enqueue(request);
            }
            else
            {
                OmneoHelpersLogger.LogInfo(string.Format(CultureInfo.InvariantCulture, "Duplicate request from {0} for {1}", endpoint, fileName));
            }
        }
    }
}
