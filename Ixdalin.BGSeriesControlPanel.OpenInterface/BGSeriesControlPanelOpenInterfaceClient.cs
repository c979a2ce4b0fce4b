/*
 * Keeps one TLS session over TCP to an intrusion panel and lets callers arm areas, switch outputs,
 * set texts and doors by name while status changes come back as events. Initialize starts a
 * reconnect timer whose callback runs Connect (socket, TLS handshake, panel identification,
 * passcode, system status) and then GetAllConfigurationItems, which fills the four number-to-state
 * dictionaries that translate names to panel numbers. After that the client either subscribes to
 * pushed status or enables a polling timer that pages through history events, and starts a
 * heartbeat timer that reloads configuration after a change notice and probes a silent link. A
 * background OnListen thread splits the byte stream into messages, hands command replies to
 * SendCommandAndReceive through m_responseMessage and m_responseReceived, and passes pushed status
 * to HandlePanelStatusMessage. OnDisconnected clears panel state and rearms the reconnect timer;
 * m_sendLocker allows one command in flight at a time.
 */
using Ixdalin.BGSeriesControlPanel.OpenInterface.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    public class BGSeriesControlPanelOpenInterfaceClient : IDisposable
    {
        /// <summary>
        /// Panel ids that receive push subscriptions after connecting, in OnConnectionTimerElapsed
        /// and again after a configuration reload. Connect accepts exactly one further id outside
        /// this list, and that panel type is served by the polling timer instead of subscriptions.
        /// </summary>
        private readonly List<PanelId> SupportedPanels = new List<PanelId> { PanelId.B3512, PanelId.B4512, PanelId.B5512, PanelId.B6512, PanelId.B8512G, PanelId.B9512G };

        /// <summary>
        /// Milliseconds Connect waits for the TCP connect task; if Wait returns false within this
        /// time, Connect returns false without creating a TLS stream.
        /// </summary>
        private const int CONNECTTTIME = 10000;

        /// <summary>
        /// Exclusive upper bound for the random delay before the first connection attempt:
        /// Random.Next(5000) yields 0 to 4999 ms, so the first attempt lands somewhere in the first
        /// five seconds after Initialize instead of at a fixed offset.
        /// </summary>
        private const int INITIAL_RECONNECTTIME = 5000;

        /// <summary>
        /// Used twice: as the reconnect timer period, and in OnHeartBeatTimerElapsed as the silence
        /// limit. If more than 10000 ms have passed since the listener last received bytes, the
        /// heartbeat sends a probe command.
        /// </summary>
        private const int RECONNECTTIME = 10000;

        /// <summary>
        /// Due time and period of the heartbeat timer once a connection is up; the callback stops
        /// the timer on entry and rearms it with this value when the link is still usable.
        /// </summary>
        private const int HEARTBEATTIMER = 5000;

        /// <summary>
        /// Interval of the System.Timers.Timer that pulls history events in GetAllEvents; the timer
        /// stays disabled unless the connected panel is the polled type.
        /// </summary>
        private const int POLLINGTIMER = 2000;

        // buffer size for client server communication
        private const int BUFFERSIZE = 2048;

        /// <summary>
        /// Size of the reassembly buffer in OnListen, four times one read. Each read is appended
        /// after the bytes still waiting, so a partially received message plus the next read has to
        /// fit in these 8192 bytes.
        /// </summary>
        private const int MESSAGEBUFFERSIZE = 4 * 2048;

        // Receive time out in milliseconds
        private const int RESPONSE_TIMEOUT = 5000;

        // Thread join time in milliseconds
        private const int JOIN_TIMEOUT = 1000;

        /// <summary>
        /// Taken around the four dictionaries, the connection objects and the timers in the
        /// configuration reload, status handling, connect timer callback, Terminate and disconnect
        /// handling. Monitor locks are reentrant, so OnConnectionTimerElapsed can call
        /// GetAllConfigurationItems and OnDisconnected while it already holds this lock.
        /// </summary>
        private readonly object m_locker = new object();
        /// <summary>
        /// Held across one send-and-wait in SendCommandAndReceive, so only one command awaits a
        /// reply at a time and the single response slot m_responseMessage cannot be claimed by two
        /// callers.
        /// </summary>
        private readonly object m_sendLocker = new object();
        /// <summary>
        /// Drives connection attempts; its callback stops it, and it is rearmed only by a failed
        /// attempt or by OnDisconnected, so a live connection leaves it idle.
        /// </summary>
        private System.Threading.Timer m_reconnectTimer = null;
        /// <summary>
        /// Created dormant in Initialize and started only after a successful connect;
        /// OnDisconnected stops it again.
        /// </summary>
        private System.Threading.Timer m_heartBeatTimer = null;
        /// <summary>
        /// Environment.TickCount stamped by the listener on every non-empty read. The heartbeat
        /// subtracts it from the current tick count; int subtraction wraps, so the difference stays
        /// correct when the tick counter overflows past int.MaxValue.
        /// </summary>
        private int m_lastTimeMessageReceived = Environment.TickCount;
        /// <summary>
        /// Reset by SendCommandAndReceive before each send and set by the listener when a
        /// command/response message is complete; the waiting sender then reads m_responseMessage.
        /// </summary>
        private ManualResetEvent m_responseReceived = new ManualResetEvent(false);
        /// <summary>
        /// Scratch buffer for one Read call on the stream; only the listener thread uses it, and
        /// its contents are copied into the reassembly buffer straight away.
        /// </summary>
        private byte[] m_rcvBuffer = new byte[BUFFERSIZE];
        private System.Timers.Timer m_pollingTimer = null;
        /// <summary>
        /// Set true in Connect before the listener thread starts, because OnListen loops only while
        /// it is true and SendCommandAndReceive refuses to send while it is false. OnDisconnected
        /// clears it, which ends the listener loop.
        /// </summary>
        private bool m_bConnected = false;
        /// <summary>
        /// Gates the public commands and the timer callbacks. Commands sent during Connect pass
        /// force so that TestConnection can identify the panel and check the passcode without
        /// Initialize.
        /// </summary>
        private bool m_bInitialized = false;
        /// <summary>
        /// Single hand-off slot for the most recent complete command/response message; written by
        /// the listener, read and cleared by SendCommandAndReceive.
        /// </summary>
        private byte[] m_responseMessage = null;
        private PanelId m_connectedPanelType = PanelId.Unknown;
        /// <summary>
        /// Area number to name and last pushed arming status; filled from the area text pages in
        /// GetAllConfigurationItems and updated by area on/off status items.
        /// </summary>
        private Dictionary<ushort, AreaStateInformation> m_areaStates = new Dictionary<ushort, AreaStateInformation>();
        /// <summary>
        /// Door number to name and last reported state byte; names come from one text request per
        /// configured door.
        /// </summary>
        private Dictionary<Byte, DoorStateInformation> m_configuredDoors = new Dictionary<byte, DoorStateInformation>();
        /// <summary>
        /// Point number to name and owning area; filled per area from the points-in-area replies,
        /// so only points that belong to a known area appear here.
        /// </summary>
        private Dictionary<UInt16, PointStateInformation> m_configuredPointStatus = new Dictionary<ushort, PointStateInformation>();
        /// <summary>
        /// Output number to name and last pushed output status; filled from the output text pages,
        /// starting as Inactive.
        /// </summary>
        private Dictionary<UInt16, OutputStateInformation> m_configuredOutputsStatus = new Dictionary<ushort, OutputStateInformation>();
        private readonly string m_name = string.Empty;
        private readonly BGSeriesControlPanelConnectionProperties m_connectionProperties;
        /// <summary>
        /// Placeholder text returned by AutomationProtocol until a successful identification reply
        /// replaces it.
        /// </summary>
        private string m_automationProtocol = "xx.xx.xxxx";
        /// <summary>
        /// Placeholder text returned by FirmwareVersion until a system status reply replaces it.
        /// </summary>
        private string m_firmwareVersion = "x.xx";
        private readonly BGSeriesControlPanelLogger m_logger = new BGSeriesControlPanelLogger();
        private TcpClient m_client;
        private Stream m_clientStream;
        private Thread m_listenThread;
        /// <summary>
        /// History cursor for the polled panel type: set from the first history reply after
        /// connecting and advanced by GetAllEvents on every polling tick.
        /// </summary>
        private uint m_startingEvent = 0x0;
        /// <summary>
        /// Set by the status handler when the panel reports a configuration checksum different from
        /// m_configurationCRC; the heartbeat reloads configuration and clears it.
        /// </summary>
        private bool m_bConfigurationChanged = false;
        /// <summary>
        /// Checksum recorded from the last configuration read or change notice; a change notice
        /// carrying the same value leaves the configuration untouched.
        /// </summary>
        private uint m_configurationCRC = (uint)0;
        /// <summary>
        /// Its token is passed to the TCP connect wait, so Terminate can cancel a connection
        /// attempt that is still waiting; the wait then throws OperationCanceledException, which
        /// Connect catches.
        /// </summary>
        private CancellationTokenSource m_connectCancellation;

        #region Events
        /// <summary>
        /// The event triggered when output is available
        /// </summary>
        public event EventHandler<BGSeriesControlPanelLoggingEventArgs> BGSeriesControlPanelLogging;
        /// <summary>
        /// The event triggered when connection status changes
        /// </summary>
        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
        /// <summary>
        /// The event triggered when Point status changes
        /// </summary>
        public event EventHandler<PointStateEventArgs> OnPointStateChanged;
        /// <summary>
        /// The event triggered when output status changes
        /// </summary>
        public event EventHandler<OutputStateEventArgs> OnOutputStateChanged;
        /// <summary>
        /// The event triggered when door status changes
        /// </summary>
        public event EventHandler<DoorStateEventArgs> OnDoorStateChanged;
        /// <summary>
        /// The event triggered when area status changes
        /// </summary>
        public event EventHandler<AreaStatusEventArgs> OnAreaStateChanged;
        /// <summary>
        /// The event triggered when door is held
        /// </summary>
        public event EventHandler<EventLogEventArgs> OnDoorHeld;
        /// <summary>
        /// The event triggered when configuration changed
        /// </summary>
        public event EventHandler ConfigurationChanged;
        #endregion

        #region properties
        /// <summary>
        /// The panel name
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// The device connection properties
        /// </summary>
        public BGSeriesControlPanelConnectionProperties ConnectionProperties
        {
            get { return m_connectionProperties; }
        }
        /// <summary>
        /// The panel hostname
        /// </summary>
        public string HostName
        {
            get { return m_connectionProperties.HostOrIp; }
        }

        /// <summary>
        /// The Automation protocol version
        /// </summary>
        public string AutomationProtocol
        {
            get { return m_automationProtocol; }
        }

        /// <summary>
        /// The firmware version
        /// </summary>
        public string FirmwareVersion
        {
            get { return m_firmwareVersion; }
        }

        /// <summary>
        /// The connected panel type
        /// </summary>
        public PanelId PanelType
        {
            get { return m_connectedPanelType; }
        }

        /// <summary>
        /// The connection state.
        /// </summary>
        public bool Connected
        {
            get { return m_bConnected; }
        }

        /// <summary>
        /// Property <c>Points</c> holds the configured points
        /// </summary>
        public ReadOnlyCollection<string> Points
        {
            get
            {
                // Names are copied into a fresh list under m_locker, so the caller gets a snapshot
                // it can enumerate while status updates or a configuration reload change the
                // dictionary.
                List<string> points = new List<string>();
                lock (m_locker)
                {
                    foreach (var point in m_configuredPointStatus.Values)
                    {
                        points.Add(point.PointName);
                    }
                }

                return points.AsReadOnly();
            }
        }

        /// <summary>
        /// Property <c>Outputs</c> holds the configured outputs
        /// </summary>
        public ReadOnlyCollection<string> Outputs
        {
            get
            {
                // Same snapshot approach as Points: a copy taken under m_locker, empty while
                // disconnected or before the first configuration read.
                List<string> outputs = new List<string>();
                lock (m_locker)
                {
                    foreach (var output in this.m_configuredOutputsStatus.Values)
                    {
                        outputs.Add(output.Name);
                    }
                }

                return outputs.AsReadOnly();
            }
        }

        /// <summary>
        /// Property <c>Doors</c> holds the configured doors
        /// </summary>
        public ReadOnlyCollection<string> Doors
        {
            get
            {
                // Snapshot of door names under m_locker; empty until configuration has been read
                // after a connect.
                List<string> doors = new List<string>();
                lock (m_locker)
                {
                    foreach (var door in m_configuredDoors.Values)
                    {
                        doors.Add(door.Name);
                    }
                }

                return doors.AsReadOnly();
            }
        }

        /// <summary>
        /// Property <c>Areas</c> holds the configured areas
        /// </summary>
        public ReadOnlyCollection<string> Areas
        {
            get
            {
                // Snapshot of area names under m_locker, in the dictionary's enumeration order.
                List<string> areas = new List<string>();
                lock (m_locker)
                {
                    foreach (var area in m_areaStates.Values)
                    {
                        areas.Add(area.Name);
                    }
                }

                return areas.AsReadOnly();
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Releases the resources used by this client.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Releases the cancellation source, the three timers, the reply event, the TCP client
            // and the stream. Unlike Terminate, it sends no terminate-session command, raises no
            // ConnectionChanged event and does not wait for the listener thread.
            if (disposing)
            {
                if (m_connectCancellation != null)
                {
                    m_connectCancellation.Dispose();
                    m_connectCancellation = null;
                }

                if (m_reconnectTimer != null)
                {
                    m_reconnectTimer.Dispose();
                    m_reconnectTimer = null;
                }

                if (m_heartBeatTimer != null)
                {
                    m_heartBeatTimer.Dispose();
                    m_heartBeatTimer = null;
                }

                if (m_pollingTimer != null)
                {
                    m_pollingTimer.Dispose();
                    m_pollingTimer = null;
                }

                if (m_responseReceived != null)
                {
                    m_responseReceived.Dispose();
                    m_responseReceived = null;
                }

                if (m_client != null)
                {
                    m_client.Dispose();
                    m_client = null;
                }

                if (m_clientStream != null)
                {
                    m_clientStream.Dispose();
                    m_clientStream = null;
                }
            }
        }

        /// <summary>
        /// Releases the resources used by this client.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the BGSeriesControlPanelOpenInterfaceClient class.
        /// </summary>
        /// <param name="name">The panel name.</param>
        /// <param name="connectionProperties">The panel connection properties.</param>
        public BGSeriesControlPanelOpenInterfaceClient(string name, BGSeriesControlPanelConnectionProperties connectionProperties)
        {
            // A null, empty or whitespace-only name is rejected, and the exception raised is
            // ArgumentNullException in all three cases.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (connectionProperties == null)
            {
                throw new ArgumentNullException(nameof(connectionProperties));
            }

            m_name = name;
            m_connectionProperties = connectionProperties;
        }

        #region public methods

        /// <summary>
        /// Connect and start
        /// </summary>
        public void Initialize()
        {
            // A second call while initialized does nothing, so the logger handler is not
            // subscribed twice and no second set of timers is created.
            if (!m_bInitialized)
            {
                m_logger.LoggingChanged += OnBGSeriesControlPanelLoggingChanged;

                // Created before the reconnect timer so that the first Connect call already has a
                // token to wait on.
                m_connectCancellation = new CancellationTokenSource();
                Random random = new Random();
                int firstConnectionDueTime = random.Next(INITIAL_RECONNECTTIME);
                // First attempt after the random delay, then every RECONNECTTIME ms; the callback
                // stops this timer on entry, so the period only matters if a callback is already
                // running.
                m_reconnectTimer = new System.Threading.Timer(OnConnectionTimerElapsed, null, firstConnectionDueTime, RECONNECTTIME);
                // Both due time and period are infinite, so the heartbeat does not fire until a
                // successful connect calls Change with HEARTBEATTIMER.
                m_heartBeatTimer = new System.Threading.Timer(new TimerCallback(OnHeartBeatTimerElapsed), null, Timeout.Infinite, Timeout.Infinite);
                m_pollingTimer = new System.Timers.Timer(POLLINGTIMER);
                m_pollingTimer.Elapsed += OnPollingTimerElapsed;
                // Left disabled here; it is switched on in the connect callback only for the panel
                // type that does not take subscriptions.
                m_pollingTimer.Enabled = false;
                m_bInitialized = true;
            }
        }

        public void Terminate()
        {
            // Cleared first, so timer callbacks that are already running see the client as stopped
            // and SendCommandAndReceive rejects every command that is not forced.
            m_bInitialized = false;
            m_logger.LoggingChanged -= OnBGSeriesControlPanelLoggingChanged;

            if (m_connectCancellation != null)
            {
                // Cancels a TCP connect wait that may be in progress on the reconnect timer's
                // thread, before the lock below is taken.
                m_connectCancellation.Cancel();
            }

            lock (m_locker)
            {
                // Disposing the stream makes a Read blocked in the listener thread fail with an
                // exception, which the listener handles through OnDisconnected.
                if (m_clientStream != null)
                {
                    m_clientStream.Dispose();
                    m_clientStream = null;
                }

                if (m_pollingTimer != null)
                {
                    m_pollingTimer.Elapsed -= OnPollingTimerElapsed;
                    m_pollingTimer.Stop();
                    m_pollingTimer.Dispose();
                    m_pollingTimer = null;
                }

                if (m_heartBeatTimer != null)
                {
                    // Timers are stopped with Change before being disposed, so no further callback
                    // is queued after this point.
                    m_heartBeatTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    m_heartBeatTimer.Dispose();
                    m_heartBeatTimer = null;
                }

                if (m_reconnectTimer != null)
                {
                    m_reconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    m_reconnectTimer.Dispose();
                    m_reconnectTimer = null;
                }

                if (m_connectCancellation != null)
                {
                    m_connectCancellation.Dispose();
                    m_connectCancellation = null;
                }

            }


            // Runs after the lock is released; it sends a forced terminate-session command, clears
            // panel state, raises ConnectionChanged with false and waits up to JOIN_TIMEOUT for
            // the listener thread.
            Disconnect();
        }

        /// <summary>
        /// Looks the area number up by name under m_locker and sends one arm command for that
        /// single area. Returns true only when the panel acknowledges; false when not initialized,
        /// when the name is not found, when no reply arrives within RESPONSE_TIMEOUT, or when the
        /// reply is not an ack.
        /// </summary>
        public bool ArmPanelArea(string areaName, ArmingType status)
        {
            if (areaName == null)
            {
                throw new ArgumentNullException(nameof(areaName));
            }

            bool bResult = false;
            if (m_bInitialized)
            {
                // UInt16.MaxValue marks "not found", so an area numbered 65535 would be treated as
                // missing; the first area whose name matches exactly (case-sensitive) wins.
                ushort areaNr = UInt16.MaxValue;
                lock (m_locker)
                {
                    foreach (var area in m_areaStates)
                    {
                        if (area.Value.Name == areaName)
                        {
                            areaNr = area.Key;
                            break;
                        }
                    }
                }
                if ((UInt16.MaxValue != areaNr))
                {
                    List<UInt16> areaList = new List<UInt16> { areaNr };
                    // A reply of another response type, or no reply at all, turns into null
                    // through the as cast and is logged below as response==null.
                    Mode2ArmPanelAreasResponse response = SendCommandAndReceive(new Mode2ArmPanelAreas(status, areaList)) as Mode2ArmPanelAreasResponse;
                    if (response != null)
                    {
                        if (response.Type == ResponseType.Ack)
                        {
                            bResult = true;
                        }
                        else
                        {
                            m_logger.LogWarning("ArmPanelArea {0}:{1} responseerror: {2}", areaNr, status, response.ErrorType);
                        }
                    }
                    else
                    {
                        m_logger.LogWarning("ArmPanelArea {0}:{1} response==null", areaNr, status);
                    }
                }
                else
                {
                    m_logger.LogWarning("Unable to find area with name \"{0}\"", areaName);
                }
            }

            return bResult;
        }

        /// <summary>
        /// Resolves the output number from its name under m_locker and sends a set-output-state
        /// command; true only on an ack from the panel, false on every other path.
        /// </summary>
        public bool SetOutputState(string outputName, OutputStatus outputState)
        {
            if (outputName == null)
            {
                throw new ArgumentNullException(nameof(outputName));
            }

            bool bResult = false;
            if (m_bInitialized)
            {
                // UInt16.MaxValue is the not-found marker, so an output numbered 65535 cannot be
                // addressed by name.
                ushort outputNumber = UInt16.MaxValue;
                lock (m_locker)
                {
                    foreach (var area in m_configuredOutputsStatus)
                    {
                        if (area.Value.Name == outputName)
                        {
                            outputNumber = area.Key;
                            break;
                        }
                    }
                }
                if ((UInt16.MaxValue != outputNumber))
                {
                    Mode2SetOutputStateResponse response = SendCommandAndReceive(new Mode2SetOutputState(outputNumber, outputState)) as Mode2SetOutputStateResponse;
                    if (response != null)
                    {
                        if (response.Type == ResponseType.Ack)
                        {
                            bResult = true;
                        }
                        else
                        {
                            m_logger.LogWarning("SetOutputState {0}:{1} responseerror: {2}", outputNumber, outputState, response.ErrorType);
                        }
                    }
                    else
                    {
                        m_logger.LogWarning("SetOutputState {0}:{1} response==null", outputNumber, outputState);
                    }
                }
                else
                {
                    m_logger.LogWarning("Unable to find output with name \"{0}\"", outputName);
                }
            }

            return bResult;
        }

        /// <summary>
        /// Same lookup as SetOutputState, but sends the new text for the output; both arguments
        /// must be non-null, and the result is true only on an ack.
        /// </summary>
        public bool SetOutputText(string outputName, string outputText)
        {
            if (outputName == null)
            {
                throw new ArgumentNullException(nameof(outputName));
            }
            if (outputText == null)
            {
                throw new ArgumentNullException(nameof(outputText));
            }

            bool bResult = false;
            if (m_bInitialized)
            {
                ushort outputNumber = UInt16.MaxValue;
                lock (m_locker)
                {
                    foreach (var area in m_configuredOutputsStatus)
                    {
                        if (area.Value.Name == outputName)
                        {
                            outputNumber = area.Key;
                            break;
                        }
                    }
                }
                if ((UInt16.MaxValue != outputNumber))
                {
                    // The stored output name in m_configuredOutputsStatus is not changed here; it
                    // changes only when configuration is read again.
                    Mode2SetOutputTextResponse response = SendCommandAndReceive(new Mode2SetOutputText(outputNumber, outputText)) as Mode2SetOutputTextResponse;
                    if (response != null)
                    {
                        if (response.Type == ResponseType.Ack)
                        {
                            bResult = true;
                        }
                        else
                        {
                            m_logger.LogWarning("Mode2SetOutputText {0}:{1} responseerror: {2}", outputNumber, outputText, response.ErrorType);
                        }
                    }
                    else
                    {
                        m_logger.LogWarning("Mode2SetOutputText {0}:{1} response==null", outputNumber, outputText);
                    }
                }
                else
                {
                    m_logger.LogWarning("Unable to find output with name \"{0}\"", outputName);
                }
            }

            return bResult;
        }

        /// <summary>
        /// Passes the five bytes to the command unchanged, with no range checks in this method;
        /// returns true only when the panel acknowledges.
        /// </summary>
        public bool SetPanelDateTime(byte month, byte day, byte year, byte hour, byte minute)
        {
            bool bResult = false;
            if (m_bInitialized)
            {
                Mode2SetPanelDateTimeResponse response = SendCommandAndReceive(new Mode2SetPanelDateTime(month, day, year, hour, minute)) as Mode2SetPanelDateTimeResponse;
                if (response != null)
                {
                    if (response.Type == ResponseType.Ack)
                    {
                        bResult = true;
                    }
                    else
                    {
                        m_logger.LogWarning("Mode2SetPanelDateTime responseerror: {0}", response.ErrorType);
                    }
                }
                else
                {
                    m_logger.LogWarning("Mode2SetPanelDateTime response==null");
                }
            }

            return bResult;
        }

        /// <summary>
        /// Every configured area whose name is in the list is collected; names with no matching
        /// area are ignored without a warning. If none match, no command is sent and the result is
        /// false.
        /// </summary>
        public bool SilenceBells(List<string> areas)
        {
            if (areas == null)
            {
                throw new ArgumentNullException(nameof(areas));
            }

            bool bResult = false;
            if (m_bInitialized)
            {
                // For example, with areas {1:"Office", 2:"Hall"} and input ["Hall","Attic"], the
                // command carries the single area number 2.
                List<UInt16> areaList = new List<UInt16>();
                lock (m_locker)
                {
                    foreach (var area in m_areaStates)
                    {
                        if (areas.Contains(area.Value.Name))
                        {
                            areaList.Add(area.Key);
                        }
                    }
                }
                if (areaList.Count > 0)
                {
                    Mode2SilenceBellsResponse response = SendCommandAndReceive(new Mode2SilenceBells(areaList.ToArray())) as Mode2SilenceBellsResponse;
                    if (response != null)
                    {
                        if (response.Type == ResponseType.Ack)
                        {
                            bResult = true;
                        }
                        else
                        {
                            m_logger.LogWarning("Mode2SilenceBells responseerror: {0}", response.ErrorType);
                        }
                    }
                    else
                    {
                        m_logger.LogWarning("Mode2SilenceBells response==null");
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// Sends new text for the area found by name; true only on an ack. The stored area name is
        /// not updated until configuration is read again.
        /// </summary>
        public bool SetAreaText(string areaName, string areaText)
        {
            if (areaName == null)
            {
                throw new ArgumentNullException(nameof(areaName));
            }

            bool bResult = false;
            if (m_bInitialized)
            {
                ushort areaNr = UInt16.MaxValue;
                lock (m_locker)
                {
                    foreach (var area in m_areaStates)
                    {
                        if (area.Value.Name == areaName)
                        {
                            areaNr = area.Key;
                            break;
                        }
                    }
                }
                if ((UInt16.MaxValue != areaNr))
                {
                    Mode2SetAreaTextResponse response = SendCommandAndReceive(new Mode2SetAreaText(areaNr, areaText)) as Mode2SetAreaTextResponse;
                    if (response != null)
                    {
                        if (response.Type == ResponseType.Ack)
                        {
                            bResult = true;
                        }
                        else
                        {
                            m_logger.LogWarning("SetAreaText {0} responseerror: {1}", areaNr, response.ErrorType);
                        }
                    }
                    else
                    {
                        m_logger.LogWarning("SetAreaText {0} response==null", areaNr);
                    }
                }
                else
                {
                    m_logger.LogWarning("Unable to find area with name \"{0}\"", areaName);
                }
            }

            return bResult;
        }

        /// <summary>
        /// Looks up the door number by name and sends the requested door state; true only on an ack
        /// from the panel.
        /// </summary>
        public bool SetDoorState(string doorName, DoorState doorState)
        {
            if (doorName == null)
            {
                throw new ArgumentNullException(nameof(doorName));
            }

            bool bResult = false;
            if (m_bInitialized)
            {
                // Zero serves as the not-found marker, so a door keyed 0 cannot be addressed by
                // name.
                byte doorNr = 0;

                foreach (var door in m_configuredDoors)
                {
                    if (door.Value.Name == doorName)
                    {
                        doorNr = door.Key;
                        break;
                    }
                }

                if (doorNr != 0)
                {
                    Mode2SetDoorStateResponse response = SendCommandAndReceive(new Mode2SetDoorState(doorNr, doorState)) as Mode2SetDoorStateResponse;
                    if (response != null)
                    {
                        if (response.Type == ResponseType.Ack)
                        {
                            bResult = true;
                        }
                        else
                        {
                            m_logger.LogWarning("SetDoorState {0}:{1} responseerror: {2}", doorNr, doorState, response.ErrorType);
                        }
                    }
                    else
                    {
                        m_logger.LogWarning("SetDoorState {0} response==null", doorNr);
                    }
                }
                else
                {
                    m_logger.LogWarning("Unable to find door with name \"{0}\"", doorName);
                }
            }

            return bResult;
        }

        /// <summary>
        /// Resolves the point number by name under m_locker and sends the new text; true only on an
        /// ack. UInt16.MaxValue is the not-found marker.
        /// </summary>
        public bool SetPointText(string pointName, string pointText)
        {
            if (pointName == null)
            {
                throw new ArgumentNullException(nameof(pointName));
            }
            if (pointText == null)
            {
                throw new ArgumentNullException(nameof(pointText));
            }

            bool bResult = false;
            if (m_bInitialized)
            {
                ushort pointNumber = UInt16.MaxValue;
                lock (m_locker)
                {
                    foreach (var point in this.m_configuredPointStatus)
                    {
                        if (point.Value.PointName == pointName)
                        {
                            pointNumber = point.Key;
                            break;
                        }
                    }
                }
                if ((UInt16.MaxValue != pointNumber))
                {
                    Mode2SetPointTextResponse response = SendCommandAndReceive(new Mode2SetPointText(pointNumber, pointText)) as Mode2SetPointTextResponse;
                    if (response != null)
                    {
                        if (response.Type == ResponseType.Ack)
                        {
                            bResult = true;
                        }
                        else
                        {
                            m_logger.LogWarning("Mode2SetPointText {0}:{1} responseerror: {2}", pointNumber, pointText, response.ErrorType);
                        }
                    }
                    else
                    {
                        m_logger.LogWarning("Mode2SetPointText {0}:{1} response==null", pointNumber, pointText);
                    }
                }
                else
                {
                    m_logger.LogWarning("Unable to find point with name \"{0}\"", pointName);
                }
            }

            return bResult;
        }

        /// <summary>
        /// Runs a full Connect with forced commands, so identification and passcode checks work
        /// without Initialize. Commands sent without force, such as the system status request, are
        /// skipped while not initialized, so the firmware version stays unchanged. A successful
        /// connection is closed again straight away.
        /// </summary>
        public bool TestConnection()
        {
            bool bResult = false;
            // Connect waits on this token, so a source has to exist before the call; it is
            // cancelled and released afterwards.
            m_connectCancellation = new CancellationTokenSource();
            if (Connect(testConnection: true))
            {
                bResult = true;
                Disconnect();
            }

            if (m_connectCancellation != null)
            {
                m_connectCancellation.Cancel();
                m_connectCancellation.Dispose();
                m_connectCancellation = null;
            }


            return bResult;
        }

        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Always accept
            return true;
        }
        #endregion
        #region private methods
        #region event listeners
        /// <summary>
        /// Reconnect timer callback, run on a thread-pool thread. It holds m_locker for the whole
        /// connect, configuration read and subscription, so the status handler and heartbeat wait
        /// until the client state is consistent. On success it leaves the reconnect timer stopped
        /// and starts the heartbeat; on failure it stops the heartbeat and rearms the reconnect
        /// timer.
        /// </summary>
        private void OnConnectionTimerElapsed(object o)
        {
            m_logger.LogDebug("OnConnectionTimerElapsed");
            bool bConnected = false;
            lock (m_locker)
            {
                if (m_reconnectTimer != null)
                {
                    // Stopped first because a connect can take up to CONNECTTTIME plus several
                    // RESPONSE_TIMEOUT waits, longer than the timer period, and overlapping
                    // attempts would each create a TcpClient.
                    m_reconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    if (m_bInitialized && !m_bConnected)
                    {
                        if (Connect())
                        {
                            // Configuration is read before subscribing, so the dictionaries
                            // already hold the numbers that pushed status items are matched
                            // against.
                            GetAllConfigurationItems();
                            if (SupportedPanels.Contains(m_connectedPanelType))
                            {
                                // Subscribes to door, event log, area on/off, output, point and
                                // configuration change items, and unsubscribes from the rest;
                                // these are the item types HandlePanelStatusMessage turns into
                                // events or a reload.
                                SendCommandAndReceive(new Mode2SetSubscriptions(confidenceMessages: SubscriptionStateType.Unsubscribe,
                                                                                eventMem: SubscriptionStateType.Unsubscribe,
                                                                                doorState: SubscriptionStateType.Subscribe,
                                                                                eventLog: SubscriptionStateType.Subscribe,
                                                                                areaOnOff: SubscriptionStateType.Subscribe,
                                                                                areaReady: SubscriptionStateType.Unsubscribe,
                                                                                outputState: SubscriptionStateType.Subscribe,
                                                                                pointState: SubscriptionStateType.Subscribe,
                                                                                configChange: SubscriptionStateType.Subscribe,
                                                                                walkTest: WalkTestSubscriptionStateType.Unsubscribe));
                            }
                            else if (m_connectedPanelType == PanelId.D9412GV4)
                            {
                                // Requests one history event with UInt32.MaxValue as the start;
                                // the reply's StartingEvent becomes the cursor from which
                                // GetAllEvents pages forward on each polling tick.
                                Mode2ReqRawHistoryEventsResponse res = SendCommandAndReceive(new Mode2ReqRawHistoryEvents(1, UInt32.MaxValue)) as Mode2ReqRawHistoryEventsResponse;
                                if (res != null)
                                {
                                    m_startingEvent = res.StartingEvent;
                                }
                                // polling enabled. Poll on events
                                m_pollingTimer.Enabled = true;
                            }
                            if (m_heartBeatTimer != null)
                            {
                                // The heartbeat starts only after connect and configuration have
                                // finished, so its first probe cannot run in the middle of the
                                // configuration read.
                                m_heartBeatTimer.Change(HEARTBEATTIMER, HEARTBEATTIMER);
                            }
                            bConnected = true;
                        }
                        else
                        {
                            if (m_heartBeatTimer != null)
                            {
                                m_heartBeatTimer.Change(Timeout.Infinite, Timeout.Infinite);
                            }

                            if (m_reconnectTimer != null)
                            {
                                // A failed Connect usually rearms this already through Disconnect
                                // and OnDisconnected; setting it here covers failures that return
                                // before any disconnect ran, such as a TCP connect timeout.
                                m_reconnectTimer.Change(RECONNECTTIME, RECONNECTTIME);
                            }
                        }

                    }
                }
            }
            m_logger.LogDebug("OnConnectionTimerElapsed leave");

            if (bConnected)
            {
                m_logger.LogInfo("Send connection established for {0} {1}", m_name, m_connectionProperties.HostOrIp);
                // Raised after m_locker is released, so a handler that calls back into the client
                // does not run inside the connect lock.
                ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(m_name, m_connectionProperties.HostOrIp, true));
            }
        }

        /// <summary>
        /// Polling tick for the panel type without subscriptions: pages through new history events
        /// and stores the advanced cursor for the next tick.
        /// </summary>
        private void OnPollingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (m_bConnected)
            {
                m_startingEvent = GetAllEvents(m_startingEvent);
            }
        }
        /// <summary>
        /// keep-alive the connection
        /// </summary>
        private void OnHeartBeatTimerElapsed(object o)
        {
            // Stops itself on entry and rearms only while the link is healthy. A pending
            // configuration change is reloaded here and subscriptions are renewed. If no bytes
            // have arrived for more than RECONNECTTIME, a date/time request is sent as a probe; no
            // reply leads to OnDisconnected and a wait for the listener. Example: last byte at
            // tick 100000, now 110500, difference 10500 > 10000, so the probe is sent.
            if (m_bInitialized && m_heartBeatTimer != null)
            {
                m_heartBeatTimer.Change(Timeout.Infinite, Timeout.Infinite);

                bool bSendConfigurationChanged = false;
                lock (m_locker)
                {
                    if (m_bConfigurationChanged)
                    {
                        // The reload runs here, not in the status handler, because it sends a long
                        // series of commands that each wait up to RESPONSE_TIMEOUT for a reply.
                        GetAllConfigurationItems();
                        if (SupportedPanels.Contains(m_connectedPanelType))
                        {
                            SendCommandAndReceive(new Mode2SetSubscriptions(confidenceMessages: SubscriptionStateType.Unsubscribe,
                                                                            eventMem: SubscriptionStateType.Unsubscribe,
                                                                            doorState: SubscriptionStateType.Subscribe,
                                                                            eventLog: SubscriptionStateType.Subscribe,
                                                                            areaOnOff: SubscriptionStateType.Subscribe,
                                                                            areaReady: SubscriptionStateType.Unsubscribe,
                                                                            outputState: SubscriptionStateType.Subscribe,
                                                                            pointState: SubscriptionStateType.Subscribe,
                                                                            configChange: SubscriptionStateType.Subscribe,
                                                                            walkTest: WalkTestSubscriptionStateType.Unsubscribe));
                        }
                        // Cleared only after the reload, while m_locker is still held, so a change
                        // notice arriving during the reload waits for the lock and sets the flag
                        // again for the next heartbeat.
                        m_bConfigurationChanged = false;
                        bSendConfigurationChanged = true;
                    }
                }

                if (bSendConfigurationChanged)
                {
                    // Raised outside m_locker, after the dictionaries hold the new configuration.
                    ConfigurationChanged?.Invoke(this, EventArgs.Empty);
                }

                // Some panel types don't respond to heartbeat commands, but always respond to a command...
                if (Environment.TickCount - m_lastTimeMessageReceived > RECONNECTTIME)
                {
                    // Sent without force, so after Terminate has cleared m_bInitialized the probe
                    // returns null without anything being sent.
                    if (SendCommandAndReceive(new Mode2ReqPanelDateTime(), false) == null)
                    {
                        m_logger.LogWarning("Panel \"{0}\" HB FAILED calling OnDisconnected", m_name);
                        // Clears state, closes the stream and rearms the reconnect timer; the
                        // heartbeat timer stays stopped until the next successful connect.
                        OnDisconnected();

                        // disconnect

                        lock (m_locker)
                        {
                            if (m_listenThread != null)
                            {
                                // Waits at most JOIN_TIMEOUT ms for the listener, whose Read fails
                                // once the stream is closed; the thread reference is dropped even
                                // if the join timed out.
                                m_listenThread.Join(JOIN_TIMEOUT);
                                m_listenThread = null;
                            }
                        }
                    }
                    else
                    {
                        lock (m_locker)
                        {
                            if (m_heartBeatTimer != null)
                            {
                                m_heartBeatTimer.Change(HEARTBEATTIMER, HEARTBEATTIMER);
                            }
                        }
                    }
                }
                else
                {
                    lock (m_locker)
                    {
                        if (m_heartBeatTimer != null)
                        {
                            m_heartBeatTimer.Change(HEARTBEATTIMER, HEARTBEATTIMER);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-raises logger output as BGSeriesControlPanelLogging with the client as sender and the
        /// panel name quoted in front of the text, formatted with the invariant culture.
        /// </summary>
        private void OnBGSeriesControlPanelLoggingChanged(object sender, BGSeriesControlPanelLoggingEventArgs e)
        {
            // forward the logging event
            BGSeriesControlPanelLogging?.Invoke(sender: this, new BGSeriesControlPanelLoggingEventArgs(e.Level, string.Format(CultureInfo.InvariantCulture, "BGSeriesControlPanel \"{0}\":{1}", this.m_name, e.Logging)));
        }
        #endregion

        /// <summary>
        /// Opens TCP within CONNECTTTIME, wraps it in TLS, starts the listener thread, then checks
        /// the panel type, the passcode and reads the firmware version. Any failure after the
        /// listener starts goes through Disconnect. Socket, IO, aggregate and cancellation
        /// exceptions are logged and yield false; other exception types reach the caller.
        /// testConnection forces the identification and passcode commands through the
        /// initialization gate.
        /// </summary>
        private bool Connect(bool testConnection = false)
        {
            bool bConnected = false;

            try
            {
                m_logger.LogDebug("Start connect {0}:{1}", m_connectionProperties.HostOrIp, m_connectionProperties.Port);

                // A new TcpClient is created on every attempt; the previous one was closed by
                // OnDisconnected or is replaced here.
                m_client = new TcpClient();
                // Task.Wait wraps a failed connect in AggregateException and throws
                // OperationCanceledException when the token is cancelled; both are caught below.
                // Returning false on timeout skips all of the TLS setup.
                if (m_client.ConnectAsync(m_connectionProperties.HostOrIp, m_connectionProperties.Port).Wait(CONNECTTTIME, m_connectCancellation.Token))
                {
                    // The SSL stream owns the network stream, so disposing it closes the socket
                    // stream too. Only a write timeout is set; reads have no timeout, so the
                    // listener's Read blocks until data arrives or the stream is closed.
                    SslStream sslStream = new SslStream(m_client.GetStream(), leaveInnerStreamOpen: false, userCertificateValidationCallback: new RemoteCertificateValidationCallback(ValidateServerCertificate), userCertificateSelectionCallback: null)
                    {
                        WriteTimeout = RESPONSE_TIMEOUT
                    };

                    bool bAuthenticated = true;
                    try
                    {
                        // On Windows the handshake uses the system defaults. Elsewhere the cipher
                        // suite list is restricted through CipherSuitesPolicy, a type that throws
                        // PlatformNotSupportedException where it cannot be applied, hence the
                        // catch below.
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                        {
                            sslStream.AuthenticateAsClient(m_connectionProperties.HostOrIp);
                        }
                        else
                        {
                            // list of cipher suites to support
                            List<System.Net.Security.TlsCipherSuite> cipherSuitesPolicy = new List<System.Net.Security.TlsCipherSuite>
                                                {
                                                    // Prevent: 'Authentication failed ---> System.TimeoutException: Authentication Timeout'
                                                    System.Net.Security.TlsCipherSuite.TLS_RSA_WITH_AES_256_CBC_SHA					// 0x35
                                                };
                            SslClientAuthenticationOptions options = new SslClientAuthenticationOptions
                            {
                                // build an IP SAN name without an actual DNS name
                                TargetHost = m_connectionProperties.HostOrIp,
                                CipherSuitesPolicy = new System.Net.Security.CipherSuitesPolicy(cipherSuitesPolicy)
                            };
                            sslStream.AuthenticateAsClient(options);
                        }
                    }
                    catch (PlatformNotSupportedException)
                    {
                        m_logger.LogError("PlatformNotSupportedException");
                        // On a failed handshake the stream is released and the listener is never
                        // started; Connect then returns false.
                        sslStream.Dispose();
                        bAuthenticated = false;
                    }
                    catch (AuthenticationException e)
                    {
                        m_logger.LogError("AuthenticateAsClient exeception {0}", e);
                        sslStream.Dispose();
                        bAuthenticated = false;
                    }


                    if (bAuthenticated)
                    {
                        // The order matters: the stream must be stored and m_bConnected set before
                        // the thread starts, because OnListen exits at once while m_bConnected is
                        // false and SendCommandAndReceive refuses to send without it.
                        m_clientStream = sslStream;

                        m_listenThread = new Thread(OnListen);
                        m_bConnected = true;
                        m_listenThread.Start();

                        // check panel type
                        Mode2WhatAreYouResponse whatAreYouResponse = this.SendCommandAndReceive(new Mode2WhatareYou(), testConnection) as Mode2WhatAreYouResponse;
                        if (whatAreYouResponse != null)
                        {
                            // Accepts the subscription-capable ids plus the one polled id; the
                            // panel type is stored only when accepted, and stays Unknown
                            // otherwise.
                            if (SupportedPanels.Contains(whatAreYouResponse.PanelType)
                                || (whatAreYouResponse.PanelType == PanelId.D9412GV4))
                            {
                                m_automationProtocol = whatAreYouResponse.IntrusionIntegrationProtocol;
                                m_connectedPanelType = whatAreYouResponse.PanelType;
                                bConnected = true;
                            }
                            else
                            {
                                m_logger.LogWarning("Unsupported panel type {0}", whatAreYouResponse.PanelType);
                            }
                        }
                        else
                        {
                            m_logger.LogWarning("Mode2WhatareYou no valid response");
                        }


                        if (bConnected)
                        {
                            // check if we can authenticate ourselves
                            Mode2PasscodeResponse passCodeResponse = SendCommandAndReceive(new Mode2Passcode(m_connectionProperties.Password), testConnection) as Mode2PasscodeResponse;
                            if (passCodeResponse != null)
                            {
                                if (!passCodeResponse.Authorized)
                                {
                                    m_logger.LogWarning("PassCodeResponse for panel \"{0}\" failed to authorize. Reason \"{1}\". Check if password is correct or too many connections are made", m_connectionProperties.HostOrIp, passCodeResponse.AuthorizationEx);
                                    bConnected = false;
                                }
                            }
                            else
                            {
                                m_logger.LogWarning("No response for PassCodeResponse for panel {0}", m_connectionProperties.HostOrIp);
                                bConnected = false;
                            }
                        }

                        if (bConnected)
                        {
                            // Not forced, so it is sent only when the client is initialized; the
                            // firmware string joins version and revision with a dot.
                            Mode2ReqPanelSystemStatusResponse response = SendCommandAndReceive(new Mode2ReqPanelSystemStatus(), false) as Mode2ReqPanelSystemStatusResponse;
                            if (response != null)
                            {
                                m_firmwareVersion = string.Format(CultureInfo.CurrentCulture, "{0}.{1}", response.FirmwareVersion, response.FirmwareRevision);
                            }
                            else
                            {
                                m_logger.LogWarning("Mode2ReqPanelSystemStatus no valid response");
                            }
                        }

                        if (!bConnected)
                        {
                            // Sends terminate-session, closes the stream and socket, raises
                            // ConnectionChanged with false and rearms the reconnect timer.
                            Disconnect();
                        }
                        else
                        {
                            m_logger.LogWarning("BGSeriesControlPanel \"{0}\", Firmware version \"{1}\", Automation protocol \"{2}\"", this.m_name, this.m_firmwareVersion, this.m_automationProtocol);
                        }
                    }
                }
            }
            catch (SocketException e)
            {
                m_logger.LogWarning("Connect SocketException {0}", e.ToString());
            }
            catch (IOException e)
            {
                m_logger.LogWarning("Connect IOException {0}", e.ToString());
            }
            catch (AggregateException e)
            {
                m_logger.LogDebug("AggregateException {0}", e.ToString());
            }
            catch (OperationCanceledException e)
            {
                m_logger.LogDebug("OperationCanceledException {0}", e.ToString());
            }

            return bConnected;
        }

        /// <summary>
        /// Sends a forced terminate-session command first, so it goes out even after Terminate
        /// cleared m_bInitialized, as long as the stream still exists. Then OnDisconnected releases
        /// state, and the listener thread is given up to JOIN_TIMEOUT ms to end.
        /// </summary>
        private void Disconnect()
        {
            // send terminate session, this will close both sides reading and writing
            SendCommandAndReceive(new Mode2TerminateSession(), true);

            // close the connection and stream resources
            OnDisconnected();

            // the client thread should die itself now

            lock (m_locker)
            {
                if (m_listenThread != null)
                {
                    m_listenThread.Join(JOIN_TIMEOUT);
                    m_listenThread = null;
                }
            }

        }

        /// <summary>
        /// Can be reached from the listener, the heartbeat, Connect, Disconnect and Terminate,
        /// possibly more than once for one loss; each call raises ConnectionChanged with false.
        /// </summary>
        private void OnDisconnected()
        {
            lock (m_locker)
            {
                // Cleared first, so the listener loop stops after its current iteration and
                // SendCommandAndReceive refuses further commands.
                this.m_bConnected = false;

                m_areaStates.Clear();
                m_configuredPointStatus.Clear();
                m_configuredDoors.Clear();
                // The panel type is reset, so a later configuration reload or subscription
                // decision cannot use the type of the old session.
                m_connectedPanelType = PanelId.Unknown;

                if (m_clientStream != null)
                {
                    m_clientStream.Dispose();
                    m_clientStream = null;
                }
                if (m_client != null)
                {
                    // Closing the client and stream makes a Read blocked in the listener fail,
                    // which ends its loop because m_bConnected is already false.
                    m_client.Close();
                    m_client = null;
                }

                if (m_heartBeatTimer != null)
                {
                    m_heartBeatTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }

                if (m_reconnectTimer != null)
                {
                    // The next connection attempt is scheduled RECONNECTTIME ms after the loss,
                    // and then every RECONNECTTIME ms until one succeeds.
                    m_reconnectTimer.Change(RECONNECTTIME, RECONNECTTIME);
                }
            }

            // Raised after m_locker is released, so handlers can query the client without waiting
            // on the lock.
            ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(m_name, m_connectionProperties.HostOrIp, false));
        }

        /// <summary>
        /// Rebuilds the four dictionaries from scratch under m_locker: checksum, paged point texts,
        /// paged area texts, points per area, configured doors with their texts, and paged output
        /// texts. Commands without force are skipped while not initialized, which leaves the
        /// dictionaries empty. Status items for numbers not in the dictionaries are ignored by
        /// HandlePanelStatusMessage.
        /// </summary>
        private void GetAllConfigurationItems()
        {
            lock (m_locker)
            {
                m_logger.LogDebug("GetAllConfigurationItems called");

                m_areaStates.Clear();
                m_configuredPointStatus.Clear();
                m_configuredDoors.Clear();
                m_configuredOutputsStatus.Clear();

                // get the CRC of the configuration
                Mode2ReqOverallConfigChecksumResponse configResponse = SendCommandAndReceive(new Mode2ReqOverallConfigChecksum()) as Mode2ReqOverallConfigChecksumResponse;
                if (configResponse != null)
                {
                    m_logger.LogDebug("Got CRC={0}", configResponse.CRC);
                    // Stored so that a later configuration change notice carrying the same
                    // checksum does not trigger another reload.
                    m_configurationCRC = configResponse.CRC;
                }

                // Point text
                Dictionary<UInt16, String> pointText = new Dictionary<ushort, string>();
                UInt16 retrievePointStart = 0;
                bool bFinishedPointTexts = false;
                // Paging loop: each request starts from the last point number received, and the
                // loop ends on an empty reply or on no reply. For example, a first page holding
                // points 1 to 8 makes the next request start at 8; a repeated key logs a warning
                // and the later text replaces the earlier one.
                while (!bFinishedPointTexts)
                {
                    Mode2ReqPointTextv2Response res = SendCommandAndReceive(new Mode2ReqPointTextv2(retrievePointStart), false) as Mode2ReqPointTextv2Response;
                    if (res != null)
                    {
                        if (res.Points.Count > 0)
                        {
                            // check if not already exist
                            // iterate keys
                            foreach (KeyValuePair<UInt16, String> item in res.Points)
                            {
                                if (pointText.ContainsKey(item.Key))
                                {
                                    m_logger.LogWarning("GetPointtext unexpected second return of point {0}: \"{1}\" =? \"{2}\"", item.Key, pointText[item.Key], item.Value);
                                }
                                pointText[item.Key] = item.Value;
                                retrievePointStart = item.Key;
                            }
                        }
                        else
                        {
                            bFinishedPointTexts = true;
                        }
                    }
                    else
                    {
                        bFinishedPointTexts = true;
                    }
                }

                // Area text
                Dictionary<UInt16, String> areaText = new Dictionary<ushort, string>();
                UInt16 retrieveAreaStart = 0;
                bool bFinishedAreaTexts = false;
                // Same paging as for points: the cursor follows the last area number in each
                // reply, and an empty page or a missing reply ends the loop.
                while (!bFinishedAreaTexts)
                {
                    Mode2ReqAreaTextv2Response res = SendCommandAndReceive(new Mode2ReqAreaTextv2(retrieveAreaStart), false) as Mode2ReqAreaTextv2Response;
                    if (res != null)
                    {
                        if (res.Areas.Count > 0)
                        {
                            // check if not already exist
                            // iterate keys
                            foreach (KeyValuePair<UInt16, String> item in res.Areas)
                            {
                                if (areaText.ContainsKey(item.Key))
                                {
                                    m_logger.LogWarning("GetAreastext unexpected second return of area {0}: \"{1}\" =? \"{2}\"", item.Key, areaText[item.Key], item.Value);
                                }
                                areaText[item.Key] = item.Value;
                                retrieveAreaStart = item.Key;
                            }
                        }
                        else
                        {
                            bFinishedAreaTexts = true;
                        }
                    }
                    else
                    {
                        bFinishedAreaTexts = true;
                    }
                }

                // initialize the areas
                foreach (KeyValuePair<UInt16, String> item in areaText)
                {
                    // Areas start as Unknown and get a real status from the first area on/off item
                    // pushed by the panel.
                    m_areaStates.Add(item.Key, new AreaStateInformation(item.Value, AreaStatus.Unknown));
                }

                // get point information for each area known and configured
                List<UInt16> areas = new List<ushort>(m_areaStates.Keys);
                foreach (var area in areas)
                {
                    Mode2ReqPointsInAreaResponse ptRes = SendCommandAndReceive(new Mode2ReqPointsInArea(area)) as Mode2ReqPointsInAreaResponse;
                    if (ptRes != null)
                    {
                        foreach (UInt16 point in ptRes.Points)
                        {
                            string pointName = string.Empty;
                            if (pointText.ContainsKey(point))
                            {
                                pointName = pointText[point];
                            }
                            else
                            {
                                // Points without a text entry get a generated name, for instance
                                // point 17 becomes "UnknownPoint17", so name-based lookups still
                                // find them.
                                pointName = string.Format(CultureInfo.CurrentCulture, "UnknownPoint{0}", point);
                            }
                            // Dictionary.Add throws ArgumentException when the same point number
                            // is returned for two areas; the point keeps the number of the area it
                            // was listed under.
                            m_configuredPointStatus.Add(point, new PointStateInformation(pointName, area, PointStatus.Unknown, AreaStatus.Unknown));
                        }
                    }
                }

                // check configured doors
                var doorRes = SendCommandAndReceive(new Mode2ReqConfiguredDoors()) as Mode2ReqConfiguredDoorsResponse;
                if (doorRes != null)
                {
                    foreach (var door in doorRes.ConfiguredDoors)
                    {
                        // One text request per configured door; a door whose text request gets no
                        // reply is left out of the dictionary and so cannot be addressed or
                        // reported.
                        Mode2ReqDoorTextResponse doorNameResponse = SendCommandAndReceive(new Mode2ReqDoorText(door)) as Mode2ReqDoorTextResponse;
                        if (doorNameResponse != null)
                        {
                            m_configuredDoors.Add(door, new DoorStateInformation(doorNameResponse.DoorText, 0));
                        }
                    }
                }

                // Output text
                Dictionary<UInt16, String> outputText = new Dictionary<ushort, string>();
                UInt16 retrieveOutputStart = 0;
                bool bFinishedOutputTexts = false;
                while (!bFinishedOutputTexts)
                {
                    // Same paging scheme as points and areas, using option 1 on the output text
                    // request and reading the reply as the v2 response type.
                    Mode2ReqOutputTextv2Response res = SendCommandAndReceive(new Mode2ReqOutputText(retrieveOutputStart, option: 1), false) as Mode2ReqOutputTextv2Response;
                    if (res != null)
                    {
                        if (res.Outputs.Count > 0)
                        {
                            // check if not already exist
                            // iterate keys
                            foreach (KeyValuePair<UInt16, String> item in res.Outputs)
                            {
                                if (outputText.ContainsKey(item.Key))
                                {
                                    m_logger.LogWarning("GetOutputstext unexpected second return of output {0}: \"{1}\" =? \"{2}\"", item.Key, outputText[item.Key], item.Value);
                                }
                                outputText[item.Key] = item.Value;
                                retrieveOutputStart = item.Key;
                            }
                        }
                        else
                        {
                            bFinishedOutputTexts = true;
                        }
                    }
                    else
                    {
                        bFinishedOutputTexts = true;
                    }
                }

                // initialize the outputs
                foreach (KeyValuePair<UInt16, String> item in outputText)
                {
                    // Outputs start as Inactive rather than unknown, until an output state item
                    // reports otherwise.
                    m_configuredOutputsStatus.Add(item.Key, new OutputStateInformation(item.Value, OutputStatus.Inactive));
                }
                m_logger.LogDebug("GetAllConfigurationItems done");
            }
        }

        /// <summary>
        /// Pages forward through the panel's history ten events per request. Each reply advances
        /// the cursor by its NumberOfEvents; a reply with zero events or no reply ends the loop.
        /// Example: start 500, replies with 10, 10, 3 and 0 events give 523. The event contents are
        /// not used in this method.
        /// </summary>
        private UInt32 GetAllEvents(UInt32 startEvent)
        {
            UInt32 res = startEvent;
            bool bRecvgComplete = false;
            byte events = 10;
            do
            {
                Mode2ReqRawHistoryEventsResponse historyRes = SendCommandAndReceive(new Mode2ReqRawHistoryEvents(events, startingEvent: res), false) as Mode2ReqRawHistoryEventsResponse;
                if (historyRes != null)
                {
                    res += historyRes.NumberOfEvents;

                    if (historyRes.NumberOfEvents == 0)
                    {
                        bRecvgComplete = true;
                    }
                }
                else
                {
                    bRecvgComplete = true;
                }
            }
            while (!bRecvgComplete);


            return res;
        }

        /// <summary>
        /// Convert a byte[] to a string.
        /// </summary>
        /// <param name="msg">The byte[] to convert.</param>
        private static string RawMessage(byte[] msg)
        {
            // Formats bytes as comma-separated hex: BitConverter gives "01-AB", and replacing "-"
            // with ", 0x" after the leading "0x" gives "0x01, 0xAB". An empty array yields just
            // "0x".
            int msgLength = msg.Length;
            byte[] returnBytes = new byte[msgLength];
            System.Buffer.BlockCopy(msg, 0, returnBytes, 0, msgLength);
            return string.Format(CultureInfo.CurrentCulture, "0x{0}", BitConverter.ToString(returnBytes).Replace("-", ", 0x"));
        }

        /// <summary>
        /// Same formatting, limited to the first length bytes; length must not exceed msg.Length or
        /// BlockCopy throws.
        /// </summary>
        private static string RawMessage(byte[] msg, int length)
        {
            byte[] returnBytes = new byte[length];
            System.Buffer.BlockCopy(msg, 0, returnBytes, 0, length);
            return string.Format(CultureInfo.CurrentCulture, "0x{0}", BitConverter.ToString(returnBytes).Replace("-", ", 0x"));
        }

        /// <summary>
        /// Listener thread body. Each read is appended to a local reassembly buffer, and complete
        /// messages are cut from its front until fewer than three bytes remain or the next message
        /// is still incomplete. Command replies go to the waiting sender; pushed status messages go
        /// to HandlePanelStatusMessage on the thread pool. The loop ends when m_bConnected turns
        /// false.
        /// </summary>
        private void OnListen()
        {
            byte[] receivedMessageBuffer = new byte[MESSAGEBUFFERSIZE];
            int osReceivedBuffer = 0;

            while (m_bConnected)
            {
                try
                {
                    int recv = m_clientStream.Read(m_rcvBuffer, 0, BUFFERSIZE);

                    if (recv > 0)
                    {
                        // received an update
                        m_lastTimeMessageReceived = Environment.TickCount;
                        // append to the buffer
                        Array.Copy(m_rcvBuffer, 0, receivedMessageBuffer, osReceivedBuffer, recv);
                        osReceivedBuffer += recv;

                        bool bMessageIncomplete = false;
                        // keep checking the buffer whether it holds a response or periodic item
                        while (osReceivedBuffer >= 3 && !bMessageIncomplete)
                        {
                            byte[] msgComplete = null;
                            int iMessageLength = 0;
                            BGSeriesControlPanelProtocolType messageType = (BGSeriesControlPanelProtocolType)receivedMessageBuffer[BGSeriesControlPanelHelpers.ProtocolTypePosition];
                            switch (messageType)
                            {
                                case BGSeriesControlPanelProtocolType.CommandAndResponseType:
                                    {
                                        // command/response
                                        iMessageLength = receivedMessageBuffer[BGSeriesControlPanelCommand.LENGTHPOSITION];

                                        if (osReceivedBuffer >= (iMessageLength + 2))
                                        {
                                            // we have a message to process
                                            msgComplete = new byte[iMessageLength + 2];
                                            Array.Copy(receivedMessageBuffer, 0, msgComplete, 0, iMessageLength + 2);
                                        }
                                        else
                                        {
                                            // we don't have a complete message to process                                               
                                            bMessageIncomplete = true;
                                            // Leaves the switch only; the inner while then ends
                                            // because bMessageIncomplete is true, and the buffered
                                            // bytes stay for the next read.
                                            break;
                                        }

                                        // remove processed message
                                        osReceivedBuffer -= (iMessageLength + 2);
                                        if (osReceivedBuffer < 0)
                                        {
                                            m_logger.LogWarning("BGSeriesControlPanelClient.OnListen messagebufferposition < 0 \"{0}\"", osReceivedBuffer);
                                            osReceivedBuffer = 0;
                                        }
                                        else if (osReceivedBuffer > 0)
                                        {
                                            // copy down the remaining data in the buffer                                                  
                                            Array.Copy(receivedMessageBuffer, iMessageLength + 2, receivedMessageBuffer, 0, osReceivedBuffer);
                                        }

                                        // handle response messages                                            
                                        m_responseMessage = msgComplete;
                                        // signal the send method the response has been received
                                        m_responseReceived.Set();
                                    }
                                    break;
                                case BGSeriesControlPanelProtocolType.AsyncPanelStatusMessagesType:
                                case BGSeriesControlPanelProtocolType.HistoryRecordMessageType:
                                case BGSeriesControlPanelProtocolType.EventLogMessageType:
                                    {
                                        // status message
                                        iMessageLength = PanelStatusMessage.GetLength(receivedMessageBuffer);

                                        if (osReceivedBuffer >= (iMessageLength + 3))
                                        {
                                            // we have a message to process
                                            msgComplete = new byte[iMessageLength + 3];
                                            Array.Copy(receivedMessageBuffer, 0, msgComplete, 0, iMessageLength + 3);
                                        }
                                        else
                                        {
                                            // we don't have a complete message to process                                               
                                            bMessageIncomplete = true;
                                            break;
                                        }

                                        // remove processed message
                                        osReceivedBuffer -= (iMessageLength + 3);
                                        if (osReceivedBuffer < 0)
                                        {
                                            m_logger.LogWarning("BGSeriesControlPanelClient.OnListen messagebufferposition < 0 \"{0}\"", osReceivedBuffer);
                                            osReceivedBuffer = 0;
                                        }
                                        else if (osReceivedBuffer > 0)
                                        {
                                            // copy down the remaining data in the buffer                                                  
                                            Array.Copy(receivedMessageBuffer, iMessageLength + 3, receivedMessageBuffer, 0, osReceivedBuffer);
                                        }


                                        // handle update messages                                            
                                        if (msgComplete[0] == (byte)BGSeriesControlPanelProtocolType.AsyncPanelStatusMessagesType)
                                        {
                                            // handle the panel update in another thread
                                            Task.Run(() =>
                                            {
                                                HandlePanelStatusMessage(msgComplete);
                                            });
                                        }
                                    }
                                    break;

                                default:
                                    // something is wrong								
                                    osReceivedBuffer = 0;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // other side is disconnecting
                        m_logger.LogDebug("0 bytes received");
                        // A zero-byte read means the peer closed the stream; OnDisconnected clears
                        // m_bConnected, so the loop ends.
                        OnDisconnected();
                    }
                }
                catch (IOException e)
                {
                    // connection closed
                    OnDisconnected();
                    m_logger.LogDebug("Receive exc: {0}", e);
                }
                catch (ObjectDisposedException e)
                {
                    // connection closed
                    OnDisconnected();
                    m_logger.LogDebug("ObjectDisposedException exc: {0}", e);
                }
                catch (NullReferenceException e)
                {
                    // connection closed, m_clientStream already nulled
                    OnDisconnected();
                    m_logger.LogDebug("NullReferenceException exc: {0}", e);
                }
            }
            m_logger.LogDebug("OnListenEXIT");
        }

        /// <summary>
        /// Decodes one pushed status message and applies its items to the dictionaries under
        /// m_locker, collecting event arguments in lists. The events are raised after the lock is
        /// released, in the order areas, doors, event-log entries, outputs, points. A message that
        /// fails to unmarshal is dropped without an event.
        /// </summary>
        private void HandlePanelStatusMessage(byte[] update)
        {
            PanelStatusMessage statusMessage = new PanelStatusMessage();
            if (statusMessage.Unmarshal(update))
            {

                List<AreaStatusEventArgs> areaUpdates = new List<AreaStatusEventArgs>();
                List<DoorStateEventArgs> doorUpdates = new List<DoorStateEventArgs>();
                List<EventLogEventArgs> doorHeld = new List<EventLogEventArgs>();
                List<PointStateEventArgs> pointUpdates = new List<PointStateEventArgs>();
                List<OutputStateEventArgs> outputUpdates = new List<OutputStateEventArgs>();

                lock (m_locker)
                {
                    foreach (var item in statusMessage.StatusItems)
                    {
                        switch (item.ItemType)
                        {
                            case StatusItemDataType.ConfidenceMessages:
                                break;
                            case StatusItemDataType.AlarmMemorySummaryState:
                                break;
                            case StatusItemDataType.EventLogEntries:
                                {
                                    // Event Log 
                                    if (item is EventLogEntriesStatusItem ev)
                                    {
                                        foreach (var evitem in ev.Entries)
                                        {
                                            m_logger.LogDebug("Eventlog: \"{0}\". ContactId \"{1}\" Area={2}, P1={3}, P2={4}, P3={5}", evitem.EventString, evitem.ContactId, evitem.AreaNumber, evitem.Parameter1, evitem.Parameter2, evitem.Parameter3);

                                            // Each event log entry in the message is raised
                                            // through OnDoorHeld, carrying the host, the new flag
                                            // and the event text.
                                            doorHeld.Add(new EventLogEventArgs(m_connectionProperties.HostOrIp, evitem.IsNew, evitem.EventString));
                                        }
                                    }
                                    break;
                                }
                            case StatusItemDataType.ConfigurationChangeState:
                                {
                                    if (item is ConfigurationChangeStatusItem configChanged)
                                    {
                                        m_logger.LogDebug("ConfigurationChangeStatusItem rcvd: crc={0}", configChanged.Crc);
                                        // Only a checksum different from the stored one sets the
                                        // flag; the reload itself is left to the next heartbeat.
                                        if (m_configurationCRC != configChanged.Crc)
                                        {
                                            m_configurationCRC = configChanged.Crc;

                                            m_logger.LogDebug("Config change: crc={0}. Config will be retrieved on next heartbeat message", configChanged.Crc);
                                            m_bConfigurationChanged = true;
                                        }
                                    }
                                    break;
                                }
                            case StatusItemDataType.AreaOnOffState:
                                {
                                    // area onoff state
                                    AreaOnOffStatusItem onOffState = item as AreaOnOffStatusItem;
                                    if (onOffState != null)
                                    {
                                        foreach (var stateItem in onOffState.Entries)
                                        {
                                            // Items for area numbers not in the configuration are
                                            // skipped, so no event carries an area without a name.
                                            if (m_areaStates.ContainsKey(stateItem.AreaNumber))
                                            {
                                                // If the generic points config is set, points might get in this update (maybe not yet within the configuration) resulting in an invalid area-index
                                                m_areaStates[stateItem.AreaNumber].Status = stateItem.AreaStatus;
                                                areaUpdates.Add(new AreaStatusEventArgs(m_name, m_connectionProperties.HostOrIp, m_areaStates[stateItem.AreaNumber].Name, stateItem.AreaNumber, m_areaStates[stateItem.AreaNumber].Status));
                                            }
                                        }
                                    }
                                    break;
                                }
                            case StatusItemDataType.AreaReadyState:
                                {
                                    // area ready state
                                    break;
                                }
                            case StatusItemDataType.OutputState:
                                {
                                    // output state
                                    OutputStateStatusItem outputState = item as OutputStateStatusItem;
                                    if (outputState != null)
                                    {
                                        foreach (var outItem in outputState.Entries)
                                        {
                                            // Updates for outputs not in the configuration are
                                            // ignored; known outputs get their stored status
                                            // replaced and an event with the new status.
                                            if (m_configuredOutputsStatus.ContainsKey(outItem.OutputNumber))
                                            {
                                                // If the integration protocol is set to generic outputs config might set us in a state where we get an update for an output which is not in the configuration 
                                                m_configuredOutputsStatus[outItem.OutputNumber].Status = outItem.OutputState;
                                                outputUpdates.Add(new OutputStateEventArgs(m_name, m_connectionProperties.HostOrIp, outItem.OutputNumber, m_configuredOutputsStatus[outItem.OutputNumber].Name, outItem.OutputState));
                                            }
                                        }
                                    }
                                    break;
                                }
                            case StatusItemDataType.PointState:
                                {
                                    PointStateStatusItem pointState = item as PointStateStatusItem;
                                    if (pointState != null)
                                    {
                                        foreach (var pointItem in pointState.Entries)
                                        {
                                            // Only configured points are updated; the event
                                            // carries the stored name, area number and stored area
                                            // status along with the new point status.
                                            if (m_configuredPointStatus.ContainsKey(pointItem.PointNumber))
                                            {
                                                // If the generic points config is set, points might get in this update (maybe not yet within the configuration) resulting in an invalid area-index
                                                m_configuredPointStatus[pointItem.PointNumber].PointStatus = pointItem.PointStatus;
                                                pointUpdates.Add(new PointStateEventArgs(m_name, m_connectionProperties.HostOrIp, pointItem.PointNumber, m_configuredPointStatus[pointItem.PointNumber].PointName, m_configuredPointStatus[pointItem.PointNumber].AreaNumber, pointItem.PointStatus, m_configuredPointStatus[pointItem.PointNumber].AreaStatus));                                                                        
                                            }
                                        }
                                    }
                                    break;
                                }
                            case StatusItemDataType.DoorState:
                                {
                                    // door state
                                    DoorStateStatusItem doorState = item as DoorStateStatusItem;
                                    if (doorState != null)
                                    {
                                        foreach (var doorItem in doorState.Entries)
                                        {
                                            if (m_configuredDoors.ContainsKey((byte)doorItem.DoorNumber))
                                            {
                                                // The event is built before the stored state is
                                                // overwritten, so it carries both the previous state
                                                // and the new status.
                                                doorUpdates.Add(new DoorStateEventArgs(m_name, m_connectionProperties.HostOrIp, m_configuredDoors[(byte)doorItem.DoorNumber].Name, m_configuredDoors[(byte)doorItem.DoorNumber].State, doorItem.DoorStatus));
                                                m_configuredDoors[(byte)doorItem.DoorNumber].State = doorItem.DoorStatus;
                                            }
                                        }
                                    }
                                    break;
                                }

                            case StatusItemDataType.WalkTestState:
                                {
                                    break;
                                }
                            default:
                                m_logger.LogWarning("Unknown message type received {0}", item.ItemType);
                                break;
                        }
                    }
                }

                foreach (var area in areaUpdates)
                {
                    EventHandler<AreaStatusEventArgs> eventHandler = OnAreaStateChanged;
                    if (eventHandler is null)
                    {
                    }
                    else
                    {
                        eventHandler(sender: this, area);
                    }
                }

                foreach (var door in doorUpdates)
                {
                    EventHandler<DoorStateEventArgs> eventHandler = OnDoorStateChanged;
                    if (eventHandler is null)
                    {
                    }
                    else
                    {
                        eventHandler(sender: this, door);
                    }
                }

                foreach (var door in doorHeld)
                {
                    EventHandler<EventLogEventArgs> eventHandler = OnDoorHeld;
                    if (eventHandler is null)
                    {
                    }
                    else
                    {
                        eventHandler(sender: this, door);
                    }
                }


                foreach (var output in outputUpdates)
                {
                    EventHandler<OutputStateEventArgs> eventHandler = OnOutputStateChanged;
                    if (eventHandler is null)
                    {
                    }
                    else
                    {
                        eventHandler(sender: this, output);
                    }
                }

                foreach (var input in pointUpdates)
                {
                    EventHandler<PointStateEventArgs> eventHandler = OnPointStateChanged;
                    if (eventHandler is null)
                    {
                    }
                    else
                    {
                        eventHandler(sender: this, input);
                    }
                }
            }
        }

        /// <summary>
        /// Marshals the command and writes it to the stream. Returns false for a null command or a
        /// missing stream, and when the write fails with an IO, disposed-object or null-reference
        /// exception; a reply is not awaited here.
        /// </summary>
        private bool SendCommand(BGSeriesControlPanelCommand cmd)
        {
            bool bResult = false;

            if ((null != cmd) && (null != m_clientStream))
            {
                try
                {
                    byte[] request = cmd.Marshal;
                    // send the encrypted message
                    m_clientStream.Write(request, 0, request.Length);
                    m_clientStream.Flush();
                    bResult = true;
                }
                catch (IOException)
                {
                    // connection closed
                }
                catch (ObjectDisposedException)
                {
                    // connection closed
                }
                catch (NullReferenceException)
                {
                    // connection closed, m_clientStream already nulled
                }
            }

            return bResult;
        }

        /// <summary>
        /// Sends one command and waits up to RESPONSE_TIMEOUT for the reply the listener hands
        /// over. Nothing is sent unless connected and either initialized or forced. Returns null
        /// when the send fails, the wait times out or no reply bytes were stored; otherwise the
        /// reply is decoded against the command that was sent.
        /// </summary>
        private BGSeriesControlPanelResponse SendCommandAndReceive(BGSeriesControlPanelCommand cmd, bool force = false)
        {
            BGSeriesControlPanelResponse res = null;
            if (m_bConnected && (m_bInitialized || force))
            {
                // Single send thread
                lock (m_sendLocker)
                {
                    // Reset before sending, so a signal set for an earlier reply cannot end this
                    // wait early.
                    m_responseReceived.Reset();
                    if (SendCommand(cmd))
                    {
                        // if we did not receive a response within the response timeout, we can assume the other side does not care
                        if ((m_responseReceived.WaitOne(RESPONSE_TIMEOUT, true)) && (null != m_responseMessage))
                        {
                            // we should have the response                        
                            res = BGSeriesControlPanelResponse.CreateResponse(cmd, m_responseMessage);
                            // The slot is cleared after decoding, so the next command cannot pick
                            // up this reply.
                            m_responseMessage = null;
                        }
                    }

                }
            }
            return res;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Mutable holder for an area's name and last status; status updates change it in place
        /// inside the dictionary.
        /// </summary>
        private class AreaStateInformation
        {
            private string m_areaName;
            private AreaStatus m_areaStatus;
            public string Name { get { return this.m_areaName; } }

            public AreaStatus Status
            {
                get
                {
                    return m_areaStatus;
                }
                set
                {
                    m_areaStatus = value;
                }
            }

            public AreaStateInformation(string name, AreaStatus status)
            {
                m_areaName = name;
                m_areaStatus = status;
            }
        }

        /// <summary>
        /// Holds a point's name, the area it was listed under during configuration, and the
        /// statuses reported in point events; the status setters are used in place inside the
        /// dictionary.
        /// </summary>
        private class PointStateInformation
        {
            private ushort m_areaNr;
            private PointStatus m_pointStatus;
            private AreaStatus m_areaStatus;
            private string m_pointName;

            public string PointName { get { return this.m_pointName; } }
            public ushort AreaNumber { get { return this.m_areaNr; } }

            public PointStatus PointStatus
            {
                get
                {
                    return m_pointStatus;
                }
                set
                {
                    m_pointStatus = value;
                }
            }
            public AreaStatus AreaStatus
            {
                get
                {
                    return m_areaStatus;
                }
                set
                {
                    m_areaStatus = value;
                }
            }

            public PointStateInformation(string pointName, ushort area, PointStatus pointStatus, AreaStatus areaStatus)
            {
                m_pointName = pointName;
                m_areaNr = area;
                m_pointStatus = pointStatus;
                m_areaStatus = areaStatus;
            }
        }
        /// <summary>
        /// Holds a door's name and its last state byte, starting at 0; the status handler reads the
        /// old value before overwriting it.
        /// </summary>
        private class DoorStateInformation
        {
            private string m_name;
            private byte m_doorState;
            public string Name { get { return this.m_name; } }

            public byte State
            {
                get
                {
                    return m_doorState;
                }
                set
                {
                    m_doorState = value;
                }
            }
            public DoorStateInformation(string name, byte state)
            {
                m_name = name;
                m_doorState = state;
            }
        }
        /// <summary>
        /// Holds an output's name and last status; SetOutputState does not change it, only pushed
        /// output state items do.
        /// </summary>
        private class OutputStateInformation
        {
            private string m_outputName;
            private OutputStatus m_outputStatus;
            public string Name { get { return this.m_outputName; } }

            public OutputStatus Status
            {
                get
                {
                    return m_outputStatus;
                }
                set
                {
                    m_outputStatus = value;
                }
            }
            public OutputStateInformation(string name, OutputStatus status)
            {
                m_outputName = name;
                m_outputStatus = status;
            }
        }

        #endregion
    }
}
