/*
 * Streams server-sent events to HTTP clients whose requests the host keeps open, keyed by each
 * request's connection id. AddEventClient registers a client and writes three startup frames to
 * it. SendMessage serializes an event once and writes it either to one client or to every client
 * that passes a local/remote filter, and Start runs a background thread that pings every five
 * seconds until Stop. WaitForDisconnect blocks until the request is aborted and then runs the
 * connection-closed callbacks but leaves the client registered; RemoveEventClient drops it.
 */
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;

namespace Ixdalin.CalnoTor.Utilities
{
    public class EventServer : IEventServer
    {
        #region Components

        private class EventClient
        {
            private readonly EventServer m_parent;
            private HttpContext m_context;
            /// <summary>
            /// Computed once when the client is built, so the destination filter in SendMessage
            /// never reads the request again.
            /// </summary>
            private bool m_isLocalHost;
            /// <summary>
            /// Allows one write at a time per client, so a heartbeat and a broadcast on different
            /// threads cannot interleave the bytes of two frames on the same response body.
            /// </summary>
            private readonly SemaphoreSlim m_sendLock = new SemaphoreSlim(1, 1);

            #region Contructor

            public EventClient(EventServer parent, HttpContext context)
            {
                m_parent = parent;
                m_context = context;
                m_isLocalHost = context.IsLocalRequest();
            }

            #endregion

            #region Properties

            public string Id
            {
                get
                {
                    return m_context.Connection.Id;
                }
            }

            public bool IsLocalHost
            {
                get
                {
                    return m_isLocalHost;
                }
            }

            public WaitHandle AbortedWaitHandle
            {
                get
                {
                    return m_context.RequestAborted.WaitHandle;
                }
            }

            #endregion

            /// <summary>
            /// Flushes after writing so the frame reaches the client at once instead of staying
            /// buffered. Any write or flush error is swallowed, so a broken connection never fails
            /// a broadcast or the startup sequence, and the semaphore is always released.
            /// </summary>
            public async Task SendMessage(string eventString)
            {
                await m_sendLock.WaitAsync().ConfigureAwait(true);
                try
                {
                    await m_context.Response.WriteAsync(eventString, Encoding.UTF8).ConfigureAwait(true);
                    await m_context.Response.Body.FlushAsync().ConfigureAwait(true);
                }
                catch (System.Exception)
                {
                    // silently ignored 
                }
                finally
                {
                    m_sendLock.Release();
                }
            }
        }

        #endregion

        #region Fields

        private bool m_isDevelopment;
        private string m_stream;
        private ILogging m_logger;

        /// <summary>
        /// Delay in milliseconds between pings; the worker sleeps before each send, so the first
        /// ping goes out five seconds after Start.
        /// </summary>
        private static int HEARTBEAT_TIMEOUT = 5000;
        private bool m_sendHeartbeats;
        private Thread m_pingThread;
        private static readonly JsonSerializerOptions EVENT_SERIALIZE_OPTIONS = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
        private static readonly PingEvent PING_EVENT = new PingEvent();
        private static readonly AppVersionEvent APP_VERSION_EVENT = new AppVersionEvent();
        /// <summary>
        /// Static initializers run in textual order, so the serializer options and the version
        /// event already exist when this frame is built once and shared by all clients.
        /// </summary>
        private static readonly string APP_VERSION_EVENT_STRING = GetEventString(APP_VERSION_EVENT);
        private Dictionary<string, EventClient> m_eventClients = new Dictionary<string, EventClient>();
        private List<IEventServer.OnConnectionClosed> m_connectionClosedDelegates = new List<IEventServer.OnConnectionClosed>();
        private readonly object m_locker = new object();

        #endregion

        #region Constructor

        /// <summary>
        /// A null, empty or whitespace stream name throws ArgumentNullException; the logger may be
        /// null, and every log call checks it.
        /// </summary>
        public EventServer(bool isDevelopment, string stream, ILogging logger)
        {
            if (string.IsNullOrWhiteSpace(stream))
            {
                throw new System.ArgumentNullException("stream");
            }
            m_isDevelopment = isDevelopment;
            m_stream = stream;
            m_logger = logger;
        }

