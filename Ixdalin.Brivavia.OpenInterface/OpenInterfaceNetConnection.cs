/*
 * Runs one socket session that frames messages with an 8-byte header (class id, then total length)
 * and hands incoming traffic to the right consumer. Initialize starts three workers: a receiver
 * thread that reassembles framed messages, a queue thread that calls per-type handlers, and a
 * heartbeat timer. The receiver passes responses straight to a caller blocked in
 * SendMessageAndWait through one response slot and an event. It queues all other messages for the
 * queue thread. The heartbeat sends keep-alives when outgoing traffic is idle and treats long
 * incoming silence as a lost connection, calling Terminate and then raising ConnectionBroken. A
 * derived class registers handlers, then calls Initialize with a connected socket. m_locker guards
 * the queue and teardown, and m_sendingLock serializes writes.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using System.Collections.Generic;

namespace Ixdalin.Brivavia.OpenInterface {
    /// <summary>
    /// Interface for the OIP connection
    /// </summary>
    public abstract class OpenInterfaceNetConnection : IDisposable {

        #region Public members
        /// <summary>
        /// Handler signature; m_messageHandlers maps each message's runtime type to one of these.
        /// </summary>
        protected delegate void MethodToInvoke(OpenInterfaceMessage msg);

        /// <summary>
        /// Raised by OnConnectionLost after Terminate has run, and only while CanSendConnectionLost
        /// is true. It fires on the receiver thread or on the timer's thread, never on the thread
        /// that sent a message.
        /// </summary>
        public event EventHandler ConnectionBroken;
        #endregion

        #region Protected members
        protected const int BRIVAVIAPORT = 9401;
        protected const char ITEMSEPARATOR = ',';

        /// <summary>
        /// Reflects m_bConnected, which Initialize sets and Terminate clears.
        /// </summary>
        protected bool IsConnected { get { return m_bConnected; } }

        /// <summary>
        /// The backing field defaults to false, so ConnectionBroken stays silent until a derived
        /// class sets this to true.
        /// </summary>
        protected bool CanSendConnectionLost { get { return m_bCanSendConnectionLost; } set { m_bCanSendConnectionLost = value; } }
        #endregion

        #region Private members
        /// <summary>
        /// Size of the reassembly buffer and the largest length a header may declare; any larger
        /// declared length makes the receiver discard what it holds.
        /// </summary>
        private const int MAX_MESSAGE_SIZE		= 128 * 1024;	// 128kB 
        /// <summary>
        /// Largest chunk requested from the socket per Receive call.
        /// </summary>
        private const int BUFFER_SIZE			= 256;
        private const int CONNECTIONLOSTTIME	= 15000;				// if not getting message within 15 seconds, connection is broken
        /// <summary>
        /// Header layout: the class id is read at offset 0 and the total length at offset 4, both
        /// with BitConverter in the machine's byte order. The declared length includes these 8
        /// bytes, so the body is length minus 8.
        /// </summary>
        private const int CLASSID_OFFSET		= 0;
        private const int LENGTH_OFFSET			= 4;
        private const int PR_OIP_HEADER_SIZE	= 8;	// 4bytes for class id + 4bytes for message length	
        private const double HEARTBEAT_INTERVAL	= 3000;	// milliseconds
        /// <summary>
        /// Longest time SendMessageAndWait blocks for a response before returning null.
        /// </summary>
        private const int TIMEOUT				= 5000;	// milliseconds

    // member variables
    private Socket                      m_connection;
    /// <summary>
    /// Loop condition of both worker threads; Terminate clears it so they leave their loops.
    /// </summary>
    private bool                        m_bConnected;
    /// <summary>
    /// Single slot holding the latest response: the receiver overwrites it, and SendMessageAndWait
    /// takes and clears it.
    /// </summary>
    private OpenInterfaceResponseMessage   m_responseMessage;
    /// <summary>
    /// Reset just before each SendMessageAndWait send, and set by the receiver whenever any
    /// response arrives.
    /// </summary>
    private ManualResetEvent            m_responseReceived = new ManualResetEvent(false);
    private System.Timers.Timer         m_heartBeatTimer;
    private Thread                      m_tReceiverThread;
    private bool                        m_bCanSendConnectionLost;
  
    private Thread                      m_tHandleMessageQueue;
    /// <summary>
    /// Non-response messages waiting for the queue thread; created by Initialize and set to null by
    /// Terminate, after which new messages are dropped.
    /// </summary>
    private Queue<OpenInterfaceMessage>       m_messageQ;

    private bool                        m_bDisposed         = false;
    /// <summary>
    /// Wakes the queue thread. It is set on each enqueue and by Terminate, and reset only while the
    /// queue is empty.
    /// </summary>
    private ManualResetEvent            m_triggerMessageQueue = new ManualResetEvent(false);

    /// <summary>
    /// Keyed by exact runtime type; a message whose type has no entry is dequeued and dropped.
    /// </summary>
    private Dictionary<Type, MethodToInvoke>                m_messageHandlers = new Dictionary<Type, MethodToInvoke>();
        /// <summary>
        /// Tick stamps read by the heartbeat. Both start at construction time, so the first checks
        /// measure from when the object was created.
        /// </summary>
        private int                         m_lastMessageSendTime   = Environment.TickCount;
        private int                         m_lastMessageReceivedTime = Environment.TickCount;
        private object					    m_locker = new object();
        /// <summary>
        /// Serializes Socket.Send so a caller's message and a heartbeat keep-alive cannot
        /// interleave their bytes on the stream.
        /// </summary>
        private object					    m_sendingLock = new object();
        #endregion
        #region c'tor/d'tor

        /// <summary>
        /// With disposing false, Dispose only marks the object disposed and touches no other
        /// object.
        /// </summary>
        ~OpenInterfaceNetConnection()
        {
            Dispose(false);
        }
        protected OpenInterfaceNetConnection() { }
        #endregion
        #region IDisposable Members

        public void Dispose() {
            Dispose(true);
            // Take yourself off the Finalization queue 
            // to prevent finalization code from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources that are used by the object and, optionally, releases the managed resources. 
        /// </summary>
        /// <param name="disposing">
        // If disposing equals true, dispose all managed 
        //  and unmanaged resources. 
        /// </param>
        protected virtual void Dispose( bool disposing ) {
            // A second Dispose call finds the flag set and does nothing.
            if (!m_bDisposed)
            {
                // Only the timer and the two wait handles are released here. Dispose does not call
                // Terminate, so the socket and the two threads are left to Terminate.
                if (disposing)
                {
                    lock(m_locker)
                    {
                        //close and clean up a few things
                        if( m_heartBeatTimer != null )
                        {
                            m_heartBeatTimer.Dispose();
                            m_heartBeatTimer = null;
                        }
                        if (m_triggerMessageQueue != null)
                        {
                            m_triggerMessageQueue.Close();
                            m_triggerMessageQueue = null;
                        }
                        if (m_responseReceived != null)
                        {
                            m_responseReceived.Close();
                            m_responseReceived = null;
                        }
                    }
                }
                m_bDisposed = true;
            }
        }
        #endregion
        #region Public methods
        #endregion
        #region Protected methods
        /// <summary>
        /// Assigning by key replaces any earlier handler for the same type. The queue thread reads
        /// this map, so registering before Initialize puts the handlers in place for the first
        /// message.
        /// </summary>
        protected void RegisterMessageDelegate(Type msgType, MethodToInvoke del)
        {
            m_messageHandlers[ msgType ] = del;
        }
        protected void Initialize(Socket s)
        {
            // Must be set before the threads start, because both loop only while it is true and
            // would exit at once otherwise.
            m_bConnected		= true;
            // queue for the messages received
            // will be handled by a different thread
            m_messageQ          = new Queue<OpenInterfaceMessage>();
            // The worker, the receiver and the timer are each created only when absent. Terminate
            // sets all three to null, so a later Initialize on a new socket starts fresh ones.
            if (m_tHandleMessageQueue == null)
            {
                m_tHandleMessageQueue = new Thread(HandleMessageQueue);
                m_tHandleMessageQueue.Name = "MessageQueueWorker";
                m_tHandleMessageQueue.IsBackground = true;
                m_tHandleMessageQueue.Start();
            }
            
            // Assigned before the receiver starts, because StartReceiving calls Receive on this
            // socket right away.
            m_connection		= s;
            // start receiver thread
            if (m_tReceiverThread == null)
            {
                m_tReceiverThread = new Thread(StartReceiving);
                m_tReceiverThread.Name = "OIMessageReceive";
                m_tReceiverThread.IsBackground = true;
                m_tReceiverThread.Start();
            }
            // establish heartbeat timer
            if (m_heartBeatTimer == null)
            {
                m_heartBeatTimer = new System.Timers.Timer(HEARTBEAT_INTERVAL);
                // AutoReset makes Elapsed fire every 3000 ms until Terminate stops it.
                m_heartBeatTimer.AutoReset = true;
                m_heartBeatTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnHeartBeatTimeElapsed);
                m_heartBeatTimer.Start();
            }
        }
        protected void Terminate()
        {
            // Cleared first so the receiver and queue loops stop at their next check. Teardown
            // then runs under m_locker so it cannot interleave with enqueueing or Dispose.
            m_bConnected = false;
            lock (m_locker)
            {
                if (m_heartBeatTimer != null)
                {
                    m_heartBeatTimer.Elapsed -= new System.Timers.ElapsedEventHandler(OnHeartBeatTimeElapsed);
                    m_heartBeatTimer.Stop();
                    m_heartBeatTimer.Dispose();
                    m_heartBeatTimer = null;
                }
                if (m_tReceiverThread != null)
                {
                    // The receiver may be blocked in Receive. The Join waits at most 500 ms, and
                    // closing the socket below makes that Receive return or throw so the loop
                    // ends.
                    if (m_tReceiverThread.IsAlive)
                        m_tReceiverThread.Join(500);
                }
                m_tReceiverThread = null;
                if (m_connection != null)
                {
                    m_connection.Shutdown(SocketShutdown.Both);
                    m_connection.Close();
                    m_connection = null;
                }
                if (m_messageQ != null)
                {
                    // Pending unhandled messages are discarded. The trigger is set so a queue
                    // thread blocked in WaitOne wakes up, sees m_bConnected false and exits before
                    // the Join below.
                    m_messageQ.Clear();
                    m_messageQ = null;
                    if (m_triggerMessageQueue != null)
                    {
                        m_triggerMessageQueue.Set();
                    }
                }
                if (m_tHandleMessageQueue != null)
                {
                    if (m_tHandleMessageQueue.IsAlive)
                        m_tHandleMessageQueue.Join(500);
                }
                m_tHandleMessageQueue = null;
            }
        }

        /// <summary>
        /// Send Message
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected OpenInterfaceResponseMessage SendMessageAndWait(OpenInterfaceMessage msg)
        {
            // Returns null when not connected, when sending fails, or when no response arrives
            // within 5000 ms. The event is reset before sending: resetting it afterwards could
            // wipe out a response that arrived quickly, and a stale signal left set from an
            // earlier call would end the wait early.
            OpenInterfaceResponseMessage respMsg = null;
            if (m_bConnected)
            {
                m_responseReceived.Reset();
                if (SendMessage(msg) == true)
                {
                    // wait for response
                    if (m_responseReceived.WaitOne(TIMEOUT, true))
                    {
                        // The slot is cleared after taking it so the next call cannot pick up this
                        // response.
                        respMsg = m_responseMessage;
                        m_responseMessage = null;
                    }
                }
            }
            return respMsg;
        }
        protected bool SendMessage(OpenInterfaceMessage msg)
        {
            // Returns false when not connected, when msg is null, or when Send throws
            // SocketException.
            bool bSent = false;
            if (m_bConnected && msg != null)
            {
                // The buffer is exactly msg.Size bytes, and a MemoryStream over a fixed array
                // cannot grow. Marshal writing past Size therefore throws NotSupportedException,
                // and writing less sends trailing zero bytes.
                byte[] buffer = new byte[msg.Size];
                // convert the message to byte[]
                using (BinaryWriter bWriter = new BinaryWriter(new MemoryStream(buffer)))
                {
                    msg.Marshal(bWriter);
                }
                try
                {
                    // sending
                    lock (m_sendingLock)
                    {
                        m_connection.Send(buffer);
                    }
                    // Stamped only on success; the heartbeat skips its keep-alive while this is
                    // less than 3000 ms old.
                    m_lastMessageSendTime = Environment.TickCount;
                    bSent = true;
                }
                catch (SocketException)
                {
                }
            }
            return bSent;
        }
        #endregion
        #region Private methods

        private void StartReceiving()
        {
            // A SocketException ends the thread quietly without calling OnConnectionLost, so
            // ConnectionBroken is then left to the heartbeat's silence check.
            try
            {
                // Chunks of up to 256 bytes are appended to the 128 KiB msgBuffer, which holds the
                // current message followed by any bytes of the next one.
                byte[] recvBuffer = new byte[BUFFER_SIZE];
                byte[] msgBuffer = new byte[MAX_MESSAGE_SIZE];
                // Count of valid bytes at the start of msgBuffer; it may extend past the current
                // message into the next.
                uint totalBytesReceived = 0;
                while (m_bConnected)
                {
                    // MaxValue means the header is not parsed yet. With lengthOfMsg at MaxValue,
                    // the inner loop keeps reading until 8 bytes are held.
                    uint classId = UInt32.MaxValue, lengthOfMsg = UInt32.MaxValue;
                    // Bytes left over from the previous message may already contain the next
                    // header.
                    if (totalBytesReceived >= PR_OIP_HEADER_SIZE)
                    {
                        // extract classId and length of the message received
                        classId = BitConverter.ToUInt32(msgBuffer, CLASSID_OFFSET);
                        lengthOfMsg = BitConverter.ToUInt32(msgBuffer, LENGTH_OFFSET);
                    }

                    // Reads until the whole declared message is held. Once a header declares more
                    // than MAX_MESSAGE_SIZE, for example 200000, the loop stops so the check below
                    // can discard the data.
                    while (totalBytesReceived < lengthOfMsg && m_bConnected && (lengthOfMsg <= MAX_MESSAGE_SIZE || totalBytesReceived < PR_OIP_HEADER_SIZE))
                    {
                        Array.Clear(recvBuffer, 0, recvBuffer.Length);
                        // The free space is never zero here, because the loop runs only while
                        // fewer bytes are held than an allowed length, or fewer than 8.
                        int bytesToReceive = (int)Math.Min((uint)recvBuffer.Length, (uint)msgBuffer.Length - totalBytesReceived);
                        int bytesReceived = m_connection.Receive(recvBuffer, 0, bytesToReceive, SocketFlags.None);
                        // Zero bytes means the peer closed the connection. OnConnectionLost then
                        // runs Terminate, which clears m_bConnected and ends both loops.
                        if (bytesReceived > 0)
                        {
                            // accumulate the data
                            Array.Copy(recvBuffer, 0, msgBuffer, totalBytesReceived, bytesReceived);
                            totalBytesReceived += (uint)bytesReceived;

                            // The header is parsed once, as soon as the eighth byte arrives.
                            if (classId == UInt32.MaxValue || lengthOfMsg == UInt32.MaxValue)
                            {
                                if (totalBytesReceived >= PR_OIP_HEADER_SIZE)
                                {
                                    // extract classId and length of the message received
                                    classId = BitConverter.ToUInt32(msgBuffer, CLASSID_OFFSET);
                                    lengthOfMsg = BitConverter.ToUInt32(msgBuffer, LENGTH_OFFSET);
                                }
                            }
                        }
                        else if (m_bConnected)
                        {
                            OnConnectionLost();
                        }
                    }
                    if (m_bConnected)
                    {
                        // A length below 8 or above 131072 cannot be framed. Every held byte is
                        // dropped, including any following data, and the next byte read is treated
                        // as a new header.
                        if (lengthOfMsg < PR_OIP_HEADER_SIZE || lengthOfMsg > MAX_MESSAGE_SIZE)
                        {// mal-formed message length, discard the accumulated bytes
                            totalBytesReceived = 0;
                        }
                        else if (msgBuffer.Length >= lengthOfMsg)
                        {
                            // The reader sees only the body. For a declared length of 20, it
                            // covers the 12 bytes at offsets 8 to 19.
                            using (BinaryReader msgReader = new BinaryReader(new MemoryStream(msgBuffer, PR_OIP_HEADER_SIZE, (int)lengthOfMsg - PR_OIP_HEADER_SIZE)))
                            {

                                OpenInterfaceMessage msg = OpenInterfaceClassMarshaller.GetMessage(classId,lengthOfMsg, msgReader) as OpenInterfaceMessage;

                                if (msg != null)
                                {
                                    // Only successfully built messages refresh the receive stamp,
                                    // so unparseable traffic does not keep the heartbeat
                                    // satisfied.
                                    m_lastMessageReceivedTime = Environment.TickCount;
                                    HandleMessageInternal(msg);
                                }
                                else
                                {// mal-formed message, discard the accumulated bytes
                                    // Setting the length to everything held makes the removal
                                    // below empty the buffer.
                                    lengthOfMsg = totalBytesReceived;
                                }
                            }
                            // remove the data read
                            totalBytesReceived -= lengthOfMsg;
                            Array.Copy(msgBuffer, lengthOfMsg, msgBuffer, 0, totalBytesReceived);
                        }
                    }
                }
            }
            catch (SocketException)
            {
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread every 3000 ms. The connection counts as lost when nothing
        /// has been received for more than 15000 - 3000 = 12000 ms. Otherwise a keep-alive is sent
        /// if nothing has gone out for more than 3000 ms, and a failed send also counts as a lost
        /// connection.
        /// </summary>
        private void OnHeartBeatTimeElapsed(object source, ElapsedEventArgs e)
        {
            // check if the actual connection is broken
            if (Environment.TickCount - m_lastMessageReceivedTime > (CONNECTIONLOSTTIME - HEARTBEAT_INTERVAL))
            {
                OnConnectionLost();
            }
            else if (Environment.TickCount - m_lastMessageSendTime > HEARTBEAT_INTERVAL)
            {
                if (SendMessage(new OIP_KeepAlive()) == false)
                    OnConnectionLost();
            }
        }
        private void OnConnectionLost()
        {
            // Terminate runs before the event so both threads are already stopping when
            // subscribers are notified.
            Terminate();
            if( ConnectionBroken != null && m_bCanSendConnectionLost )
            {
                ConnectionBroken(this, EventArgs.Empty);
            }
        }
        private void HandleMessageInternal(OpenInterfaceMessage msg)
        {
            // A response goes straight into the slot and wakes the waiting sender on the receiver
            // thread. Everything else is queued for the queue thread.
            if (msg.IsResponse)
            {
                m_responseMessage = msg as OpenInterfaceResponseMessage;
                m_responseReceived.Set();
            }
            else
            {
                lock (m_locker)
                {
                    // After Terminate the queue is null, so the message is dropped.
                    if (m_messageQ != null)
                        m_messageQ.Enqueue(msg);
                }
                if (m_triggerMessageQueue != null)
                {
                    m_triggerMessageQueue.Set();
                }
            }
        }

        private void HandleMessageQueue()
        {
            while (m_bConnected)
            {
                // Blocks until a message is queued or Terminate sets the trigger. After Terminate
                // the outer loop sees m_bConnected false and exits.
                m_triggerMessageQueue.WaitOne(); // wait here until message received or terminated
                if (m_messageQ != null)
                {
                    bool bWhile = true;
                    // for each message received, handle it
                    while(bWhile)
                    {
                        OpenInterfaceMessage msg = null;
                        // Dequeues one message under the lock, but the handler runs outside it, so
                        // a slow handler does not block the receiver from enqueueing.
                        lock (m_locker)
                        {
                            if(m_messageQ != null && m_messageQ.Count > 0)
                            {
                                msg = m_messageQ.Dequeue();
                            }
                        }
                        if (msg != null)
                        {
                            MethodToInvoke method;
                            // Lookup by exact runtime type; a message without a registered handler
                            // is simply discarded.
                            if (m_messageHandlers.TryGetValue(msg.GetType(), out method))
                            {
                                    method(msg);
                            }
                        }
                        else
                        {
                            bWhile = false;
                        }
                    }
                    lock (m_locker)
                    {
                        // The reset happens only under the lock and only when the queue is empty.
                        // A message enqueued after the last dequeue keeps the event set, so it is
                        // not left waiting.
                        if(m_triggerMessageQueue != null && (m_messageQ == null || m_messageQ.Count == 0))
                            m_triggerMessageQueue.Reset();
                    }
                }
            }
        }
        #endregion
    }
}
