using System;
using System.Threading;
using System.IO;
using System.Collections.Generic;
using System.Timers;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    /// <summary>
	/// Class takes care of opening the network connection, sending, receiving and closing.
	/// For internal use only.
	/// </summary>
	public abstract class OpenInterfaceNetConnection : IDisposable
	{
		/// <summary>
		/// Default port number for non-secure connection.
		/// </summary>
		protected const int GOBIPORT_NONSECURE = 9401;
		
		/// <summary>
		/// Default port number for secure connection.
		/// </summary>
		protected const int GOBIPORT_SECURE = 9403;
		
		/// <summary>
		/// The default separator for multi item strings.
		/// </summary>
		protected const string ITEMSEPARATOR = ",";

		/// <summary>
		/// The maximum expected message size.
		/// </summary>
		private const int MAX_MESSAGE_SIZE = 131072;

		/// <summary>
		/// Receive buffer size.
		/// </summary>
		private const int BUFFER_SIZE = 256;

		/// <summary>
		/// The input stream
		/// </summary>
		private Stream m_connection;

		/// <summary>
		/// True if conncted.
		/// </summary>
		private bool m_bConnected = false;

		/// <summary>
		/// True if response received.
		/// </summary>
		private ManualResetEvent m_responseReceived = new ManualResetEvent(false);

		/// <summary>
		/// Response message. Storage for response messages.
		/// </summary>
		private OpenInterfaceResponseMessage m_responseMessage;
		
		/// <summary>
		/// Keep alive timer.
		/// </summary>
		private System.Timers.Timer m_heartBeatTimer;
				
		/// <summary>
		/// Receiver thread.
		/// </summary>
		private Thread m_tReceiverThread;
		
		/// <summary>
		/// Check boolean for sending internal connection-lost event.
		/// </summary>
		private bool m_bCanSendConnectionLost;
				
		/// <summary>
		/// Thread for handling oim messages.
		/// </summary>
		private Thread m_tHandleMessageQueue;
		
		/// <summary>
		/// Queue for storing incoming oim messages, to be handled in separate thread.
		/// </summary>
		private Queue<OpenInterfaceMessage> m_messageQ;
		
		/// <summary>
		/// Trigger for signalling new messages to thread for handling message queue.
		/// </summary>
		private ManualResetEvent m_triggerMessageQueue = new ManualResetEvent(false);
		
		/// <summary>
		/// Last message sent time reference.
		/// </summary>
		private int m_lastMessageSendTime = Environment.TickCount;
		
		/// <summary>
		/// Last message received time reference.
		/// </summary>
		private int m_lastMessageReceivedTime = Environment.TickCount;
        /// <summary>
        /// How long SendMessageAndWait waits for a response, in milliseconds.
        /// </summary>
        private const int CONNECTIONLOSTTIME = 15000;

        /// <summary>
		/// Mapping oim message type and delegate to invoke.
		/// </summary>
		private Dictionary<Type, MethodToInvoke> m_messageHandlers = new Dictionary<Type, MethodToInvoke>();
		
		/// <summary>
		/// Boolean indicating object has been disposed.
		/// </summary>
		private bool m_bDisposed;

		/// <summary>
		/// Locker object for syncing thread actions.
		/// </summary>
		private object m_locker = new object();
        
		/// <summary>
		/// Lock object for sending.
		/// </summary>
		private object m_sendingLock = new object();

		/// <summary>
		/// Lock object for blocking sendmessageandwait
		/// </summary>
		private object m_receiveLock = new object();

		/// <summary>
		/// Offset to the class id in the message
		/// </summary>
		private const int CLASSID_OFFSET = 0;

		/// <summary>
		/// Offset to the message length in the message
		/// </summary>
		private const int LENGTH_OFFSET = 4;

		/// <summary>
		/// Protocol Header Size
		/// </summary>
		private const int PR_OIP_HEADER_SIZE = 8;

		/// <summary>
		/// Interval time for keep alive message. Specified in milliseconds.
		/// </summary>
		private const double HEARTBEAT_INTERVAL = 3000;

		/// <summary>
		/// The poll interval for a pending read. It lets the receive loop recheck m_bConnected
		/// every 100 ms, well inside the 500 ms Join in Terminate.
		/// </summary>
		private const int STREAM_READ_TIMEOUT = 100;

		/// <summary>
		/// OpenInterfaceNetConnection destructor.
		/// </summary>
		~OpenInterfaceNetConnection()
		{
			// Passes false so the finalizer touches only m_bDisposed. The timer and wait handles
			// may already have been finalized.
			Dispose(false);				
		}
		
        /// <summary>
		/// Default constructor, prevent others from instantiating object.
		/// </summary>
		protected OpenInterfaceNetConnection()
		{
		}

		#region IDisposable Members

		/// <summary>
		/// Called when connection is being disposed.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Called when the connection is being disposed.
		/// </summary>
		/// <param name="disposing">True when explicitely called, false when called by the finalizer.</param>
		protected virtual void Dispose(bool disposing)
		{
			if(!m_bDisposed) 
			{
				if(disposing) 
				{
					// Dispose managed resources.
					lock(m_locker) 
					{ 
						if(m_heartBeatTimer != null)
						{
							m_heartBeatTimer.Dispose();
							m_heartBeatTimer = null;				
						}

						if(m_triggerMessageQueue != null)
						{
							m_triggerMessageQueue.Close();
							m_triggerMessageQueue = null;
						}
				
						if(m_responseReceived != null)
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

		#region Protected methods		

		/// <summary>
		/// Method to register handler for a certain oim type.
		/// </summary>
		/// <param name="msgType">Type of message.</param>
		/// <param name="del">Method to invoke.</param>
		protected void RegisterMessageDelegate(Type msgType, MethodToInvoke del)
		{
			// This replaces any earlier handler for the same type. Dispatch matches the exact
			// runtime type of the message.
			m_messageHandlers[msgType] = del;
		}

		/// <summary>
		/// Try to set connection with sc, and start receiver and sender threads.
		/// </summary>
		/// <param name="s">Stream.</param>
		protected void Initialize(Stream s)
		{
			// This is set before the threads start, because both of their loops run only while it
			// is true.
			m_bConnected = true;

			// A fresh queue is made on every connect. Terminate clears and nulls it.
			m_messageQ = new Queue<OpenInterfaceMessage>();
						
			// Threads are created only when their field is null. Terminate nulls both fields, so a
			// reconnect after Terminate starts new threads.
			if(m_tHandleMessageQueue == null)
			{
				m_tHandleMessageQueue = new Thread(new ThreadStart(HandleMessageQueue));
				m_tHandleMessageQueue.Name = "MessageQueueWorker";
				m_tHandleMessageQueue.IsBackground = true;
				m_tHandleMessageQueue.Start();
			}

			// This is assigned before the receiver thread starts, since StartReceiving reads from
			// it.
			m_connection = s;
			
			if(m_tReceiverThread == null) 
			{
				m_tReceiverThread = new Thread(new ThreadStart(StartReceiving));
				m_tReceiverThread.Name = "OIMessageReceive";
				m_tReceiverThread.IsBackground = true;
				m_tReceiverThread.Start();
			}

			//start keep alive timer
			if (m_heartBeatTimer == null)
			{
				m_heartBeatTimer = new System.Timers.Timer(HEARTBEAT_INTERVAL);
				m_heartBeatTimer.AutoReset = true;
				m_heartBeatTimer.Elapsed += new ElapsedEventHandler(OnHeartBeatTimeElapsed);
				m_heartBeatTimer.Start();
			}			
		}
		
		/// <summary>
		/// Terminate all threads and close the socket connection.
		/// </summary>
		protected void Terminate()
		{
			// Cleared first and outside the lock, so the receive and queue loops stop at their
			// next check.
			m_bConnected = false;
			
			lock(m_locker)
			{
				if(m_heartBeatTimer != null)
				{
					m_heartBeatTimer.Elapsed -= new ElapsedEventHandler(OnHeartBeatTimeElapsed);
					m_heartBeatTimer.Stop();
					m_heartBeatTimer.Dispose();
					m_heartBeatTimer = null;				
				}
				
				if(m_tReceiverThread != null && m_tReceiverThread.IsAlive)
				{
					m_tReceiverThread.Join(500);
				}
				m_tReceiverThread = null;
				
				if(m_connection != null) 
				{
					m_connection.Close();
					m_connection = null;
				}
								
				if(m_messageQ != null)
				{
					m_messageQ.Clear();
					m_messageQ = null;
					
					// Trigger m_tHandleMessageQueue to finish.
					if(m_triggerMessageQueue != null) 
					{
						// Wakes the queue thread out of WaitOne so it sees m_bConnected is false
						// and exits.
						m_triggerMessageQueue.Set();
					}
				}

				if(m_tHandleMessageQueue != null && m_tHandleMessageQueue.IsAlive)
				{
					m_tHandleMessageQueue.Join(500);
				}
				m_tHandleMessageQueue = null;
			}
		}
		
		/// <summary>
		/// Send an OIM and wait for a response OIM. The OIM must satisfy the following requirements:
		/// <br>- The OIM must be an instance of a class derived from OpenInterfaceMethodMessage.</br>
		/// <br>- The response should be directly available on sending of the OIM.</br>
		/// <br>-> This methods waits for the response.</br>
		/// </summary>
		/// <param name="msg">Message to send.</param>
		/// <returns>The response, or null when not connected, not sent or no response in time.</returns>
		protected OpenInterfaceResponseMessage SendMessageAndWait(OpenInterfaceMessage msg)
		{
			OpenInterfaceResponseMessage result = null;
			
			if(m_bConnected) 
			{
				// Lock the method body, to support synchronous methods.
				lock (m_receiveLock)
				{																
					// The enclosing lock allows only one request to wait at a time, because only
					// one response slot exists. The event is reset so an earlier signal cannot end
					// this wait early.
					m_responseReceived.Reset();												
					
					// Send message.
					if(SendMessage(msg)) 
					{						
						// Wait for response.
						if(m_responseReceived.WaitOne(CONNECTIONLOSTTIME, true)) 
						{ 
							// The slot is cleared after it is taken, so the next caller cannot
							// receive this response.
							result = m_responseMessage; 
							m_responseMessage = null;
						}
					}
				}												
			}
			
			return result;
		}

		/// <summary>
		/// Send an OIM. The OIM must satisfy the following requirements:
		/// <br>- The OIM must be an instance of a class derived from OpenInterfaceMessage.</br>
		/// <br>- A response is not directly availabe on sending of the OIM.</br>
		/// </summary>
		/// <param name="msg">Message to send.</param>
		/// <returns>True if the OIM was sent.</returns>
		protected bool SendMessage(OpenInterfaceMessage msg)
		{
			bool bResult = false;
			
			if(m_bConnected) 
			{				
				// Marshal the OIM to the output stream.
				byte[] buf = new byte[msg.Size];
				// The buffer is exactly msg.Size bytes. Marshal must write no more than that,
				// because a MemoryStream over a fixed array cannot grow and throws
				// NotSupportedException, which is not caught here.
				BinaryWriter bw = new BinaryWriter(new MemoryStream(buf));
				msg.Marshal(bw);
																
				// Send to output stream.				
				try
				{
					// Serializes writes so that the heartbeat timer thread and callers never
					// interleave bytes on the stream.
					lock(m_sendingLock)
					{
						m_connection.Write(buf, 0, buf.Length);
					}
					// The heartbeat reads this to skip a keep-alive when something was sent
					// recently.
					m_lastMessageSendTime = Environment.TickCount;
					// Reached only if Write did not throw. An IOException leaves the result false,
					// and the heartbeat treats false as a lost connection.
					bResult = true;
				}
				catch(IOException) 
				{
				}				
			}
			
			return bResult;
		}

		#endregion

		#region Public events

		/// <summary>
		/// Event, fires when connection is broken.
		/// </summary>
		public event EventHandler ConnectionBroken;

		#endregion

		#region Public properties
		
		/// <summary>
		/// returns connectionstate.
		/// </summary>
		protected bool IsConnected 
		{
			get { return m_bConnected; }
		}
		
		/// <summary>
		/// Returns/Sets boolean for sending internal connection-lost event.
		/// </summary>
		protected bool CanSendConnectionLost 
		{
			get { return m_bCanSendConnectionLost; }
			set { m_bCanSendConnectionLost = value; }
		}

		#endregion
		
		#region Private methods
		/// <summary>
		/// This method handles the complete process of reading an OIM from the input stream. After reading, the result is
		/// handled by the method HandleMessage().
		/// </summary>
		private void StartReceiving()
		{			
			// Any exception ends this thread without raising ConnectionBroken. The heartbeat then
			// reports the loss once 12 s pass with no received message.
			try
			{
				// Reads arrive in chunks of up to 256 bytes. The data buffer gathers them and may
				// hold the start of the next message after the current one.
				byte[] buffer = new byte[BUFFER_SIZE];
				byte[] data = new byte[MAX_MESSAGE_SIZE];
				uint dataLen = 0;

				while (m_bConnected)
				{
					//We need to have the complete preamble first before we can create the oim.
					uint length = uint.MaxValue;
					// uint.MaxValue marks the header as not yet known, which keeps the read loop
					// going until 8 bytes have arrived.
					uint classid = uint.MaxValue;
					// Bytes left over from the previous message may already contain the next
					// header.
					if (dataLen >= PR_OIP_HEADER_SIZE) //PR_OIP_HEADER_SIZE
					{
						classid = BitConverter.ToUInt32(data, CLASSID_OFFSET);
						length = BitConverter.ToUInt32(data, LENGTH_OFFSET);
					}

					Task<int> readtask = null;

					// Reads until the whole message, header included, is buffered. A length of 20
					// needs dataLen of at least 20: 8 header bytes plus a 12-byte payload.
					while(dataLen<length && m_bConnected && (length <= MAX_MESSAGE_SIZE ||	length == uint.MaxValue))
                    {
						// A read still pending after a timeout is kept, and a new ReadAsync is
						// issued only after it completes, so reads never overlap.
						if(readtask == null)
							readtask = m_connection.ReadAsync(buffer, 0, buffer.Length);

						// The bounded wait lets the loop notice Terminate between reads.
						if (readtask.Wait(STREAM_READ_TIMEOUT))
						{
							int read = readtask.Result;
							readtask = null;

							// A read of zero bytes means the stream has ended, which is treated as
							// a lost connection.
							if (read > 0)
							{
								Array.Copy(buffer, 0, data, dataLen, read);

								dataLen += (uint)read;
								// The header is parsed once, as soon as 8 bytes are buffered.
								if (classid == uint.MaxValue || length == uint.MaxValue)
								{
									//We need to have the complete preamble first before we can create the oim.
									if (dataLen >= PR_OIP_HEADER_SIZE) //PR_OIP_HEADER_SIZE
									{
										classid = BitConverter.ToUInt32(data, CLASSID_OFFSET);
										length = BitConverter.ToUInt32(data, LENGTH_OFFSET);
									}
								}
							}
							else if (m_bConnected)
							{
								OnConnectionLost();
							}
						}
					}
					
					if (m_bConnected && (ulong)data.Length >= (ulong)length)
					{
						OpenInterfaceMessage msg = null;
						// A length below the header size cannot hold a message, so no parse is
						// tried.
						if (length >= PR_OIP_HEADER_SIZE)
						{
							// The reader sees only this message's payload, so Unmarshal cannot
							// read into the next message. A length of 20 gives 12 bytes starting
							// at offset 8.
							BinaryReader reader = new BinaryReader(new MemoryStream(data, PR_OIP_HEADER_SIZE, (int)length - PR_OIP_HEADER_SIZE));

							msg = OpenInterfaceClassMarshaller.GetMessage(classid, length, reader) as OpenInterfaceMessage;
						}

						if (msg != null)
						{
							// Only successfully parsed messages refresh the receive time that the
							// heartbeat checks.
							m_lastMessageReceivedTime = Environment.TickCount;
							HandleMessageInternal(msg);
						}
						else
						{
							//no correct message was found! Just skip this message
							if (length < PR_OIP_HEADER_SIZE)
								length = dataLen;
						}

						// Moves the bytes after this message to the front. With dataLen 30 and
						// length 20, 10 bytes move to index 0 and are parsed on the next pass.
						dataLen -= length;
						Array.Copy(data, length, data, 0, dataLen);
					}
				}
										
			}
			catch(Exception) 
			{
				// End of stream! Connection lost? Ignore!
			}
		}
		
		/// <summary>
		/// Runs on a timer thread every 3000 ms. Twelve seconds with nothing received counts as
		/// lost. Otherwise a keep-alive is sent if nothing has gone out for more than 3000 ms.
		/// </summary>
		private void OnHeartBeatTimeElapsed(Object source, ElapsedEventArgs e)
		{			
			// see if the SC has send a message the last 12 seconds. If not, connection is lost			
			if(Environment.TickCount - m_lastMessageReceivedTime > (HEARTBEAT_INTERVAL * 4))
			{
				OnConnectionLost();
			}
			else
			{
				// send keep alive only when we havent sent a message for 3 seconds
				if((Environment.TickCount - m_lastMessageSendTime > HEARTBEAT_INTERVAL) && !SendMessage(new OIP_KeepAlive()))
				{
					OnConnectionLost();
				}
			}
		}

		/// <summary>
		/// Handle connection lost.
		/// </summary>
		private void OnConnectionLost()
		{
			// Terminate runs before the event fires, so handlers see the connection closed and may
			// call Initialize again. The event is raised only when CanSendConnectionLost is true.
			Terminate();
			
			if(ConnectionBroken != null && m_bCanSendConnectionLost)
			{
				ConnectionBroken(this, EventArgs.Empty);
			}		
		}
				
		/// <summary>
		/// Handle received message. If it is a response, directly inform waiting caller, else stack oim.
		/// </summary>
		/// <param name="msg">Message to handle.</param>
		private void HandleMessageInternal(OpenInterfaceMessage msg)
		{					
			// Responses skip the queue and go straight to the waiting SendMessageAndWait. Only the
			// latest response is kept.
			if(msg.IsResponse) 
			{															
				// If it is a response, send it directly.
				m_responseMessage = msg as OpenInterfaceResponseMessage;
				m_responseReceived.Set();
			} 
			else 
			{				
				// Can be events or notifications. Specific for PRAESENSA these are all sent as commands.
				lock(m_locker) 
				{
					m_messageQ.Enqueue(msg);					
				}
				// Other messages are handled on the queue thread, so a slow handler never stalls
				// receiving or delays a response.
				if(m_triggerMessageQueue != null)
				{
					m_triggerMessageQueue.Set();
				}
			}							
		}
		
		/// <summary>
		/// Handle messages on queue. Note that this thread will only get signals, when oims are on queue.
		/// This trigger is done with the queue lock, so when entering queue handling method, the queue is not null!
		/// </summary>
		private void HandleMessageQueue()
		{					
			while(m_bConnected) 
			{				
				// Wait for messages.
				m_triggerMessageQueue.WaitOne();				
				// Null here means Terminate has run. The outer loop then ends because m_bConnected
				// is false.
				if(m_messageQ != null) 
				{					
					bool bContinue = true;					
					while(bContinue)
					{
						// Messages are dequeued one at a time under the lock, and the handler runs
						// outside it. Receiving therefore continues even while a handler calls
						// SendMessageAndWait.
						OpenInterfaceMessage oim = null;
						lock(m_locker)
						{
							if(m_messageQ != null && m_messageQ.Count >0)
							{								
								oim = m_messageQ.Dequeue();								
							}
						}
						
						if(oim != null) 
						{
							// Get delegate method to execute.
							if(m_messageHandlers.TryGetValue(oim.GetType(), out MethodToInvoke method)) 
							{
								// A message with no handler registered for its exact type is
								// dropped.
								method(oim);															
							}												
						}
						else
						{
							bContinue = false;
						}												
					}
					lock(m_locker)
					{
						// The reset happens only when the queue is empty, checked under the same
						// lock as Enqueue. A message added after the drain keeps the event set and
						// is not missed.
						if(m_triggerMessageQueue != null && (m_messageQ == null || m_messageQ.Count == 0)) 
						{
							m_triggerMessageQueue.Reset();							
						}
					}										
				}
			}
		}
		
		#endregion

		#region Private and protected members
		
		/// <summary>
		/// Method delegate to invoke.
		/// </summary>
		protected delegate void MethodToInvoke(OpenInterfaceMessage msg);

		#endregion
	}
}
