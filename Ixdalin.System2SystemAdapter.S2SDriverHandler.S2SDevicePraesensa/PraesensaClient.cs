/*
 * Manages one connection to a remote system through OpenInterfaceNetClient and exposes it as
 * commands and events. A timer runs connect attempts. After a connect, the client loads the
 * system's name lists, subscribes to BGM, resource, virtual input and alarm updates, and only then
 * marks itself connected. Commands translate internal names to external ones, forward the request
 * to the client and turn the error code into a bool. Callbacks translate names back to internal
 * form and re-raise them as this class's events, each tagged with the device name and host.
 * Initialize must run before any command, and Shutdown or Dispose tears the connection down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Ixdalin.PRAESENSA.OpenInterface;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.Omneo.Helpers;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDevicePraesensa
{
    public class PraesensaClient : BaseClass
    {
        /// <summary>
        /// Alarm state carried by EvacStateChanged and FaultStateChanged. OnAlarmUpdate maps each
        /// OpenInterface alarm state onto it, and any state it does not match stays Inactive.
        /// </summary>
        public enum EvacAndFaultState : int
        {
            Inactive = 0,
            Active,
            Acknowledged
        }

        /// <summary>
        /// Sentinel call id. StartCreatedCall returns false for it without contacting the system.
        /// </summary>
        public const uint INVALID_CALLID = uint.MaxValue;

        /// <summary>
        /// Priority bands: background music uses 0, normal calls 32 through 223, and evacuation
        /// calls 224 through 255. Nothing in this class checks a value against them, and CreateCall
        /// forwards its priority unchanged.
        /// </summary>
        public const int MINIMUM_BGM_CALL_PRIORITY = 0;
        public const int MINIMUM_CALL_PRIORITY = 32;
        public const int MAXIMUM_NORMAL_CALL_PRIORITY = 223;
        public const int MINIMUM_EVAC_CALL_PRIORITY = 224;
        public const int MAXIMUM_CALL_PRIORITY = 255;

        /// <summary>
        /// Attenuation range of 0 to 60. CreateCall forwards its value without checking it.
        /// </summary>
        public const int MINIMUM_CALL_ATTENUATION = 0;
        public const int MAXIMUM_CALL_ATTENUATION = 60;

        /// <summary>
        /// BGM volume range from -96 up to 0. SetBgmVolume passes its value on without clamping it.
        /// </summary>
        public const int MAXIMUM_BGM_VOLUME = 0;
        public const int MINIMUM_BGM_VOLUME = -96;

        /// <summary>
        /// The first connect attempt waits a random 0 to 4999 ms, and later retries are spaced
        /// 10000 ms apart.
        /// </summary>
        private const int CONNECT_STARTUP = 5000;
        private const int RECONNECT_TIMEOUT = 10000;

        private readonly ILogging m_logger;
        private OpenInterfaceNetClient m_client;
        /// <summary>
        /// Created in Initialize. It is null before that and after Shutdown or Dispose, and the
        /// timer callback treats null as a signal to do nothing.
        /// </summary>
        private Timer m_connectionTimer;

        /// <summary>
        /// Shared by the timer callback and Shutdown, so a connect attempt and a teardown never run
        /// at the same time.
        /// </summary>
        private readonly object m_locker = new object();

        /// <summary>
        /// Set by Initialize and cleared by Shutdown. The timer callback only attempts to connect
        /// while it is true.
        /// </summary>
        private bool m_bInitialized;
        /// <summary>
        /// Set only at the end of a fully successful connect attempt, after names are loaded and
        /// subscriptions are in place. It is cleared on a broken connection and on Shutdown.
        /// </summary>
        private bool m_bConnected;

        private readonly string m_deviceName;
        private readonly PraesensaConnectionProperties m_connectionProperties;

        /// <summary>
        /// Filled on each successful connect. The fetch replaces these list objects, while a broken
        /// connection clears them in place. A reference taken from a property earlier is therefore
        /// emptied on disconnect and never sees the names from the next connect.
        /// </summary>
        private List<string> m_messageNames = new List<string>();
        private List<string> m_zoneNames = new List<string>();
        private List<string> m_zoneGroupNames = new List<string>();
        private List<string> m_viNames = new List<string>();
        private List<string> m_audioInputNames = new List<string>();
        private List<string> m_bgmChannelNames = new List<string>();

        public event EventHandler<ConnectionStateChanged> ConnectionChanged;
        public event EventHandler<CallEndedEventArgs> OnCallEndded;
        public event EventHandler<VirtualInputContactChangedEventArgs> VirtualInputContactChanged;
        public event EventHandler<AlarmStateChangedEventArgs> EvacStateChanged;
        public event EventHandler<AlarmStateChangedEventArgs> FaultStateChanged;
        public event EventHandler<BgmVolumeChangedEventArgs> BgmVolumeChanged;
        public event EventHandler<BgmRoutingChangedEventArgs> BgmRoutingChanged;
        public event EventHandler<ResourceStateChangedEventArgs> ResourceStateChanged;

        /// <summary>
        /// Read without taking m_locker.
        /// </summary>
        public bool Connected { get { return m_bConnected; } }
        public PraesensaConnectionProperties ConnectionProperties { get { return m_connectionProperties; } }
        public string HostName { get { return m_connectionProperties.HostOrIp; } }

        /// <summary>
        /// These return the live lists, not copies, so a caller that changes one changes this
        /// client's state.
        /// </summary>
        public IList<string> Messages { get { return m_messageNames; } }
        public IList<string> Zones { get { return m_zoneNames; } }
        /// <summary>
        /// Builds a new list on every read, with zones first and then zone groups.
        /// </summary>
        public IList<string> ZonesAndZoneGroups { get { return m_zoneNames.Concat(m_zoneGroupNames).ToList(); } }
        public IList<string> VirtualInputContacts { get { return m_viNames; } }
        public IList<string> AudioInputs { get { return m_audioInputNames; } }
        public IList<string> BgmChannels { get { return m_bgmChannelNames; } }

        /// <summary>
        /// Only stores its arguments and rejects nulls. No connection is made until Initialize
        /// starts the timer.
        /// </summary>
        public PraesensaClient(ILogging logger, string deviceName, PraesensaConnectionProperties connectionProperties)
        {
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            m_deviceName = deviceName ?? throw new ArgumentNullException(nameof(deviceName));
            m_connectionProperties = connectionProperties ?? throw new ArgumentNullException(nameof(connectionProperties));
        }

        /// <summary>
        /// Checks credentials with a temporary client that is independent of any instance. It
        /// returns true only when Connect reports OK, disconnects in that case, and disposes the
        /// client once Connect has returned.
        /// </summary>
        public static bool TestConnection(string hostOrIp, string userName, string password, bool bSecure)
        {
            bool bResult = false;

            OpenInterfaceNetClient client = new OpenInterfaceNetClient();
            TOIErrorCode res = client.Connect(hostOrIp, userName, password, bSecure);

            if (res == TOIErrorCode.OIERROR_OK)
            {
                bResult = true;
                client.Disconnect();
            }

            client.Dispose();

            return bResult;
        }

        /// <summary>
        /// Creates the client, hooks its events and starts the timer. The m_bInitialized guard
        /// turns a second call into a no-op, while after Shutdown a call builds a fresh client.
        /// Example: if Next returns 2300, the first attempt fires after 2300 ms. The callback then
        /// stops the timer itself, so the 10000 ms period only matters once a failure or a broken
        /// connection rearms it.
        /// </summary>
        public void Initialize()
        {
            if (!m_bInitialized)
            {
                m_client = new OpenInterfaceNetClient();

                m_client.CallStateChanged += OnCallStateChanged;
                m_client.VirtualControlInputStateChanged += OnVirtualInputContactChanged;
                m_client.AlarmUpdate += OnAlarmUpdate;
                m_client.BgmVolumeChanged += OnBgmVolumeChanged;
                m_client.BgmRoutingChanged += OnBgmRoutingChanged;
                m_client.ResourceStateChanged += OnResourceStateChanged;
                m_client.ConnectionBroken += OnOIClientConnectionBroken;

                Random r = new Random();
                int nConnectStartup = r.Next(CONNECT_STARTUP);

                m_connectionTimer = new Timer(OnConnectionTimerElapsed, null, nConnectStartup, RECONNECT_TIMEOUT);

                m_logger?.LogDebug("PraesensaClient.Initialize done, first connect attempt {0}ms", nConnectStartup);

                m_bInitialized = true;
            }
        }

        /// <summary>
        /// Holds m_locker, so it cannot interleave with a connect attempt. Setting
        /// m_connectionTimer to null makes a callback that is already waiting on the lock exit at
        /// its null check. Handlers are detached before Disconnect, so nothing raised while
        /// disconnecting reaches this instance.
        /// </summary>
        public void Shutdown()
        {
            lock (m_locker)
            {
                m_bInitialized = false;

                if(m_connectionTimer != null)
                {
                    m_connectionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    m_connectionTimer.Dispose();
                    m_connectionTimer = null;
                }

                m_bConnected = false;

                if (m_client != null)
                {
                    m_client.CallStateChanged -= OnCallStateChanged;
                    m_client.VirtualControlInputStateChanged -= OnVirtualInputContactChanged;
                    m_client.AlarmUpdate -= OnAlarmUpdate;
                    m_client.BgmVolumeChanged -= OnBgmVolumeChanged;
                    m_client.BgmRoutingChanged -= OnBgmRoutingChanged;
                    m_client.ResourceStateChanged -= OnResourceStateChanged;
                    m_client.ConnectionBroken -= OnOIClientConnectionBroken;

                    m_client.Disconnect();
                    m_client.Dispose();
                    m_client = null;
                }
            }
        }

        /// <summary>
        /// Creates a call without starting it; pass the returned id to StartCreatedCall. Zones are
        /// translated to external names, null chimes become empty strings and a null message list
        /// becomes an empty one. Live audio is enabled only when audioInput is non-blank, and the
        /// same attenuation fills all four attenuation arguments. The error code is not examined,
        /// so the result is whatever the client wrote to callid.
        /// </summary>
        public uint CreateCall(IReadOnlyList<string> zones, IReadOnlyList<string> messages, string startChime, string endChime, uint callPriority, uint attenuation, string audioInput)
        {
            uint callid = PraesensaClient.INVALID_CALLID;
            TOIErrorCode res = m_client.CreateCallEx3(
                SystemProperty.TranslateToExternal(zones),
                callPriority,
                TOICallOutputHandling.OI_OUTPUT_HANDLING_SYNCHRONOUS,
                TOICallStackingMode.OICSM_WAIT_FOR_ALL,
                0,
                startChime == null ? string.Empty : startChime,
                endChime == null ? string.Empty : endChime,
                !string.IsNullOrWhiteSpace(audioInput),
                string.IsNullOrWhiteSpace(audioInput) ? string.Empty : audioInput,
                messages == null ? new List<string>() : new List<string>(messages),
                0,
                TOICallTiming.OI_CALL_TIMING_NOW_END_OF_PLANNED,
                string.Empty,
                attenuation,
                attenuation,
                attenuation, 
                attenuation,
                false,
                out callid);

            return callid;
        }

        /// <summary>
        /// Returns true only when a valid id was started and the client reported OK.
        /// </summary>
        public bool StartCreatedCall(uint callId)
        {
            bool bResult = false;

            if (PraesensaClient.INVALID_CALLID != callId)
            {
                if (m_client.StartCreatedCall(callId) == TOIErrorCode.OIERROR_OK)
                {
                    bResult = true;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Methods from here on need m_client, which exists only between Initialize and Shutdown or
        /// Dispose. Each returns true only for OIERROR_OK.
        /// </summary>
        public bool AbortCall(uint callid)
        {
            TOIErrorCode res = m_client.AbortCall(callid);
            return res == TOIErrorCode.OIERROR_OK;
        }

        public bool StopCall(uint callid)
        {
            TOIErrorCode res = m_client.StopCall(callid);
            return res == TOIErrorCode.OIERROR_OK;
        }

        /// <summary>
        /// The contact name is translated from internal to external form before it is sent.
        /// </summary>
        public bool ActivateVirtualInputContact(string name)
        {
            return m_client.ActivateVirtualControlInput(SystemProperty.TranslateToExternal(name)) == TOIErrorCode.OIERROR_OK;
        }

        public bool DeactivateVirtualInputContact(string name)
        {
            // Deactivation always uses the OIVCI_STOP variant.
            return m_client.DeactivateVirtualControlInput(SystemProperty.TranslateToExternal(name), TOIVirtualControlInputDeactivation.OIVCI_STOP) == TOIErrorCode.OIERROR_OK;
        }

        public bool SetBgmVolume(int vol, IList<string> zones)
        {
            return m_client.SetBgmVolume(vol, SystemProperty.TranslateToExternal(zones)) == TOIErrorCode.OIERROR_OK;
        }

        /// <summary>
        /// A null zone list returns false without sending a request, a check that SetBgmVolume does
        /// not make.
        /// </summary>
        public bool IncrementBgmVolume(IList<string> zones)
        {
            bool bRes = false;

            if (zones != null)
            {
                bRes = m_client.IncrementBgmVolume(SystemProperty.TranslateToExternal(zones)) == TOIErrorCode.OIERROR_OK;
            }

            return bRes;
        }

        public bool DecrementBgmVolume(IList<string> zones)
        {
            bool bRes = false;

            if (zones != null)
            {
                bRes = m_client.DecrementBgmVolume(SystemProperty.TranslateToExternal(zones)) == TOIErrorCode.OIERROR_OK;
            }

            return bRes;
        }

        /// <summary>
        /// Both the channel and the zones are translated to external names.
        /// </summary>
        public bool AddBgmRouting(string channel, IList<string> zones)
        {
            return m_client.AddBgmRouting(SystemProperty.TranslateToExternal(channel), SystemProperty.TranslateToExternal(zones)) == TOIErrorCode.OIERROR_OK;
        }

        public bool RemoveBgmRouting(string channel, IList<string> zones)
        {
            return m_client.RemoveBgmRouting(SystemProperty.TranslateToExternal(channel), SystemProperty.TranslateToExternal(zones)) == TOIErrorCode.OIERROR_OK;
        }

        /// <summary>
        /// The system assigns eventId, and it is the key that AckFault, ResetFault and ResolveFault
        /// expect. The fault text is sent untranslated.
        /// </summary>
        public bool ReportFault(string faultText, out uint eventId)
        {
            return m_client.ReportFault(faultText, out eventId) == TOIErrorCode.OIERROR_OK;
        }

        public bool AckFault(uint eventId)
        {
            return m_client.AckFault(eventId) == TOIErrorCode.OIERROR_OK;
        }

        public bool ResetFault(uint eventId)
        {
            return m_client.ResetFault(eventId) == TOIErrorCode.OIERROR_OK;
        }

        public bool ResolveFault(uint eventId)
        {
            return m_client.ResolveFault(eventId) == TOIErrorCode.OIERROR_OK;
        }

        /// <summary>
        /// Timer callback that makes one connect attempt. It first stops the timer, so attempts
        /// never overlap and a successful connect leaves the timer stopped. After Connect it
        /// fetches six name lists, then subscribes in order: BGM volume and resources for the
        /// zones, virtual inputs, the evac alarm, the fault alarm, and BGM routing for each
        /// channel. A failure anywhere before the routing step leaves m_bConnected false, which
        /// leads to a disconnect and a 10000 ms retry. A failed routing subscription for one
        /// channel is only logged.
        /// </summary>
        private void OnConnectionTimerElapsed(object o)
        {
            bool raiseConnected = false;
            try
            {
                lock (m_locker)
                if (m_connectionTimer != null)
                {
                    m_connectionTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    if (m_bInitialized && !m_bConnected)
                    {
                        TOIErrorCode res = m_client.Connect(m_connectionProperties.HostOrIp, m_connectionProperties.Username, m_connectionProperties.Password, m_connectionProperties.Secure);

                        if (res == TOIErrorCode.OIERROR_OK)
                        {
                            if (m_client.GetMessageNames(out m_messageNames) == TOIErrorCode.OIERROR_OK &&
                                m_client.GetZoneNames(string.Empty, out m_zoneNames) == TOIErrorCode.OIERROR_OK &&
                                m_client.GetZoneGroupNames(out m_zoneGroupNames) == TOIErrorCode.OIERROR_OK &&
                                m_client.GetVirtualControlInputNames(out m_viNames) == TOIErrorCode.OIERROR_OK &&
                                m_client.GetAudioInputNames(out m_audioInputNames) == TOIErrorCode.OIERROR_OK &&
                                m_client.GetBgmChannelNames(out m_bgmChannelNames) == TOIErrorCode.OIERROR_OK)
                            {
                                TOIErrorCode err = TOIErrorCode.OIERROR_OK;
                                // With no zones, the zone subscriptions are skipped and err stays
                                // OK, so a system without zones can still connect. An empty
                                // contact list is skipped the same way.
                                if (m_zoneNames.Count > 0)
                                {
                                    err = m_client.SetSubscriptionBgmVolume(true, m_zoneNames);
                                    if (err == TOIErrorCode.OIERROR_OK)
                                        err = m_client.SetSubscriptionResources(true, m_zoneNames);
                                }

                                if (err == TOIErrorCode.OIERROR_OK)
                                {
                                    if (m_viNames.Count > 0)
                                    {
                                        err = m_client.SetSubscriptionVirtualControlInputs(true, m_viNames);
                                    }
                                }

                                if(err == TOIErrorCode.OIERROR_OK)
                                {
                                    err = m_client.SetSubscriptionAlarm(TOIAlarmType.OIAT_EVAC, true);
                                }

                                if(err == TOIErrorCode.OIERROR_OK)
                                {
                                    err = m_client.SetSubscriptionAlarm(TOIAlarmType.OIAT_FAULT, true);
                                }

                                if(err == TOIErrorCode.OIERROR_OK)
                                {
                                    foreach (string bgmChannel in m_bgmChannelNames)
                                    {
                                        err = m_client.SetSubscriptionBgmRouting(true, bgmChannel);
                                        if (err != TOIErrorCode.OIERROR_OK)
                                        {
                                            m_logger.LogWarning("SetSubscriptionBgmRouting returns {0} for bgm channel {1}", err, bgmChannel);
                                        }
                                    }

                                    // translate the zones, zone-groups, virtual input-contacts and bgm channels to the 
                                    // internal used configuration name.
                                    m_zoneNames = SystemProperty.TranslateToInternal(m_zoneNames);
                                    // This translation comes only after subscribing, because the
                                    // subscription calls need the external names. Message and
                                    // audio input names stay as fetched.
                                    m_zoneGroupNames = SystemProperty.TranslateToInternal(m_zoneGroupNames);
                                    m_viNames = SystemProperty.TranslateToInternal(m_viNames);
                                    m_bgmChannelNames = SystemProperty.TranslateToInternal(m_bgmChannelNames);

                                    // set connect status
                                    m_bConnected = true;
                                    raiseConnected = true;
                                }
                            }
                        }
                        else
                        {
                            if(m_connectionTimer != null)
                                m_connectionTimer.Change(RECONNECT_TIMEOUT, RECONNECT_TIMEOUT);
                        }

                        // Covers both a failed Connect and a connect whose follow-up calls failed.
                        // Only the second case has a session to close, hence the res check.
                        if(!m_bConnected)
                        {
                            if (res == TOIErrorCode.OIERROR_OK)
                                m_client.Disconnect();
                            if(m_connectionTimer != null)
                                m_connectionTimer.Change(RECONNECT_TIMEOUT, RECONNECT_TIMEOUT);
                            m_logger.LogWarning("Failed to connect to PRAESENSA {0}", m_connectionProperties.HostOrIp);
                        }
                    }
                }

                // Raised after the lock is released, so subscribers run without m_locker held.
                if (raiseConnected)
                    ConnectionChanged?.Invoke(this, new ConnectionStateChanged(m_deviceName, m_connectionProperties.HostOrIp, true));
            }
            catch (Exception ex)
            {
                m_logger.LogFatal("PraesensaClient.OnConnectionTimeElapsed unhandled exception {0}", ex.ToString());
                // Logged as fatal and then rethrown, so the exception still propagates out of the
                // callback.
                throw;
            }
        }

        /// <summary>
        /// Runs when the client reports a broken connection, outside m_locker. The lists are
        /// cleared in place, so references handed out earlier become empty. The timer is rearmed
        /// for 10000 ms and ConnectionChanged reports false.
        /// </summary>
        private void OnOIClientConnectionBroken(object sender, EventArgs e)
        {
            try
            {
                m_messageNames.Clear();
                m_zoneNames.Clear();
                m_zoneGroupNames.Clear();
                m_viNames.Clear();
                m_audioInputNames.Clear();
                m_bgmChannelNames.Clear();

                m_bConnected = false;

                if(m_connectionTimer != null)
                {
                    m_connectionTimer.Change(RECONNECT_TIMEOUT, RECONNECT_TIMEOUT);
                }

                ConnectionChanged?.Invoke(this, new ConnectionStateChanged(m_deviceName, m_connectionProperties.HostOrIp, m_bConnected));
            }
            catch (Exception ex)
            {
                m_logger.LogFatal("PraesensaClient.OnOIClientConnectionBroken unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Only the end and abort states raise OnCallEndded, carrying the system's call id so
        /// callers can match it against CreateCall's result. Every other state is ignored.
        /// </summary>
        private void OnCallStateChanged(object sender, OICallStateChangedEventArgs e)
        {
            try
            {
                if(TOICallState.OICS_END == e.State || TOICallState.OICS_ABORT == e.State)
                {
                    OnCallEndded?.Invoke(this, new CallEndedEventArgs(m_deviceName, m_connectionProperties.HostOrIp, e.CallId));
                }
            }
            catch (Exception ex)
            {
                m_logger.LogFatal("PraesensaClient.OnCallStateChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Contact names are translated back to internal form. Activated is true only for
        /// OIVCIS_ACTIVE, and any other state is reported as false.
        /// </summary>
        private void OnVirtualInputContactChanged(object sender, OIVirtualControlInputStateChangedEventArgs e)
        {
            try
            {
                VirtualInputContactChanged?.Invoke(this, new VirtualInputContactChangedEventArgs(m_deviceName, m_connectionProperties.HostOrIp, SystemProperty.TranslateToInternal(e.VirtualControlInputs), e.State == TOIVirtualControlInputState.OIVCIS_ACTIVE));
            }
            catch (Exception ex)
            {
                m_logger.LogFatal("PraesensaClient.OnVirtualInputContactChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Maps the alarm state first, then picks the event by alarm type: evac goes to
        /// EvacStateChanged and fault to FaultStateChanged, while any other type raises nothing.
        /// Example: an acknowledged fault raises FaultStateChanged with Acknowledged.
        /// </summary>
        private void OnAlarmUpdate(object sender, OIAlarmStateChangedEventArgs e)
        {
            try
            {
                EvacAndFaultState eState = EvacAndFaultState.Inactive;
                switch (e.State)
                {
                    case TOIAlarmState.OIAS_ACKNOWLEDGED:
                        eState = EvacAndFaultState.Acknowledged;
                        break;
                    case TOIAlarmState.OIAS_ACTIVE:
                        eState = EvacAndFaultState.Active;
                        break;
                    case TOIAlarmState.OIAS_INACTIVE:
                        eState = EvacAndFaultState.Inactive;
                        break;
                }

                switch (e.Type)
                {
                    case TOIAlarmType.OIAT_EVAC:
                        EvacStateChanged?.Invoke(this, new AlarmStateChangedEventArgs(m_deviceName, m_connectionProperties.HostOrIp, eState));
                        break;
                    case TOIAlarmType.OIAT_FAULT:
                        FaultStateChanged?.Invoke(this, new AlarmStateChangedEventArgs(m_deviceName, m_connectionProperties.HostOrIp, eState));
                        break;
                }
            }
            catch (Exception ex)
            {
                m_logger.LogFatal("PraesensaClient.OnAlarmUpdate unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// The zone is translated to its internal name, and the volume is passed on as received.
        /// </summary>
        private void OnBgmVolumeChanged(object sender, OIBgmVolumeChangedEventArgs e)
        {
            try
            {
                BgmVolumeChanged?.Invoke(this, new BgmVolumeChangedEventArgs(m_deviceName, m_connectionProperties.HostOrIp, SystemProperty.TranslateToInternal(e.Routing), e.Volume));
            }
            catch (Exception ex)
            {
                m_logger.LogFatal("PraesensaClient.OnBgmVolumeChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// The channel and zones are translated to internal names, and the Added flag is passed
        /// through from the notification.
        /// </summary>
        private void OnBgmRoutingChanged(object sender, OIBgmRoutingChangedEventArgs e)
        {
            try
            {
                BgmRoutingChanged?.Invoke(this, new BgmRoutingChangedEventArgs(m_deviceName, m_connectionProperties.HostOrIp, e.Added, SystemProperty.TranslateToInternal(e.Channel), SystemProperty.TranslateToInternal(e.Routing)));
            }
            catch (Exception ex)
            {
                m_logger.LogFatal("PraesensaClient.OnBgmVolumeChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// InUse is true only for OIRS_INUSE. The priority passes through unchanged, and the
        /// resource names are translated to internal form.
        /// </summary>
        private void OnResourceStateChanged(object sender, OIResourceStateEventArgs e)
        {
            try
            {
                ResourceStateChanged?.Invoke(this, new ResourceStateChangedEventArgs(m_deviceName, m_connectionProperties.HostOrIp, e.State == TOIResourceState.OIRS_INUSE, e.Priority, SystemProperty.TranslateToInternal(e.Resources)));
            }
            catch (Exception ex)
            {
                m_logger.LogFatal("PraesensaClient.OnResourceStateChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Performs the same teardown as Shutdown but without taking m_locker or clearing
        /// m_bInitialized and m_bConnected. It does this only when disposing, then calls the base
        /// class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(m_connectionTimer != null)
                {
                    m_connectionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    m_connectionTimer.Dispose();
                    m_connectionTimer = null;
                }

                if (m_client != null)
                {
                    m_client.CallStateChanged -= OnCallStateChanged;
                    m_client.VirtualControlInputStateChanged -= OnVirtualInputContactChanged;
                    m_client.AlarmUpdate -= OnAlarmUpdate;
                    m_client.BgmVolumeChanged -= OnBgmVolumeChanged;
                    m_client.BgmRoutingChanged -= OnBgmRoutingChanged;
                    m_client.ResourceStateChanged -= OnResourceStateChanged;
                    m_client.ConnectionBroken -= OnOIClientConnectionBroken;

                    m_client.Disconnect();
                    m_client.Dispose();
                    m_client = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