        #endregion

        #region Properties

        public string Stream
        {
            get
            {
                return m_stream;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates the heartbeat thread only when none exists yet. It is a background thread, so it
        /// does not keep the process alive.
        /// </summary>
        public void Start()
        {
            if (m_pingThread == null)
            {
                m_sendHeartbeats = true;
                m_pingThread = new Thread(HeartbeatWorker);
                m_pingThread.IsBackground = true;
                m_pingThread.Name = "EventServer.Heartbeats";
                m_pingThread.Start();
            }
        }

        /// <summary>
        /// Clears the flag the worker checks and joins it, which can block for up to one heartbeat
        /// interval plus one send.
        /// </summary>
        public void Stop()
        {
            m_sendHeartbeats = false;
            if (m_pingThread != null)
            {
                m_pingThread.Join();
            }
            m_eventClients.Clear();
        }

        /// <summary>
        /// Null callbacks are ignored, and a delegate equal to one already registered is not added
        /// again, so it runs once per disconnection.
        /// </summary>
        public void RegisterConnectionClosedCallback(IEventServer.OnConnectionClosed callback)
        {
            if (callback != null)
            {
                lock (m_connectionClosedDelegates)
                {
                    if (!m_connectionClosedDelegates.Contains(callback))
                    {
                        m_connectionClosedDelegates.Add(callback);
                    }
                }
            }
        }

        public void UnregisterConnectionClosedCallback(IEventServer.OnConnectionClosed callback)
        {
            if (callback != null)
            {
                lock (m_connectionClosedDelegates)
                {
                    m_connectionClosedDelegates.Remove(callback);
                }
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if a client with the same connection id is
        /// already registered. Each Wait below blocks until its frame is written or its error is
        /// swallowed, so the frames go out in order: connection id, application version,
        /// development flag.
        /// </summary>
        public string AddEventClient(HttpContext context)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }
            EventClient client = new EventClient(this, context);
            lock (m_locker)
            {
                m_eventClients.Add(client.Id, client);
            }
            if (m_logger != null)
            {
                m_logger.LogInfo("Added client with id {0} (now {1} client(s))", client.Id, m_eventClients.Count);
            }

            // client identifier
            if (m_logger != null)
            {
                m_logger.LogDebug("Send connection id {0} to new client", client.Id);
            }
            client.SendMessage(GetEventString(new ConnectionIdEvent(client.Id))).Wait();

            // application version
            if (m_logger != null)
            {
                m_logger.LogDebug("Send application version {0} to new client", APP_VERSION_EVENT.data);
            }
            client.SendMessage(APP_VERSION_EVENT_STRING).Wait();

            // development state
            if (m_logger != null)
            {
                m_logger.LogDebug("Send development state {0} to new client", m_isDevelopment);
            }
            client.SendMessage(GetEventString(new DevelopmentStateEvent(m_isDevelopment))).Wait();

            return client.Id;
        }

        /// <summary>
        /// Blocks the calling thread until the client's request aborts, then runs the callbacks on
        /// that same thread. An unknown id returns at once and notifies no one.
        /// </summary>
        public void WaitForDisconnect(string clientId)
        {
            EventClient client = null;
            lock (m_locker)
            {
                if (m_eventClients.ContainsKey(clientId))
                {
                    client = m_eventClients[clientId];
                }
            }
            if (client != null)
            {

                // block until the client closed connection
                client.AbortedWaitHandle.WaitOne();

                // notify disconnection
                NotifyConnectionClosed(client.Id);
            }
        }

        /// <summary>
        /// Unknown ids are ignored. Removal only stops future sends and does not raise the
        /// connection-closed callbacks.
        /// </summary>
        public void RemoveEventClient(string clientId)
        {
            lock (m_locker)
            {
                if (m_eventClients.ContainsKey(clientId))
                {
                    m_eventClients.Remove(clientId);
                    if (m_logger != null)
                    {
                        m_logger.LogInfo("Removed client {0} (now {1} client(s))", clientId, m_eventClients.Count);
                    }
                }
            }
        }

        /// <summary>
        /// A client matches if LocalHost is set and it is local, or if RemoteHosts is set and it is
        /// remote, so each client is written to at most once.
        /// </summary>
        public void SendMessage(ServerSentEvent evt, EventClientDestinations destinations)
        {
            if (evt != null)
            {
                IList<Task> tasks = new List<Task>();
                lock (m_locker)
                {
                    if (m_logger != null)
                    {
                        m_logger.LogDebug("Send event of type {0} to {1} clients", evt.type, m_eventClients.Count);
                    }
                    string eventString = GetEventString(evt);
                    foreach (KeyValuePair<string, EventClient> pair in m_eventClients)
                    {
                        if ((destinations.HasFlag(EventClientDestinations.LocalHost) && pair.Value.IsLocalHost) ||
                            (destinations.HasFlag(EventClientDestinations.RemoteHosts) && !pair.Value.IsLocalHost))
                        {
                            // Sends start under the lock, but the wait happens after the lock is
                            // released, so slow connections do not hold up adding or removing
                            // clients.
                            tasks.Add(pair.Value.SendMessage(eventString));
                        }
                        else
                        {
                            if (m_logger != null)
                            {
                                m_logger.LogDebug("Skipping client {0}: client localhost = {1}, requested destinations = {2}", pair.Key, pair.Value.IsLocalHost, destinations);
                            }
                        }
                    }
                }
                // Because EventClient.SendMessage swallows write errors, this wait does not throw
                // for a failed client; with no matching clients the array is empty and it returns
                // at once.
                Task.WaitAll(tasks.ToArray());
            }
        }

        public void SendMessage(ServerSentEvent evt, string clientId)
        {
            if (evt != null)
            {
                Task singleClientTask = null;
                lock (m_locker)
                {
                    if (m_logger != null)
                    {
                        m_logger.LogDebug("Send event of type {0} to client {1}", evt.type, clientId);
                    }
                    EventClient client;
                    if (m_eventClients.TryGetValue(clientId, out client))
                    {
                        singleClientTask = client.SendMessage(GetEventString(evt));
                    }
                }
                if (singleClientTask != null)
                {
                    singleClientTask.Wait();
                }
            }
        }

        /// <summary>
        /// Builds one SSE frame: "data: " plus the camel-case JSON, a line break, then an empty
        /// line that ends the event. For JSON {...} on a "\n" platform the result is "data:
        /// {...}\n\n".
        /// </summary>
        private static string GetEventString(ServerSentEvent evt)
        {
            StringBuilder eventString = new StringBuilder("data: ");
            eventString.AppendLine(JsonSerializer.Serialize(evt, EVENT_SERIALIZE_OPTIONS));
            eventString.AppendLine();
            return eventString.ToString();
        }

        /// <summary>
        /// Each pass sleeps first and then pings with the All destination; the flag is checked only
        /// between passes.
        /// </summary>
        private void HeartbeatWorker()
        {
            while (m_sendHeartbeats)
            {
                Thread.Sleep(HEARTBEAT_TIMEOUT);
                SendMessage(PING_EVENT, EventClientDestinations.All);
            }
        }

        /// <summary>
        /// Copies the callbacks under the lock and invokes the copy outside it, so a callback can
        /// register or unregister callbacks without deadlocking. An exception from one callback
        /// skips the rest and reaches the caller of WaitForDisconnect.
        /// </summary>
        private void NotifyConnectionClosed(string connectionId)
        {
            List<IEventServer.OnConnectionClosed> localDelegates = null;
            lock (m_connectionClosedDelegates)
            {
                localDelegates = m_connectionClosedDelegates.ToList<IEventServer.OnConnectionClosed>();
            }
            foreach (IEventServer.OnConnectionClosed me in localDelegates)
            {
                me.Invoke(connectionId);
            }
        }

        #endregion

    }
}
