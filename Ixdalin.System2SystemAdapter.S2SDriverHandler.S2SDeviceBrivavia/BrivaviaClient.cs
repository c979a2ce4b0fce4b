/*
 * Wraps one OpenInterfaceNetClient session to a device. Initialize creates the library client,
 * attaches handlers to its notifications and starts a timer. The timer's callback connects,
 * fetches the device's name lists, subscribes to notifications and raises ConnectionChanged. A
 * broken connection clears the cached lists and rearms the timer, so reconnect attempts repeat
 * every 10000 ms until one succeeds or Shutdown disposes the timer and client. Library
 * notifications become this class's events, carrying device name and host, with names passed
 * through SystemProperty.TranslateToInternal. The command methods forward requests and report
 * OIERROR_OK as true, and they need Initialize to have run first.
 */
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.Omneo.Helpers;
using Ixdalin.Brivavia.OpenInterface;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceBrivavia
{
    public class BrivaviaClient : BaseClass
    {
        /// <summary>
        /// Id value that StartCreatedCall rejects without calling the library; it is the largest
        /// uint.
        /// </summary>
        public const uint INVALID_CALLID = 0xffffffff;

        /// <summary>
        /// Priority bands for callers: BGM from 0, normal calls 32 to 223, evac calls 224 to 255,
        /// so a priority of 230 falls in the evac band. Nothing in this class checks them, and
        /// CreateCall forwards its priority as given.
        /// </summary>
        public const int MINIMUM_BGM_CALL_PRIORITY = 0;
        public const int MINIMUM_CALL_PRIORITY = 32;
        public const int MAXIMUM_NORMAL_CALL_PRIORITY = 223;
        public const int MINIMUM_EVAC_CALL_PRIORITY = 224;
        public const int MAXIMUM_CALL_PRIORITY = 255;

        /// <summary>
        /// Attenuation range for callers; CreateCall forwards its attenuation unchecked into all
        /// four attenuation arguments.
        /// </summary>
        public const int MINIMUM_CALL_ATTENUATION = 0;
        public const int MAXIMUM_CALL_ATTENUATION = 60;

        /// <summary>
        /// BGM volume bounds, with 0 as the maximum and -96 as the minimum; SetBgmVolume forwards
        /// its value without clamping.
        /// </summary>
        public const int MAXIMUM_BGM_VOLUME = 0;
        public const int MINIMUM_BGM_VOLUME = -96;

        /// <summary>
        /// Reduced alarm state reported by EvacStateChanged and FaultStateChanged; OnAlarmUpdate
        /// maps the library's alarm states onto it.
        /// </summary>
        public enum EvacAndFaultState
        {
            Inactive = 0,
            Active = 1,
            Acknowledged = 2
        }

        /// <summary>
        /// These events are raised from the timer callback or from the library's notification
        /// handlers, so they run on whatever threads those run on, with this client as sender.
        /// </summary>
        public event EventHandler<ConnectionStateChanged> ConnectionChanged;
        public event EventHandler<CallEndedEventArgs> OnCallEndded;
        public event EventHandler<VirtualInputContactChangedEventArgs> VirtualInputContactChanged;
        public event EventHandler<AlarmStateChangedEventArgs> EvacStateChanged;
        public event EventHandler<AlarmStateChangedEventArgs> FaultStateChanged;
        public event EventHandler<BgmVolumeChangedEventArgs> BgmVolumeChanged;
        public event EventHandler<BgmRoutingChangedEventArgs> BgmRoutingChanged;
        public event EventHandler<ResourceStateChangedEventArgs> ResourceStateChanged;

        private readonly ILogging m_logger;
        private OpenInterfaceNetClient m_client;
        /// <summary>
        /// Drives connecting. It is stopped while an attempt runs, rearmed after a failure or a
        /// broken connection, and disposed and set to null by Shutdown.
        /// </summary>
        private Timer m_connectionTimer;
        /// <summary>
        /// Makes a second Initialize a no-op, and lets a timer callback that is still pending see
        /// that Shutdown has run.
        /// </summary>
        private bool m_bInitialized = false;
        private bool m_bConnected = false;
        private readonly string m_deviceName;
        private readonly BrivaviaConnectionProperties m_connectionProperties;

        public bool Connected => m_bConnected;

        public BrivaviaConnectionProperties ConnectionProperties => m_connectionProperties;

        public string HostName => m_connectionProperties.HostOrIp;

        /// <summary>
        /// Serializes the timer callback's connect sequence with Shutdown; the notification
        /// handlers do not take it.
        /// </summary>
        private object m_locker = new object();
        /// <summary>
        /// The list fields are replaced through the out arguments on each connect, so a list
        /// obtained from a property earlier keeps its old contents. Clear on a broken connection
        /// empties the current instance in place.
        /// </summary>
        private List<string> m_chimes = new List<string>();
        public IList<string> Chimes => m_chimes;

        private List<string> m_messageNames = new List<string>();
        public IList<string> Messages => m_messageNames;

        private List<string> m_zoneNames = new List<string>();
        public IList<string> Zones => m_zoneNames;

        private List<string> m_zoneGroupNames = new List<string>();

        /// <summary>
        /// Builds a new list on each read, zones first and then zone groups, so changes to the
        /// result never reach the cached lists.
        /// </summary>
        public IList<string> ZonesAndZoneGroups => m_zoneNames.Concat(m_zoneGroupNames).ToList();

        private List<string> m_viNames = new List<string>();

        public IList<string> VirtualInputContacts => m_viNames;

        private List<string> m_audioInputNames = new List<string>();

        public IList<string> AudioInputs => m_audioInputNames;

        private List<string> m_bgmChannelNames = new List<string>();
        public IList<string> BgmChannels => m_bgmChannelNames;

        /// <summary>
        /// All three arguments are required; each null one throws ArgumentNullException.
        /// </summary>
        public BrivaviaClient(ILogging logger, string deviceName, BrivaviaConnectionProperties connectionProperties)
        {
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            m_deviceName = deviceName ?? throw new ArgumentNullException(nameof(deviceName));
            m_connectionProperties = connectionProperties ?? throw new ArgumentNullException(nameof(connectionProperties));
        }

        /// <summary>
        /// Checks the host and credentials with a temporary client of its own, without touching
        /// this instance's state. It returns true only if Connect gives OIERROR_OK, and in that
        /// case it disconnects again. The using block disposes the client either way.
        /// </summary>
        public static bool TestConnection(string hostOrIp, string userName, string password)
        {
            bool bOk = false;
            using (OpenInterfaceNetClient c = new OpenInterfaceNetClient())
            {
                TOIErrorCode toic = c.Connect(hostOrIp, userName, password);
                if (TOIErrorCode.OIERROR_OK == toic)
                {
                    bOk = true;
                    c.Disconnect();
                }
            }
            return bOk;
        }

        /// <summary>
        /// Only the first call after construction or after Shutdown has any effect. The handlers
        /// are attached before the timer is created, so they are in place before the first connect
        /// attempt.
        /// </summary>
        public void Initialize()
        {
            if (!m_bInitialized)
            {
                m_client = new OpenInterfaceNetClient();
                m_client.CallStateChanged += OnCallStateChanged;
                m_client.VirtualControlInputStateChanged += OnVirtualInputContactChanged;
                m_client.AlarmUpdate += OnAlarmUpdate;
                m_client.BGMVolumeChanged += OnBgmVolumeChanged;
                m_client.BGMRoutingChanged += OnBgmRoutingChanged;
                m_client.ResourceStateChanged += OnResourceStateChanged;
                m_client.ConnectionBroken += OnOIClientConnectionBroken;

                // The first attempt comes after a random delay of 0 to 4999 ms from
                // Random.Next(CONNECT_STARTUP). Later firings follow every 10000 ms until the
                // callback stops the timer.
                Random r = new Random();
                int nFirstAttempt = r.Next(CONNECT_STARTUP);
                m_connectionTimer = new Timer(OnConnectionTimerElapsed, null, nFirstAttempt, RECONNECT_TIMEOUT);


                m_logger?.LogDebug("PraesensaClient.Initialize done, first connect attempt {0}ms", nFirstAttempt);
                m_bInitialized = true;
            }
        }

        /// <summary>
        /// Timer delays in milliseconds: the exclusive upper bound for the first attempt's delay,
        /// and the interval between retries.
        /// </summary>
        private const int CONNECT_STARTUP   = (5 * 1000);
        private const int RECONNECT_TIMEOUT = (10 * 1000);

        #region OI Callback handlers
        /// <summary>
        /// Timer callback that makes one connect attempt. It stops the timer first, so no further
        /// firings arrive while it connects, and so the timer stays quiet once connected. The timer
        /// is restarted only when the attempt fails, or later by OnOIClientConnectionBroken.
        /// </summary>
        private void OnConnectionTimerElapsed(object o)
        {
            bool raiseConnected = false;
            try
            {
                // The lock covers only the if statement below, so ConnectionChanged is raised
                // after it is released. The null check skips the attempt once Shutdown has
                // disposed the timer.
                lock (m_locker)
                if (null != m_connectionTimer)
                {
                    m_connectionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    // A firing after Shutdown, or one while already connected, does nothing beyond
                    // stopping the timer.
                    if (m_bInitialized && !m_bConnected)
                    {
                        // After Connect succeeds, the name lists are fetched. Each out argument
                        // replaces its field, and the && chain stops at the first failing fetch;
                        // the later fields keep their old lists and the subscriptions are skipped.
                        if (TOIErrorCode.OIERROR_OK == m_client.Connect(m_connectionProperties.HostOrIp, m_connectionProperties.Username, m_connectionProperties.Password))
                        {
                            // try and get the collections
                            if (TOIErrorCode.OIERROR_OK == m_client.GetMessageNames(out m_messageNames) &&
                               TOIErrorCode.OIERROR_OK == m_client.GetChimeNames(out m_chimes) &&
                               TOIErrorCode.OIERROR_OK == m_client.GetZoneNames(string.Empty, out m_zoneNames) &&
                               TOIErrorCode.OIERROR_OK == m_client.GetZoneGroupNames(out m_zoneGroupNames) &&
                               TOIErrorCode.OIERROR_OK == m_client.GetVirtualControlInputNames(out m_viNames) &&
                               TOIErrorCode.OIERROR_OK == m_client.GetAudioInputNames(out m_audioInputNames) &&
                               TOIErrorCode.OIERROR_OK == m_client.GetBGMChannelNames(out m_bgmChannelNames))
                            {
                                // The subscriptions run in order, each only if every earlier step
                                // returned OIERROR_OK. An empty zone or VI list skips its
                                // subscriptions without failing; for example, a device with no
                                // zones still subscribes to its VIs and to alarms.
                                TOIErrorCode toic = TOIErrorCode.OIERROR_OK;
                                if (m_zoneNames.Count > 0)
                                {
                                    toic = m_client.SetSubscriptionBGMVolume(true, m_zoneNames);
                                    if (TOIErrorCode.OIERROR_OK == toic)
                                    {
                                        toic = m_client.SetSubscriptionResources(true, m_zoneNames);
                                    }
                                }
                                if (TOIErrorCode.OIERROR_OK == toic && m_viNames.Count > 0)
                                {
                                    toic = m_client.SetSubscriptionVirtualControlInputs(true, m_viNames);
                                }
                                if (TOIErrorCode.OIERROR_OK == toic)
                                {
                                    toic = m_client.SubscribeToAlarmUpdates(TOIAlarmType.OIAT_EVAC, true);
                                }
                                if (TOIErrorCode.OIERROR_OK == toic)
                                {
                                    toic = m_client.SubscribeToAlarmUpdates(TOIAlarmType.OIAT_FAULT, true);
                                }
                                // BGM routing subscriptions are made per channel. A failing one is
                                // only logged: it neither stops the loop nor keeps the connection
                                // from counting as established.
                                if (TOIErrorCode.OIERROR_OK == toic)
                                {
                                    foreach (string s in m_bgmChannelNames)
                                    {
                                        toic = m_client.SetSubscriptionBGMRouting(true, s);
                                        if (TOIErrorCode.OIERROR_OK != toic)
                                        {
                                            m_logger.LogWarning("SetSubscriptionBgmRouting returns {0} for bgm channel {1}", toic, s);
                                        }
                                    }

                                    // now translate all new strings
                                    m_zoneNames = SystemProperty.TranslateToInternal(m_zoneNames);
                                    // Zone, zone group and BGM channel names are translated only
                                    // after the subscription calls above, so those calls received
                                    // the names as fetched. Message, chime, VI and audio input
                                    // names stay as fetched.
                                    m_zoneGroupNames = SystemProperty.TranslateToInternal(m_zoneGroupNames);
                                    m_bgmChannelNames = SystemProperty.TranslateToInternal(m_bgmChannelNames);

                                    // m_bConnected is set only here, after every required step has
                                    // succeeded. raiseConnected holds the event back until the
                                    // lock has been left.
                                    m_bConnected = true;
                                    raiseConnected = true;
                                }
                            }
                            // Any failure after a successful Connect drops the half-set-up
                            // session, so the next attempt starts again from Connect.
                            if (!m_bConnected)
                            {
                                m_client.Disconnect();
                            }
                        }
                        else
                        {
                            if (null != m_connectionTimer)
                            {
                                m_connectionTimer.Change(RECONNECT_TIMEOUT, RECONNECT_TIMEOUT);
                            }
                        }
                        // Every failed path, including a failed Connect, logs a warning and rearms
                        // the timer for another attempt in 10000 ms.
                        if (!m_bConnected)
                        {
                            m_logger.LogWarning("Failed to connect to PRAESENSA {0}", m_connectionProperties.HostOrIp);
                            m_connectionTimer.Change(RECONNECT_TIMEOUT, RECONNECT_TIMEOUT);
                        }
                    }
                }

                if (raiseConnected && null != ConnectionChanged)
                {
                    ConnectionChanged(this, new ConnectionStateChanged(m_deviceName, m_connectionProperties.HostOrIp, true));
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged as fatal and then rethrown, so they still propagate out of
                // the callback; the handlers below follow the same pattern.
                m_logger.LogFatal("PraesensaClient.OnConnectionTimeElapsed unhandled exception {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Called by the library when the session drops. It empties the message, zone, zone group,
        /// audio input and BGM channel lists, marks the client disconnected, rearms the timer for a
        /// reconnect in 10000 ms and raises ConnectionChanged with false. Chime and VI name lists
        /// are not cleared and keep their contents until a later fetch replaces them. It runs
        /// without m_locker.
        /// </summary>
        private void OnOIClientConnectionBroken(object sender, EventArgs e)
        {
            try
            {
                m_messageNames.Clear();
                m_zoneNames.Clear();
                m_zoneGroupNames.Clear();
                m_audioInputNames.Clear();
                m_bgmChannelNames.Clear();
                m_bConnected = false;
                if (null != m_connectionTimer)
                {
                    m_connectionTimer.Change(RECONNECT_TIMEOUT, RECONNECT_TIMEOUT);
                }

                if (null != ConnectionChanged)
                {
                    ConnectionChanged(this, new ConnectionStateChanged(m_deviceName, m_connectionProperties.HostOrIp, m_bConnected));
                }

            }
            catch (Exception ex)
            {
                m_logger.LogFatal("PraesensaClient.OnOIClientConnectionBroken unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Only OICS_END and OICS_ABORT are forwarded, both as OnCallEndded with the library's call
        /// id; all other call states are ignored.
        /// </summary>
        private void OnCallStateChanged(object sender, OICallStateChangedEventArgs e)
        {
            try
            {
                if ((TOICallState.OICS_END == e.State || TOICallState.OICS_ABORT == e.State) && null != OnCallEndded)
                {
                    OnCallEndded(this, new CallEndedEventArgs(m_deviceName, m_connectionProperties.HostOrIp, e.CallId));
                }
            }
            catch (Exception exc)
            {
                m_logger.LogFatal("PraesensaClient.OnCallStateChanged unhandled exception {0}", exc.ToString());
                throw;
            }
        }

        private void OnVirtualInputContactChanged(object sender, OIVirtualControlInputStateChangedEventArgs e)
        {
            try
            {
                // Raises one event per contact name in the notification, each with the same
                // Activated flag, which is true only for OIVCIS_ACTIVE. Names pass through
                // TranslateToInternal one at a time.
                foreach (string s in e.VirtualControlInputs)
                {
                    if (null != VirtualInputContactChanged)
                    {
                        VirtualInputContactChanged(this, new VirtualInputContactChangedEventArgs(m_deviceName, m_connectionProperties.HostOrIp, SystemProperty.TranslateToInternal(s), (TOIVirtualControlInputState.OIVCIS_ACTIVE == e.State)));
                    }
                }
            }
            catch (Exception exc)
            {
                m_logger.LogFatal("BrivaviaClient.OnVirtualInputContactChanged unhandled exception {0}", exc.ToString());
                throw;
            }
        }

        private void OnAlarmUpdate(object sender, OIAlarmStateChangedEventArgs e)
        {
            try
            {
                // An alarm state outside the three handled cases leaves the default, Inactive.
                EvacAndFaultState eStatus = EvacAndFaultState.Inactive;
                switch (e.State)
                {
                    case TOIAlarmState.OIAS_ACTIVE:
                        eStatus = EvacAndFaultState.Active;
                        break;
                    case TOIAlarmState.OIAS_ACKNOWLEDGED:
                        eStatus = EvacAndFaultState.Acknowledged;
                        break;
                    case TOIAlarmState.OIAS_INACTIVE:
                        eStatus = EvacAndFaultState.Inactive;
                        break;
                }
                // Alarm types other than evac and fault raise nothing.
                switch(e.Type)
                {
                    case TOIAlarmType.OIAT_EVAC:
                        if(null != EvacStateChanged)
                        {
                            EvacStateChanged(this, new AlarmStateChangedEventArgs(m_deviceName, m_connectionProperties.HostOrIp, eStatus));
                        }
                        break;
                    case TOIAlarmType.OIAT_FAULT:
                        if (null != FaultStateChanged)
                        {
                            FaultStateChanged(this, new AlarmStateChangedEventArgs(m_deviceName, m_connectionProperties.HostOrIp, eStatus));
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                m_logger.LogFatal("PraesensaClient.OnAlarmUpdate unhandled exception {0}", exc.ToString());
                throw;
            }
        }

        /// <summary>
        /// Forwards the zone name taken from e.Routing after translation, and the volume unchanged.
        /// </summary>
        private void OnBgmVolumeChanged(object sender, OIBGMVolumeChangedEventArgs e)
        {
            try
            {
                if(null != BgmVolumeChanged)
                {
                    BgmVolumeChanged(this, new BgmVolumeChangedEventArgs(m_deviceName, m_connectionProperties.HostOrIp, SystemProperty.TranslateToInternal(e.Routing), e.Volume));
                }
            }
            catch (Exception exc)
            {
                m_logger.LogFatal("PraesensaClient.OnBgmVolumeChanged unhandled exception {0}", exc.ToString());
                throw;
            }
        }

        /// <summary>
        /// The channel and the routed zone names are both translated; Added is passed through as
        /// the library gave it.
        /// </summary>
        private void OnBgmRoutingChanged(object sender, OIBGMRoutingChangedEventArgs e)
        {
            try
            {
                if (null != BgmRoutingChanged)
                {
                    BgmRoutingChanged(this, new BgmRoutingChangedEventArgs(m_deviceName, m_connectionProperties.HostOrIp, e.Added, SystemProperty.TranslateToInternal(e.Channel), SystemProperty.TranslateToInternal(e.Routing)));
                }
            }
            catch (Exception exc)
            {
                m_logger.LogFatal("PraesensaClient.OnBgmVolumeChanged unhandled exception {0}", exc.ToString());
                throw;
            }
        }

        /// <summary>
        /// InUse is true only for OIRS_INUSE; the priority passes through unchanged and the
        /// resource names are translated.
        /// </summary>
        private void OnResourceStateChanged(object sender, OIResourceStateEventArgs e)
        {
            try
            {
                if(null != ResourceStateChanged)
                {
                    ResourceStateChanged(this, new ResourceStateChangedEventArgs(m_deviceName, m_connectionProperties.HostOrIp, (TOIResourceState.OIRS_INUSE == e.State), e.Priority, SystemProperty.TranslateToInternal(e.Resources)));
                }
            }
            catch(Exception exc)
            {
                m_logger.LogFatal("PraesensaClient.OnResourceStateChanged unhandled exception {0}", exc.ToString());
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Undoes Initialize under m_locker, so it waits for a connect attempt in progress.
        /// Clearing m_bInitialized and setting the timer to null turn any later firing into a
        /// no-op. Handlers are detached before Disconnect and Dispose, so library notifications no
        /// longer reach this instance. ConnectionChanged is not raised here. Afterwards m_client is
        /// null, so the command methods need Initialize again.
        /// </summary>
        public void Shutdown()
        {
            lock (m_locker)
            {
                m_bInitialized = false;
                if (null != m_connectionTimer)
                {
                    m_connectionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    m_connectionTimer.Dispose();
                    m_connectionTimer = null;
                }
                m_bConnected = false;
                if (null != m_client)
                {
                    m_client.CallStateChanged -= OnCallStateChanged;
                    m_client.AlarmUpdate -= OnAlarmUpdate;
                    m_client.VirtualControlInputStateChanged -= OnVirtualInputContactChanged;
                    m_client.BGMVolumeChanged -= OnBgmVolumeChanged;
                    m_client.BGMRoutingChanged -= OnBgmRoutingChanged;
                    m_client.ResourceStateChanged -= OnResourceStateChanged;
                    m_client.ConnectionBroken -= OnOIClientConnectionBroken;
                    m_client.Disconnect();
                    m_client.Dispose();
                    m_client = null;
                }
            }
        }

        /// <summary>
        /// Creates a call without starting it and returns the id for StartCreatedCall, StopCall or
        /// AbortCall. Zones are translated to the external form and null chimes become empty
        /// strings. The audio-input flag is true only for a non-blank name, and messages are copied
        /// into a new list. Output handling, stacking mode and immediate timing are fixed. Only the
        /// out id is returned; the library's error code is not examined.
        /// </summary>
        public uint CreateCall(IReadOnlyList<string> zones, IReadOnlyList<string> messages, string startChime, string endChime, uint callPriority, uint attenuation, string audioInput)
        {
            uint outCallId;
            m_client.CreateCall(SystemProperty.TranslateToExternal(zones),
                                callPriority,
                                TOICallOutputHandling.OICOH_PARTIAL,
                                TOICallStackingMode.OICSM_WAIT_FOR_ALL,
                                0,
                                startChime == null ? string.Empty : startChime,
                                endChime == null ? string.Empty : endChime,
                                !string.IsNullOrWhiteSpace(audioInput),
                                string.IsNullOrWhiteSpace(audioInput) ? string.Empty : audioInput,
                                messages == null ? new List<string>() : new List<string>(messages),
                                0,
                                TOICallTiming.OICTM_IMMEDIATE,
                                string.Empty,
                                attenuation,
                                attenuation,
                                attenuation,
                                attenuation,
                                out outCallId);
            return outCallId;
        }

        /// <summary>
        /// Returns false for INVALID_CALLID without calling the library; otherwise true only on
        /// OIERROR_OK.
        /// </summary>
        public bool StartCreatedCall(uint callId)
        {
            bool bResult = false;

            if ((INVALID_CALLID != callId) && (TOIErrorCode.OIERROR_OK == m_client.StartCreatedCall(callId)))
            {
                bResult = true;
            }
            return bResult;
        }

        /// <summary>
        /// Like the other command methods below, this maps OIERROR_OK to true and any other code to
        /// false.
        /// </summary>
        public bool AbortCall(uint callid)
        {
            return TOIErrorCode.OIERROR_OK == m_client.AbortCall(callid);
        }

        public bool StopCall(uint callid)
        {
            return TOIErrorCode.OIERROR_OK == m_client.StopCall(callid);
        }

        /// <summary>
        /// VI names are forwarded as given, without the translation the BGM methods apply.
        /// </summary>
        public bool ActivateVirtualControlInput(string viName)
        {
            return TOIErrorCode.OIERROR_OK == m_client.ActivateVirtualControlInput(viName);
        }

        /// <summary>
        /// Deactivation always uses the OIVCI_STOP mode.
        /// </summary>
        public bool DeactivateVirtualControlInput(string viName)
        {
            return TOIErrorCode.OIERROR_OK == m_client.DeactivateVirtualControlInput(viName, TOIVirtualControlInputDeactivation.OIVCI_STOP);
        }

        /// <summary>
        /// IncrementBgmVolume and DecrementBgmVolume return false for a null zone list without
        /// calling the library; this method passes zones straight to TranslateToExternal.
        /// </summary>
        public bool SetBgmVolume(int vol, IList<string> zones)
        {
            return (TOIErrorCode.OIERROR_OK == m_client.SetBgmVolume(vol, SystemProperty.TranslateToExternal(zones)));
        }

        public bool IncrementBgmVolume(IList<string> zones)
        {
            bool bResult = false;
            if(null != zones)
            {
                bResult = (TOIErrorCode.OIERROR_OK == m_client.IncrementBgmVolume(SystemProperty.TranslateToExternal(zones)));
            }
            return bResult;
        }

        public bool DecrementBgmVolume(IList<string> zones)
        {
            bool bResult = false;
            if (null != zones)
            {
                bResult = (TOIErrorCode.OIERROR_OK == m_client.DecrementBgmVolume(SystemProperty.TranslateToExternal(zones)));
            }
            return bResult;
        }

        /// <summary>
        /// The channel and zones are translated to the external form before the request;
        /// RemoveBgmRouting does the same.
        /// </summary>
        public bool AddBgmRouting(string channel, IList<string> zones)
        {
            return (TOIErrorCode.OIERROR_OK == m_client.AddBgmRouting(SystemProperty.TranslateToExternal(channel), SystemProperty.TranslateToExternal(zones)));
        }

        public bool RemoveBgmRouting(string channel, IList<string> zones)
        {
            return (TOIErrorCode.OIERROR_OK == m_client.RemoveBgmRouting(SystemProperty.TranslateToExternal(channel), SystemProperty.TranslateToExternal(zones)));
        }

        /// <summary>
        /// eventId holds whatever the library's ReportFault set, and it is passed out even when the
        /// result is false.
        /// </summary>
        public bool ReportFault(string faultText, out uint eventId)
        {
            return (TOIErrorCode.OIERROR_OK == m_client.ReportFault(faultText, out eventId));
        }

        public bool SynchronizeDateTime()
        {
            // Cached time zone data is cleared so DateTime.Now reflects the machine's current
            // local zone settings. The device receives only local year, month, day, hour, minute
            // and second, with no offset or milliseconds; the offset appears only in the log line.
            TimeZoneInfo.ClearCachedData();
            DateTime dtNow = System.DateTime.Now;
            m_logger.LogWarning("SynchronizeDateTime: {0}", dtNow.ToString("dd/MM/yyyy HH:mm:ss tt \"GMT\"zzz"));
            return (TOIErrorCode.OIERROR_OK == m_client.SetDateAndTime((uint)dtNow.Year,
                                                                    (uint)dtNow.Month,
                                                                    (uint)dtNow.Day,
                                                                    (uint)dtNow.Hour,
                                                                    (uint)dtNow.Minute,
                                                                    (uint)dtNow.Second));
        }

        public bool AckFault(uint eventId)
        {
            return (TOIErrorCode.OIERROR_OK == m_client.AckFault(eventId));
        }

        public bool ResetFault(uint eventId)
        {
            return (TOIErrorCode.OIERROR_OK == m_client.ResetFault(eventId));
        }

        public bool ResolveFault(uint eventId)
        {
            return (TOIErrorCode.OIERROR_OK == m_client.ResolveFault(eventId));
        }
    }
}
