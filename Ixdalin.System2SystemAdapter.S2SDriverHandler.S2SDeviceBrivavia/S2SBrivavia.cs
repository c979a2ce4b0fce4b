/*
 * Adapts Brivavia clients to the ISystemDevice contract, keeping each client under the name the
 * caller chose. Connect parses the connection properties, then creates and initializes a
 * BrivaviaClient and subscribes to its events; Disconnect and Shutdown undo that. For a connected
 * client, GetActions and GetTriggers describe which actions can be started and which events can be
 * matched, filling the value lists from the client's zones, messages, chimes, inputs, contacts and
 * channels. StartAction turns an action's properties into client calls and, for stoppable actions,
 * records in m_activeActions what StopAction needs to undo them. Client events are re-raised as
 * OnSystemEventChanged, OnSystemConnected or OnSystemDisconnected, and m_locker guards both
 * dictionaries. Initialize must run before Connect or TestConnection, because both unwrap the
 * password through the key wrapper it stores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.Omneo.Helpers;
using Ixdalin.System2SystemAdapter.S2SInterfaces;

using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using System.Linq;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceBrivavia
{
    /// <summary>
    /// Public methods that read or change m_devices or m_activeActions take m_locker, and so do the
    /// client event handlers that change m_activeActions. A C# lock is reentrant, so Disconnect can
    /// call OnClientConnectionChanged, which takes m_locker again, without blocking itself.
    /// </summary>
    public class S2SBrivavia : BaseClass, ISystemDevice
    {
        /// <summary>
        /// Stands for "no channel". OnBgmRoutingChanged sends it as the event value when zones
        /// leave a channel. GetTriggers puts it first in the BgmRoutingChanged channel list, so a
        /// trigger can match that case too.
        /// </summary>
        private const string NONE_SELECTED = "<none>";
        /// <summary>
        /// Holds the result of parsing a connection property collection. Error marks any property
        /// that had the wrong number of values or a Connect value that would not parse; the other
        /// fields keep whatever was read before and after that property.
        /// </summary>
        private class DeviceConnectionProperties
        {
            #region Construction
            /// <summary>
            /// Private, so instances only come from Parse.
            /// </summary>
            private DeviceConnectionProperties()
            {
            }

            /// <summary>
            /// Returns null only when the collection itself is null. Otherwise it returns an
            /// instance even when some entries were bad, with Error set, so callers must check
            /// Error before they use the other fields.
            /// </summary>
            public static DeviceConnectionProperties? Parse(ICollection<SystemProperty>? connectionProperties)
            {
                DeviceConnectionProperties? parsed = null;
                if (connectionProperties is not null)
                {
                    parsed = new DeviceConnectionProperties();
                    // Every entry is visited, even after an error, so a later valid entry still
                    // fills its field. When the same name appears twice, the last one wins.
                    foreach (SystemProperty p in connectionProperties)
                    {
                        // Enum.TryParse is case-sensitive here, so a name such as "hostorip" is
                        // skipped without setting Error. It also accepts numeric strings, so a
                        // property named "0" is read as HostOrIp.
                        if (Enum.TryParse(p.Name, out BrivaviaConnectionPropertyTypes res))
                        {
                            switch (res)
                            {
                                case BrivaviaConnectionPropertyTypes.HostOrIp:
                                    // Exactly one value is required; an empty or multi-value list
                                    // marks the whole result as in error, and HostOrIp keeps its
                                    // empty default.
                                    if (p.Values.Count == 1)
                                    {
                                        parsed.HostOrIp = p.Values[0];
                                    }
                                    else
                                    {
                                        parsed.Error = true;
                                    }
                                    break;
                                case BrivaviaConnectionPropertyTypes.Password:
                                    if (p.Values.Count == 1)
                                    {
                                        parsed.Password = p.Values[0];
                                    }
                                    else
                                    {
                                        parsed.Error = true;
                                    }
                                    break;
                                case BrivaviaConnectionPropertyTypes.UserName:
                                    if (p.Values.Count == 1)
                                    {
                                        parsed.Username = p.Values[0];
                                    }
                                    else
                                    {
                                        parsed.Error = true;
                                    }
                                    break;
                                // Connect is the only property that may have no value. An empty
                                // list means false. A single value must pass bool.TryParse, so
                                // "true" and "False" are accepted but "yes" sets Error. More than
                                // one value also sets Error.
                                case BrivaviaConnectionPropertyTypes.Connect:
                                    if (p.Values.Count == 0)
                                    {
                                        parsed.Connect = false;
                                    }
                                    else if (p.Values.Count == 1)
                                    {
                                        if (!bool.TryParse(p.Values[0], out bool conn))
                                        {
                                            parsed.Error = true;
                                        }
                                        else
                                        {
                                            parsed.Connect = conn;
                                        }
                                    }
                                    else
                                    {
                                        parsed.Error = true;
                                    }

                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                return parsed;
            }
            #endregion
            #region Members
            private bool m_bError = false;

            private string m_hostorip = string.Empty;

            private string m_username = string.Empty;

            private string m_password = string.Empty;
            #endregion
            #region Public members
            public bool Error { get => m_bError; set => m_bError = value; }

            public string HostOrIp { get => m_hostorip; set => m_hostorip = value; }

            public string Username { get => m_username; set => m_username = value; }

            public string Password { get => m_password; set => m_password = value; }

            public bool Connect { get => m_bConnect; set => m_bConnect = value; }
            #endregion
            #region Privates members
            /// <summary>
            /// Defaults to true, so a collection without a Connect entry is read as a request to
            /// connect.
            /// </summary>
            private bool m_bConnect = true;

            #endregion
        }
        /// <summary>
        /// Names of the actions this adapter offers. GetActions publishes them with ToString, and
        /// StartAction and StopAction read them back with Enum.TryParse, so renaming a member
        /// changes the action type string that external callers must use.
        /// </summary>
        private enum BrivaviaActionTypes
        {
            Call,
            LiveSpeechCall,
            VirtualInputContact,
            IncrementBgmVolume,
            DecrementBgmVolume,
            SetBgmVolume,
            AddBgmZones,
            RemoveBgmZones,
            ReportFault,
            SynchronizeDateTime
        }
        /// <summary>
        /// Connection property names as they appear in SystemProperty.Name. ConnectionProperties
        /// publishes the first three through nameof, while Connect is read only by Parse.
        /// </summary>
        private enum BrivaviaConnectionPropertyTypes
        {
            HostOrIp,
            UserName,
            Password,
            Connect
        }

        /// <summary>
        /// Trigger type strings. The client event handlers put them into EventChangedEventArgs, and
        /// GetTriggers uses them as TypeDescription names, so both sides refer to the same members.
        /// </summary>
        private enum BrivaviaTriggerTypes
        {
            VirtualInputContactActivated,
            AlarmState,
            BgmVolumeChanged,
            BgmRoutingChanged,
            ZoneBusy,
            ZonePriority
        }

        /// <summary>
        /// Property names for call and BGM actions. StartAction accepts Priority as a second name
        /// for CallPriority. For a call, it logs a warning for recognised names it does not use,
        /// such as Volume and BgmChannel.
        /// </summary>
        private enum ActionCallPropertyTypes
        {
            AudioInput,
            Zones,
            CallPriority,
            Attenuation,
            Messages,
            StartChime,
            EndChime,
            Priority,
            Volume,
            BgmChannel
        }

        /// <summary>
        /// Property name that the ReportFault action reads its text from.
        /// </summary>
        private enum ActionReportFaultPropertyTypes
        {
            FaultText
        }

        /// <summary>
        /// Values of the VirtualInputContact Action property. GetActions lists both names with
        /// Enum.GetNames, and StartAction parses the chosen one back.
        /// </summary>
        private enum ActionVirtualInputContactActionProperty
        {
            Activate,
            Deactivate
        }

        /// <summary>
        /// Property names of the VirtualInputContact action, matched case-sensitively by
        /// StartAction.
        /// </summary>
        private enum ActionVirtualInputContactPropertyTypes
        {
            ContactName,
            Action
        }

        /// <summary>
        /// Event names for AlarmState events. OnEvacStateChanged sends Evac, OnFaultStateChanged
        /// sends Fault, and the AlarmState trigger offers both.
        /// </summary>
        private enum AlarmStateTypes
        {
            Evac,
            Fault
        }
        /// <summary>
        /// Keys that tie each SystemPropertyDescription to a value list. A description names one of
        /// these keys, and the PropertyValueDictionary passed in the same TypeDescription holds
        /// that property's values under the same key.
        /// </summary>
        private enum BrivaviaValueTypes
        {
            ChimeList,
            MessageList,
            ZoneList,
            VirtualInputContactList,
            CallPriorityList,
            CallAttenuationList,
            AudioInputList,
            BgmVolumeList,
            ActivateDeactivateList,
            FaultOrEvacList,
            AckOrResetList,
            ConnectedList,
            RelationalOperatorList,
            BgmChannelList
       }

        #region Constructor
        /// <summary>
        /// Whitespace-only names are rejected as well as null and empty ones, all with
        /// ArgumentNullException.
        /// </summary>
        public S2SBrivavia(string systemTypeName)
        {
            if (string.IsNullOrWhiteSpace(systemTypeName))
            {
                throw new ArgumentNullException(nameof(systemTypeName));
            }

            m_systemTypeName = systemTypeName;
        }
        #endregion

        #region ISystemDevice members
        #region Properties
        public string SystemType => m_systemTypeName;

        /// <summary>
        /// Builds a new empty list on every read; this class keeps no discovered systems.
        /// </summary>
        public IReadOnlyCollection<string> SystemsDiscovered => new List<string>().AsReadOnly();

        /// <summary>
        /// Describes the three connection properties a caller fills in; the Connect flag that Parse
        /// also reads is not listed. A new TypeDescription is built on each read. Password is
        /// declared as an encoded string, and Connect and TestConnection pass it through the key
        /// wrapper's Unwrap before use.
        /// </summary>
        public TypeDescription ConnectionProperties => new TypeDescription(m_systemTypeName,
                                                                           true,
                                                                           new List<SystemPropertyDescription>
                                                                           {
                                                                               new SystemPropertyDescription(nameof(BrivaviaConnectionPropertyTypes.HostOrIp), false,
                                                                                                             SystemPropertyDescription.ValueTypeEnum.ValueHostNameOrIpAddress,
                                                                                                             SystemPropertyDescription.SystemPropertyList.None),
                                                                               new SystemPropertyDescription(nameof(BrivaviaConnectionPropertyTypes.UserName), false,
                                                                                                             SystemPropertyDescription.ValueTypeEnum.ValueString,
                                                                                                             SystemPropertyDescription.SystemPropertyList.None),
                                                                               new SystemPropertyDescription(nameof(BrivaviaConnectionPropertyTypes.Password), false,
                                                                                                             SystemPropertyDescription.ValueTypeEnum.ValueEncodedString,
                                                                                                             SystemPropertyDescription.SystemPropertyList.None)
                                                                           },
                                                                           new PropertyValueDictionary());
        #endregion

        #region Events
        public event EventHandler<SystemConnectedEventArgs>? OnSystemConnected;
        public event EventHandler<SystemDisconnectedEventArgs>? OnSystemDisconnected;
        public event EventHandler<SystemDiscoveredEventArgs>? OnSystemDiscovered;
        public event EventHandler<SystemDiscoveredEventArgs>? OnSystemLost;
        /// <summary>
        /// The client event handlers raise this with the system type, the device name, the connect
        /// name, a trigger type string, an event name such as a zone or contact, and a value
        /// string.
        /// </summary>
        public event EventHandler<EventChangedEventArgs>? OnSystemEventChanged;
        public event EventHandler<EventChangedEventArgs>? OnSystemSingleShotFired;
        #endregion

        #region Methods
        /// <summary>
        /// Creates, replaces or removes the named client, depending on the parsed properties. A
        /// parse error leaves the current state unchanged without reporting anything. So does an
        /// empty host, user name or password when Connect is true. Example: calling twice with the
        /// same properties keeps the existing client, while changing only the host disconnects the
        /// old client and creates a new one.
        /// </summary>
        public void Connect(string name, ICollection<SystemProperty> connectionProperties)
        {
            if (connectionProperties is null)
            {
                throw new ArgumentNullException(nameof(connectionProperties));
            }

            // Held across the whole parse, compare and create sequence, so two Connect calls for
            // the same name cannot both add a client.
            lock (m_locker)
            {
                // The collection was checked for null above, so Parse returns an instance here;
                // the pattern mainly filters out results that have Error set.
                if (DeviceConnectionProperties.Parse(connectionProperties) is DeviceConnectionProperties parsed && !parsed.Error)
                {
                    // A Connect value of false, given as an empty value list or as "false",
                    // removes any client under this name; Disconnect does nothing if there is
                    // none.
                    if (parsed.Connect)
                    {
                        if (!string.IsNullOrEmpty(parsed.HostOrIp) && !string.IsNullOrEmpty(parsed.Username) && !string.IsNullOrEmpty(parsed.Password))
                        {
                            // The stored password is unwrapped here, which needs the key wrapper
                            // set by Initialize.
                            BrivaviaConnectionProperties connProps = new BrivaviaConnectionProperties(parsed.HostOrIp, parsed.Username, m_keyWrapper.Unwrap(parsed.Password));
                            // A client whose connection properties differ, as judged by Equals, is
                            // torn down first, so the check below creates a fresh client; a client
                            // with equal properties is kept as it is.
                            if (m_devices.ContainsKey(name) && !m_devices[name].ConnectionProperties.Equals(connProps))
                            {
                                Disconnect(name);
                            }
                            if (!m_devices.ContainsKey(name))
                            {
                                // Handlers are attached before Initialize, so events the client
                                // raises once it starts reach this adapter. Disconnect detaches
                                // all eight of them again before the client is disposed.
                                BrivaviaClient device = new BrivaviaClient(m_logger, name, connProps);
                                device.BgmRoutingChanged += OnBgmRoutingChanged;
                                device.BgmVolumeChanged += OnBgmVolumeChanged;
                                device.ConnectionChanged += OnClientConnectionChanged;
                                device.EvacStateChanged += OnEvacStateChanged;
                                device.FaultStateChanged += OnFaultStateChanged;
                                device.OnCallEndded += OnCallEnded;
                                device.VirtualInputContactChanged += OnVIContactChanged;
                                device.ResourceStateChanged += OnResourceStateChanged;
                                device.Initialize();
                                // Added only after Initialize returns, so GetActions and
                                // GetTriggers find the client under this name from then on.
                                m_devices.Add(name, device);
                            }
                        }
                    }
                    else
                    {
                        Disconnect(name);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a client connection change into OnSystemConnected, carrying the current action and
        /// trigger lists, or into OnSystemDisconnected. Disconnect also calls it directly while the
        /// client is still in m_devices.
        /// </summary>
        private void OnClientConnectionChanged(object sender, ConnectionStateChanged e)
        {
            try
            {
                if (e.Connected)
                {
                    // GetActions and GetTriggers take m_locker and read the client's lists. They
                    // return empty lists if the client is not in m_devices or is not Connected at
                    // that moment.
                    OnSystemConnected?.Invoke(this, new SystemConnectedEventArgs(m_systemTypeName,
                                                          e.DeviceName,
                                                          GetActions(e.DeviceName),
                                                          GetTriggers(e.DeviceName)));
                }
                else
                {
                    // When the connection is lost, every tracked action of this device is dropped,
                    // so StopAction later finds nothing to stop for those names. Keys are
                    // collected first because a Dictionary cannot be changed while it is being
                    // enumerated.
                    lock (m_locker)
                    {
                        List<string> toRemove = new List<string>();
                        foreach (KeyValuePair<string, S2SStopActionProperties> kvp in m_activeActions)
                        {
                            if (kvp.Value.DeviceName == e.DeviceName)
                            {
                                toRemove.Add(kvp.Key);
                            }
                        }
                        foreach (string key in toRemove)
                        {
                            m_activeActions.Remove(key);
                        }
                    }

                    // On the client-driven path this is raised after the lock is released. When it
                    // comes from Disconnect, the caller still holds m_locker while subscribers
                    // run.
                    OnSystemDisconnected?.Invoke(this, new SystemDisconnectedEventArgs(m_systemTypeName, e.DeviceName));
                }
            }
            catch (Exception ex)
            {
                // Logged as fatal and rethrown, so the exception still reaches the client code
                // that raised the event; the other handlers below follow the same pattern.
                m_logger?.LogFatal("S2SBrivavia.OnBrivaviaClientConnectionChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Re-raises a contact change as a VirtualInputContactActivated event, with the contact
        /// name as the event name and e.Activated as text.
        /// </summary>
        private void OnVIContactChanged(object? sender, VirtualInputContactChangedEventArgs e)
        {
            try
            {
                OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName,
                                                                             e.DeviceName,
                                                                             e.ConnectName,
                                                                             BrivaviaTriggerTypes.VirtualInputContactActivated.ToString(),
                                                                             e.VirtualInputContactName,
                                                                             e.Activated.ToString()));
            }
            catch (Exception ex)
            {
                m_logger?.LogFatal("S2SBrivavia.OnPraesensaVIContactChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Raises two events for each routed zone: ZoneBusy with InUse as text, and ZonePriority
        /// with the priority in invariant culture. Example: Routing ["Z1","Z2"], InUse true and
        /// Priority 200 give ZoneBusy Z1 "True", then ZonePriority Z1 "200", then the same two
        /// events for Z2.
        /// </summary>
        private void OnResourceStateChanged(object? sender, ResourceStateChangedEventArgs e)
        {
            try
            {
                foreach (string r in e.Routing)
                {
                    OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName,
                                                                                 e.DeviceName,
                                                                                 e.ConnectName,
                                                                                 BrivaviaTriggerTypes.ZoneBusy.ToString(),
                                                                                 r,
                                                                                 e.InUse.ToString()));
                    // A free zone reports null instead of a number, so a priority value is present
                    // only while InUse is true.
                    OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName,
                                                                                 e.DeviceName,
                                                                                 e.ConnectName,
                                                                                 BrivaviaTriggerTypes.ZonePriority.ToString(),
                                                                                 r,
                                                                                 e.InUse ? e.Priority.ToString(CultureInfo.InvariantCulture) : null));
                }
            }
            catch (Exception ex)
            {
                m_logger?.LogFatal("S2SBrivavia.OnBrivaviaResourceStateChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Drops the tracking entry of a call that the device reports as ended, so a later
        /// StopAction for that action name finds nothing to stop. Calls that are not tracked are
        /// ignored.
        /// </summary>
        private void OnCallEnded(object? sender, CallEndedEventArgs e)
        {
            try
            {
                // FindCallName returns an empty string when no tracked call matches, which skips
                // the removal.
                string callName = FindCallName(e.DeviceName, e.CallId);
                if (!string.IsNullOrEmpty(callName))
                {
                    lock (m_locker)
                    {
                        if (m_activeActions.ContainsKey(callName))
                        {
                            m_activeActions.Remove(callName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger?.LogFatal("S2SBrivavia.OnBrivaviaCallEnded unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Evac and fault changes share the AlarmState trigger type and are told apart by the event
        /// name, Evac or Fault. The value is e.State as text, and the AlarmState trigger offers the
        /// names of BrivaviaClient.EvacAndFaultState as values.
        /// </summary>
        private void OnEvacStateChanged(object? sender, AlarmStateChangedEventArgs e)
        {
            try
            {
                OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName,
                                                                             e.DeviceName,
                                                                             e.ConnectName,
                                                                             BrivaviaTriggerTypes.AlarmState.ToString(),
                                                                             AlarmStateTypes.Evac.ToString(),
                                                                             e.State.ToString()));
            }
            catch (Exception ex)
            {
                m_logger?.LogFatal("S2SBrivavia.OnBrivaviaEvacStateChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        private void OnFaultStateChanged(object? sender, AlarmStateChangedEventArgs e)
        {
            try
            {
                OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName,
                                                                             e.DeviceName,
                                                                             e.ConnectName,
                                                                             BrivaviaTriggerTypes.AlarmState.ToString(),
                                                                             AlarmStateTypes.Fault.ToString(),
                                                                             e.State.ToString()));
            }
            catch (Exception ex)
            {
                m_logger?.LogFatal("S2SBrivavia.OnBrivaviaFaultStateChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// The zone name is the event name. The volume is formatted in invariant culture, so a
        /// value such as -12 is sent as "-12" whatever the machine culture is.
        /// </summary>
        private void OnBgmVolumeChanged(object? sender, BgmVolumeChangedEventArgs e)
        {
            try
            {
                OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName,
                                                                             e.DeviceName,
                                                                             e.ConnectName,
                                                                             BrivaviaTriggerTypes.BgmVolumeChanged.ToString(),
                                                                             e.ZoneName,
                                                                             e.Volume.ToString(CultureInfo.InvariantCulture)));
            }
            catch (Exception ex)
            {
                m_logger?.LogFatal("S2SBrivavia.OnBrivaviaBgmVolumeChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }
        private void OnBgmRoutingChanged(object? sender, BgmRoutingChangedEventArgs e)
        {
            try
            {
                foreach (string r in e.Routing)
                {
                    if (!string.IsNullOrWhiteSpace(r))
                    {
                        OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.DeviceName, e.ConnectName, BrivaviaTriggerTypes.BgmRoutingChanged.ToString(), r, e.Added ? e.Channel : NONE_SELECTED));
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger?.LogFatal("S2SBrivavia.OnBrivaviaBgmRoutingChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Searches one device's tracked actions for a BrivaviaCall with the given id and returns
        /// its action name, or an empty string if there is none. The loop does not stop at a match,
        /// so if two names held the same id, the last one enumerated would be returned.
        /// </summary>
        private string FindCallName(string deviceName, uint callId)
        {
            string callName = string.Empty;
            lock (m_locker)
            {
                foreach (KeyValuePair<string, S2SStopActionProperties> kvp in m_activeActions)
                {
                    if (kvp.Value.DeviceName == deviceName)
                    {
                        // Entries of other kinds, such as contacts, BGM routings or fault event
                        // ids, are skipped by the type test.
                        if ((kvp.Value as BrivaviaCall) is BrivaviaCall call)
                        {
                            if (call.CallId == callId)
                            {
                                callName = kvp.Key;
                            }
                        }
                    }
                }
            }
            return callName;
        }
        /// <summary>
        /// Removes the named client. A name that is not in m_devices does nothing.
        /// </summary>
        public void Disconnect(string name)
        {
            lock (m_locker)
            {
                if (m_devices.ContainsKey(name))
                {
                    OnClientConnectionChanged(this, new ConnectionStateChanged(name, m_devices[name].HostName, false)); // fire event before the client is shut down
                    // Handlers are detached before Shutdown, so events raised while the client
                    // shuts down no longer reach this adapter, whose tracked actions for the
                    // device were already cleared by the call above.
                    m_devices[name].BgmRoutingChanged -= OnBgmRoutingChanged;
                    m_devices[name].BgmVolumeChanged -= OnBgmVolumeChanged;
                    m_devices[name].ConnectionChanged -= OnClientConnectionChanged;
                    m_devices[name].EvacStateChanged -= OnEvacStateChanged;
                    m_devices[name].FaultStateChanged -= OnFaultStateChanged;
                    m_devices[name].OnCallEndded -= OnCallEnded;
                    m_devices[name].VirtualInputContactChanged -= OnVIContactChanged;
                    m_devices[name].ResourceStateChanged -= OnResourceStateChanged;
                    m_devices[name].Shutdown();
                    m_devices[name].Dispose();
                    m_devices.Remove(name);
                }
            }
        }

        /// <summary>
        /// Builds the action list for one client from its current configuration; an unknown or
        /// disconnected client yields an empty list. Each TypeDescription pairs property
        /// descriptions with a PropertyValueDictionary that holds the offered values for each
        /// property under its BrivaviaValueTypes key.
        /// </summary>
        public IReadOnlyCollection<TypeDescription> GetActions(string systemName)
        {
            List<TypeDescription> retVal = new List<TypeDescription>();
            lock (m_locker)
            {
                if (m_devices.ContainsKey(systemName) && m_devices[systemName].Connected)
                {
                    // Every zone-based action needs at least one zone or zone group. Call also
                    // needs messages and LiveSpeechCall also needs audio inputs, while the three
                    // volume actions need nothing more.
                    if (m_devices[systemName].ZonesAndZoneGroups.Count > 0)
                    {
                        if (m_devices[systemName].Messages.Count > 0)
                        {
                            // Property names match what StartAction parses. Messages allows an
                            // ordered list with repeats, so one message can play twice, and the
                            // chimes are optional. ActionIsStoppable gets false.ToString(), that
                            // is "False", as its last argument. The priority list holds only 32
                            // and 223, and the attenuation list only 0 and 60. Zone, message and
                            // chime names go through TranslateToInternal and are sorted with
                            // OrdinalIgnoreCase.
                            retVal.Add(new TypeDescription(BrivaviaActionTypes.Call.ToString(), true,
                                                           new List<SystemPropertyDescription>
                                                           {
                                                               new SystemPropertyDescription(nameof(ActionCallPropertyTypes.CallPriority), false,
                                                                                             SystemPropertyDescription.ValueTypeEnum.ValueInteger,
                                                                                             BrivaviaValueTypes.CallPriorityList.ToString(), SystemPropertyDescription.SystemPropertyList.One),
                                                               new SystemPropertyDescription(nameof(ActionCallPropertyTypes.Attenuation), false,
                                                                                             SystemPropertyDescription.ValueTypeEnum.ValueInteger,
                                                                                             BrivaviaValueTypes.CallAttenuationList.ToString(), SystemPropertyDescription.SystemPropertyList.One),
                                                               new SystemPropertyDescription(nameof(ActionCallPropertyTypes.StartChime), false,
                                                                                             BrivaviaValueTypes.ChimeList.ToString(),
                                                                                             SystemPropertyDescription.SystemPropertyList.NoneOrOne,
                                                                                             true),
                                                               new SystemPropertyDescription(nameof(ActionCallPropertyTypes.Messages), false,
                                                                                             BrivaviaValueTypes.MessageList.ToString(),
                                                                                             SystemPropertyDescription.SystemPropertyList.OneOrMoreOrderedWithDuplicates),
                                                               new SystemPropertyDescription(nameof(ActionCallPropertyTypes.EndChime), false,
                                                                                             BrivaviaValueTypes.ChimeList.ToString(), 
                                                                                             SystemPropertyDescription.SystemPropertyList.NoneOrOne,
                                                                                             true),
                                                               new SystemPropertyDescription(nameof(ActionCallPropertyTypes.Zones), false,
                                                                                             BrivaviaValueTypes.ZoneList.ToString(),
                                                                                             SystemPropertyDescription.SystemPropertyList.OneOrMore),
                                                               new SystemPropertyDescription("ActionIsStoppable", false,
                                                                                             SystemPropertyDescription.ValueTypeEnum.ValueBoolean,
                                                                                             SystemPropertyDescription.SystemPropertyList.None,
                                                                                             false,
                                                                                             false.ToString())
                                                           },
                                                           new PropertyValueDictionary
                                                           {
                                                               { BrivaviaValueTypes.CallPriorityList.ToString(), new List<string> { 32.ToString(CultureInfo.InvariantCulture),
                                                                                                                                      223.ToString(CultureInfo.InvariantCulture)}},
                                                               { BrivaviaValueTypes.CallAttenuationList.ToString(), new List<string> { 0.ToString(CultureInfo.InvariantCulture), 60.ToString(CultureInfo.InvariantCulture)}},
                                                               { BrivaviaValueTypes.ZoneList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].ZonesAndZoneGroups).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                                               { BrivaviaValueTypes.MessageList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].Messages).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                                               { BrivaviaValueTypes.ChimeList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].Chimes).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList()}
                                                           }));
                        }
                        // LiveSpeechCall takes exactly one audio input and zero or more messages.
                        // No ActionIsStoppable property is offered, because StartAction treats
                        // every LiveSpeechCall as stoppable whatever the properties say.
                        if (m_devices[systemName].AudioInputs.Count > 0)
                        {
                            retVal.Add(new TypeDescription(BrivaviaActionTypes.LiveSpeechCall.ToString(), true,
                                                           new List<SystemPropertyDescription>
                                                           {
                                                               new SystemPropertyDescription(nameof(ActionCallPropertyTypes.CallPriority), false,
                                                                                             SystemPropertyDescription.ValueTypeEnum.ValueInteger,
                                                                                             BrivaviaValueTypes.CallPriorityList.ToString(), SystemPropertyDescription.SystemPropertyList.One),
                                                               new SystemPropertyDescription(nameof(ActionCallPropertyTypes.Attenuation), false,
                                                                                             SystemPropertyDescription.ValueTypeEnum.ValueInteger,
                                                                                             BrivaviaValueTypes.CallAttenuationList.ToString(), SystemPropertyDescription.SystemPropertyList.One),
                                                               new SystemPropertyDescription(nameof(ActionCallPropertyTypes.StartChime), false,
                                                                                             BrivaviaValueTypes.ChimeList.ToString(), 
                                                                                             SystemPropertyDescription.SystemPropertyList.NoneOrOne, 
                                                                                             true),
                                                               new SystemPropertyDescription(nameof(ActionCallPropertyTypes.Messages), false,
                                                                                             BrivaviaValueTypes.MessageList.ToString(), 
                                                                                             SystemPropertyDescription.SystemPropertyList.NoneOrMore, 
                                                                                             true),
                                                               new SystemPropertyDescription(nameof(ActionCallPropertyTypes.AudioInput), false,
                                                                                             BrivaviaValueTypes.AudioInputList.ToString(),
                                                                                             SystemPropertyDescription.SystemPropertyList.One),
                                                               new SystemPropertyDescription(nameof(ActionCallPropertyTypes.EndChime), false,
                                                                                             BrivaviaValueTypes.ChimeList.ToString(), 
                                                                                             SystemPropertyDescription.SystemPropertyList.NoneOrOne, 
                                                                                             true),
                                                               new SystemPropertyDescription(nameof(ActionCallPropertyTypes.Zones), false,
                                                                                             BrivaviaValueTypes.ZoneList.ToString(),
                                                                                             SystemPropertyDescription.SystemPropertyList.OneOrMore),
                                                           },
                                                           new PropertyValueDictionary
                                                           {
                                                               { BrivaviaValueTypes.CallPriorityList.ToString(), new List<string> { 32.ToString(CultureInfo.InvariantCulture),
                                                                                                                                      223.ToString(CultureInfo.InvariantCulture)}},
                                                               { BrivaviaValueTypes.CallAttenuationList.ToString(), new List<string> { 0.ToString(CultureInfo.InvariantCulture), 60.ToString(CultureInfo.InvariantCulture)}},
                                                               { BrivaviaValueTypes.AudioInputList.ToString(), m_devices[systemName].AudioInputs.OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                                               { BrivaviaValueTypes.ZoneList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].ZonesAndZoneGroups).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                                               { BrivaviaValueTypes.MessageList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].Messages).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                                               { BrivaviaValueTypes.ChimeList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].Chimes).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList()}
                                                           }));
                        }
                        // Increment and decrement take only zones. StartAction never tracks them,
                        // so StopAction cannot undo them.
                        retVal.Add(new TypeDescription(BrivaviaActionTypes.IncrementBgmVolume.ToString(),
                                                       true,
                                                       new List<SystemPropertyDescription>
                                                       {
                                                           new SystemPropertyDescription(nameof(ActionCallPropertyTypes.Zones),
                                                                                         false,
                                                                                         BrivaviaValueTypes.ZoneList.ToString(),
                                                                                         SystemPropertyDescription.SystemPropertyList.OneOrMore)
                                                       },
                                                       new PropertyValueDictionary
                                                       {
                                                           { BrivaviaValueTypes.ZoneList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].ZonesAndZoneGroups).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() }
                                                       }));

                        retVal.Add(new TypeDescription(BrivaviaActionTypes.DecrementBgmVolume.ToString(),
                                                       true,
                                                       new List<SystemPropertyDescription>
                                                       {
                                                           new SystemPropertyDescription(nameof(ActionCallPropertyTypes.Zones),
                                                                                         false,
                                                                                         BrivaviaValueTypes.ZoneList.ToString(),
                                                                                         SystemPropertyDescription.SystemPropertyList.OneOrMore),
                                                       },
                                                       new PropertyValueDictionary
                                                       {
                                                           { BrivaviaValueTypes.ZoneList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].ZonesAndZoneGroups).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() }
                                                       }));
                        // SetBgmVolume takes one integer volume, whose value list holds only -96
                        // and 0, plus one or more zones.
                        retVal.Add(new TypeDescription(BrivaviaActionTypes.SetBgmVolume.ToString(),
                                                       true,
                                                       new List<SystemPropertyDescription>
                                                       {
                                                           new SystemPropertyDescription(nameof(ActionCallPropertyTypes.Volume),
                                                                                         false,
                                                                                         SystemPropertyDescription.ValueTypeEnum.ValueInteger,
                                                                                         BrivaviaValueTypes.BgmVolumeList.ToString(), SystemPropertyDescription.SystemPropertyList.One),
                                                           new SystemPropertyDescription(nameof(ActionCallPropertyTypes.Zones),
                                                                                         false,
                                                                                         BrivaviaValueTypes.ZoneList.ToString(),
                                                                                         SystemPropertyDescription.SystemPropertyList.OneOrMore),
                                                       },
                                                       new PropertyValueDictionary
                                                       {
                                                           { BrivaviaValueTypes.ZoneList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].ZonesAndZoneGroups).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                                           { BrivaviaValueTypes.BgmVolumeList.ToString(), new List<string> { (-96).ToString(CultureInfo.InvariantCulture),
                                                                                                                              0.ToString(CultureInfo.InvariantCulture)}}
                                                       }));
                    }
                    // Contact actions depend only on the client's virtual input contacts, not on
                    // zones. The Action property offers the names Activate and Deactivate.
                    if (m_devices[systemName].VirtualInputContacts.Count > 0)
                    {
                        retVal.Add(new TypeDescription(BrivaviaActionTypes.VirtualInputContact.ToString(),
                                                       true,
                                                       new List<SystemPropertyDescription>()
                                                       {
                                                           new SystemPropertyDescription(nameof(ActionVirtualInputContactPropertyTypes.ContactName), false, BrivaviaValueTypes.VirtualInputContactList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                                           new SystemPropertyDescription(nameof(ActionVirtualInputContactPropertyTypes.Action), false, BrivaviaValueTypes.ActivateDeactivateList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                                           new SystemPropertyDescription("ActionIsStoppable", false, SystemPropertyDescription.ValueTypeEnum.ValueBoolean, SystemPropertyDescription.SystemPropertyList.None, false, false.ToString())
                                                       },
                                                       new PropertyValueDictionary
                                                       {
                                                           { BrivaviaValueTypes.VirtualInputContactList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].VirtualInputContacts).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                                           { BrivaviaValueTypes.ActivateDeactivateList.ToString(), Enum.GetNames(typeof(ActionVirtualInputContactActionProperty)).ToList() }
                                                       }));
                    }
                    // The routing actions appear only when the client has BGM channels; both take
                    // one channel and one or more zones.
                    if (m_devices[systemName].BgmChannels.Count > 0)
                    {
                        retVal.Add(new TypeDescription(BrivaviaActionTypes.AddBgmZones.ToString(),
                            true,
                            new List<SystemPropertyDescription>()
                            {
                                new SystemPropertyDescription(nameof(ActionCallPropertyTypes.BgmChannel), false, BrivaviaValueTypes.BgmChannelList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                new SystemPropertyDescription(nameof(ActionCallPropertyTypes.Zones), false, BrivaviaValueTypes.ZoneList.ToString(), (SystemPropertyDescription.SystemPropertyList.OneOrMore)),
                                new SystemPropertyDescription("ActionIsStoppable", false, SystemPropertyDescription.ValueTypeEnum.ValueBoolean, SystemPropertyDescription.SystemPropertyList.None, false, false.ToString())
                            },
                            new PropertyValueDictionary
                            {
                                { BrivaviaValueTypes.ZoneList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].ZonesAndZoneGroups).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                { BrivaviaValueTypes.BgmChannelList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].BgmChannels).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                            }));

                        retVal.Add(new TypeDescription(BrivaviaActionTypes.RemoveBgmZones.ToString(),
                            true,
                            new List<SystemPropertyDescription>()
                            {
                                new SystemPropertyDescription(nameof(ActionCallPropertyTypes.BgmChannel), false, BrivaviaValueTypes.BgmChannelList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                new SystemPropertyDescription(nameof(ActionCallPropertyTypes.Zones), false, BrivaviaValueTypes.ZoneList.ToString(), (SystemPropertyDescription.SystemPropertyList.OneOrMore)),
                                new SystemPropertyDescription("ActionIsStoppable", false, SystemPropertyDescription.ValueTypeEnum.ValueBoolean, SystemPropertyDescription.SystemPropertyList.None, false, false.ToString())
                            },
                            new PropertyValueDictionary
                            {
                                { BrivaviaValueTypes.ZoneList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].ZonesAndZoneGroups).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                { BrivaviaValueTypes.BgmChannelList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].BgmChannels).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                            }));
                    }

                    // ReportFault and SynchronizeDateTime are offered for any connected client.
                    // ReportFault's ActionIsStoppable entry passes true and "True" where the other
                    // actions pass false and "False". When tracked, stopping it resolves the
                    // reported fault.
                    retVal.Add(new TypeDescription(BrivaviaActionTypes.ReportFault.ToString(), true,
                                                   new List<SystemPropertyDescription>()
                                                   {
                                                       new SystemPropertyDescription(nameof(ActionReportFaultPropertyTypes.FaultText), false, SystemPropertyDescription.ValueTypeEnum.ValueString, SystemPropertyDescription.SystemPropertyList.None),
                                                       new SystemPropertyDescription("ActionIsStoppable", true, SystemPropertyDescription.ValueTypeEnum.ValueBoolean, SystemPropertyDescription.SystemPropertyList.None, false, true.ToString())
                                                   },
                                                   new PropertyValueDictionary()));
                    // Takes no properties and is never tracked for stopping.
                    retVal.Add(new TypeDescription(BrivaviaActionTypes.SynchronizeDateTime.ToString(), true, 
                                                   new List<SystemPropertyDescription>(), 
                                                   new PropertyValueDictionary()));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Builds the trigger list that pairs with the events the handlers above raise; an unknown
        /// or disconnected client gives an empty list. Each trigger offers EventName, EventValue
        /// and RelationalOperator, with the allowed values in the paired dictionary.
        /// </summary>
        public IReadOnlyCollection<TypeDescription> GetTriggers(string systemName)
        {
            List<TypeDescription> retVal = new List<TypeDescription>();
            lock (m_locker)
            {
                if (m_devices.ContainsKey(systemName) && m_devices[systemName].Connected)
                {
                    // The Connection trigger has the single event name "Connected", a Boolean
                    // value taken from ISystemDevice.EVENT_VALUE_BOOLEAN_VALUES_LIST, and Equal as
                    // its only operator.
                    retVal.Add(new TypeDescription("Connection",
                                                   true,
                                                   new List<SystemPropertyDescription>()
                            {
                                new SystemPropertyDescription("EventName", false, BrivaviaValueTypes.ConnectedList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                new SystemPropertyDescription("EventValue", false, "BooleanList", (SystemPropertyDescription.SystemPropertyList.One)),
                                new SystemPropertyDescription("RelationalOperator", false, BrivaviaValueTypes.RelationalOperatorList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                            },
                                                    new PropertyValueDictionary
                                                    {
                                                        { BrivaviaValueTypes.ConnectedList.ToString(), new List<string>() {"Connected"} },
                                                        { "BooleanList", ISystemDevice.EVENT_VALUE_BOOLEAN_VALUES_LIST},
                                                        { BrivaviaValueTypes.RelationalOperatorList.ToString(), new List<string>(){"Equal"}},
                                                    }));

                    // AlarmState event names are Evac and Fault, and its values are the names of
                    // BrivaviaClient.EvacAndFaultState. The operators are Equal and NotEqual.
                    retVal.Add(new TypeDescription(BrivaviaTriggerTypes.AlarmState.ToString(),
                                                   true,
                                                   new List<SystemPropertyDescription>()
                            {
                                new SystemPropertyDescription("EventName", false, BrivaviaValueTypes.FaultOrEvacList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                new SystemPropertyDescription("EventValue", false, BrivaviaValueTypes.AckOrResetList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                new SystemPropertyDescription("RelationalOperator", false, BrivaviaValueTypes.RelationalOperatorList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                                   },
                                                        new PropertyValueDictionary
                                {
                                    { BrivaviaValueTypes.FaultOrEvacList.ToString(), new List<string>(Enum.GetNames(typeof(AlarmStateTypes))) },
                                    { BrivaviaValueTypes.AckOrResetList.ToString(), new List<string>(Enum.GetNames(typeof(BrivaviaClient.EvacAndFaultState)))},
                                    { BrivaviaValueTypes.RelationalOperatorList.ToString(), new List<string>(){"Equal", "NotEqual" } },
                                }));
                    // Pairs with OnVIContactChanged events, with a Boolean value and Equal as the
                    // only operator.
                    if (m_devices[systemName].VirtualInputContacts.Count > 0)
                    {
                        retVal.Add(new TypeDescription(BrivaviaTriggerTypes.VirtualInputContactActivated.ToString(),
                                                       true,
                                                       new List<SystemPropertyDescription>()
                            {
                                new SystemPropertyDescription("EventName", false, BrivaviaValueTypes.VirtualInputContactList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                new SystemPropertyDescription("EventValue", false, "BooleanList", (SystemPropertyDescription.SystemPropertyList.One)),
                                new SystemPropertyDescription("RelationalOperator", false,  BrivaviaValueTypes.RelationalOperatorList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                                   },
                                                        new PropertyValueDictionary
                                {
                                    { BrivaviaValueTypes.VirtualInputContactList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].VirtualInputContacts).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                    { "BooleanList", ISystemDevice.EVENT_VALUE_BOOLEAN_VALUES_LIST},
                                    { BrivaviaValueTypes.RelationalOperatorList.ToString(),  new List<string>(){"Equal"}},
                                }));
                    }

                    // Zone triggers use the client's Zones list, while the zone actions use
                    // ZonesAndZoneGroups, and they are offered only when Zones is non-empty.
                    if (m_devices[systemName].Zones.Count > 0)
                    {
                        // The channel value list starts with NONE_SELECTED, the value
                        // OnBgmRoutingChanged sends when zones leave a channel. The channel names
                        // follow in client order, not sorted.
                        List<string> channelsAndNone = new List<string>()
                        {
                            NONE_SELECTED
                        };
                        channelsAndNone.AddRange(m_devices[systemName].BgmChannels);
                        retVal.Add(new TypeDescription(BrivaviaTriggerTypes.BgmRoutingChanged.ToString(),
                                                       true,
                                                       new List<SystemPropertyDescription>()
                            {
                                new SystemPropertyDescription("EventName", false, BrivaviaValueTypes.ZoneList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                new SystemPropertyDescription("EventValue", false, BrivaviaValueTypes.BgmChannelList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                new SystemPropertyDescription("RelationalOperator", false, BrivaviaValueTypes.RelationalOperatorList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                                   },
                                                        new PropertyValueDictionary
                                {
                                    { BrivaviaValueTypes.ZoneList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].Zones).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                    { BrivaviaValueTypes.BgmChannelList.ToString(), SystemProperty.TranslateToInternal(channelsAndNone)},
                                    { BrivaviaValueTypes.RelationalOperatorList.ToString(),  new List<string>(){"Equal", "NotEqual"}},
                                }));


                        // Volume triggers allow all six comparison operators. The integer value
                        // list holds -96 and 0, and OnBgmVolumeChanged sends volumes in invariant
                        // culture.
                        retVal.Add(new TypeDescription(BrivaviaTriggerTypes.BgmVolumeChanged.ToString(),
                                                       true,
                                                       new List<SystemPropertyDescription>()
                            {
                                new SystemPropertyDescription("EventName", false, BrivaviaValueTypes.ZoneList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                new SystemPropertyDescription("EventValue", false, SystemPropertyDescription.ValueTypeEnum.ValueInteger, BrivaviaValueTypes.BgmVolumeList.ToString(), SystemPropertyDescription.SystemPropertyList.One),
                                new SystemPropertyDescription("RelationalOperator", false, BrivaviaValueTypes.RelationalOperatorList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                                   },
                                                        new PropertyValueDictionary
                                {
                                    { BrivaviaValueTypes.ZoneList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].Zones).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                    { BrivaviaValueTypes.BgmVolumeList.ToString(), new List<string> { (-96).ToString(CultureInfo.InvariantCulture),
                                                                                                       0.ToString(CultureInfo.InvariantCulture)}},
                                    { BrivaviaValueTypes.RelationalOperatorList.ToString(),  new List<string>(){"Equal",
                                                                                                                 "NotEqual",
                                                                                                                 "GreaterThan",
                                                                                                                 "GreaterThanOrEqual",
                                                                                                                 "LessThan",
                                                                                                                 "LessThanOrEqual"}},
                                }));
                        // ZoneBusy compares against the Boolean text that OnResourceStateChanged
                        // sends, with Equal only.
                        retVal.Add(new TypeDescription(BrivaviaTriggerTypes.ZoneBusy.ToString(),
                                                       true,
                                                       new List<SystemPropertyDescription>()
                            {
                                new SystemPropertyDescription("EventName", false, BrivaviaValueTypes.ZoneList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                new SystemPropertyDescription("EventValue", false, "BooleanList", SystemPropertyDescription.SystemPropertyList.One),
                                new SystemPropertyDescription("RelationalOperator", false, BrivaviaValueTypes.RelationalOperatorList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                                   },
                                                        new PropertyValueDictionary
                                {
                                    { BrivaviaValueTypes.ZoneList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].Zones).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                    { "BooleanList", ISystemDevice.EVENT_VALUE_BOOLEAN_VALUES_LIST},
                                    { BrivaviaValueTypes.RelationalOperatorList.ToString(),  new List<string>(){"Equal" }}
                                }));
                        // ZonePriority uses a value list of 0 and 255 under the CallPriorityList
                        // key. The call actions list 32 and 223 under that same key name, which
                        // works because each TypeDescription carries its own dictionary.
                        retVal.Add(new TypeDescription(BrivaviaTriggerTypes.ZonePriority.ToString(),
                                                       true,
                                                       new List<SystemPropertyDescription>()
                            {
                                new SystemPropertyDescription("EventName", false, BrivaviaValueTypes.ZoneList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                new SystemPropertyDescription("EventValue", false, SystemPropertyDescription.ValueTypeEnum.ValueInteger, BrivaviaValueTypes.CallPriorityList.ToString(), SystemPropertyDescription.SystemPropertyList.One),
                                new SystemPropertyDescription("RelationalOperator", false, BrivaviaValueTypes.RelationalOperatorList.ToString(), (SystemPropertyDescription.SystemPropertyList.One)),
                                                   },
                                                        new PropertyValueDictionary
                                {
                                    { BrivaviaValueTypes.ZoneList.ToString(), SystemProperty.TranslateToInternal(m_devices[systemName].Zones).OrderBy(s=> s, StringComparer.OrdinalIgnoreCase).ToList() },
                                    { BrivaviaValueTypes.CallPriorityList.ToString(), new List<string> { 0.ToString(CultureInfo.InvariantCulture),
                                                                                                          255.ToString(CultureInfo.InvariantCulture)}},
                                    { BrivaviaValueTypes.RelationalOperatorList.ToString(),  new List<string>(){"Equal",
                                                                                                                 "NotEqual",
                                                                                                                 "GreaterThan",
                                                                                                                 "GreaterThanOrEqual",
                                                                                                                 "LessThan",
                                                                                                                 "LessThanOrEqual"}},
                                }));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Stores the logger and the key wrapper, throwing ArgumentNullException if either is null.
        /// Connect and TestConnection use the key wrapper, so this must run first.
        /// </summary>
        public void Initialize(ILogging logger, ISystemDiscovery systemDiscovery, IKeyWrapper keyWrapper)
        {
            m_logger = logger ?? throw new ArgumentNullException("logger");
            m_keyWrapper = keyWrapper ?? throw new ArgumentNullException("keyWrapper");
        }

        /// <summary>
        /// For each client, removes the handlers listed below, shuts the client down and disposes
        /// it, then empties m_devices. Unlike Disconnect, it raises no OnSystemDisconnected event.
        /// </summary>
        public void Shutdown()
        {
            lock (m_locker)
            {
                foreach (BrivaviaClient device in m_devices.Values)
                {
                    device.BgmRoutingChanged -= OnBgmRoutingChanged;
                    device.BgmVolumeChanged -= OnBgmVolumeChanged;
                    device.ConnectionChanged -= OnClientConnectionChanged;
                    device.EvacStateChanged -= OnEvacStateChanged;
                    device.FaultStateChanged -= OnFaultStateChanged;
                    device.OnCallEndded -= OnCallEnded;
                    device.ResourceStateChanged -= OnResourceStateChanged;
                    device.Shutdown();
                    device.Dispose();
                }
                m_devices.Clear();
            }
        }

        /// <summary>
        /// Performs one action on a named, connected client. Null properties throw. Empty system,
        /// type or action names, unknown or disconnected systems, and unknown action types only log
        /// or do nothing. For a stoppable action that succeeds, the action name is mapped in
        /// m_activeActions to what StopAction needs, so reusing an action name replaces the earlier
        /// entry.
        /// </summary>
        public void StartAction(string systemName,
                                string actionType,
                                string actionName,
                                ICollection<SystemProperty> properties)
        {
            if (properties is null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            if (!string.IsNullOrEmpty(systemName) && !string.IsNullOrEmpty(actionType) && !string.IsNullOrEmpty(actionName))
            {
                lock (m_locker)
                {
                    if (m_devices.ContainsKey(systemName))
                    {
                        if (m_devices[systemName].Connected)
                        {
                            if (Enum.TryParse(actionType, out BrivaviaActionTypes result))
                            {
                                // A LiveSpeechCall is always stoppable; other actions are
                                // stoppable only when ActionIsStoppable parses as true.
                                bool bActionIsStoppable = IsActionStoppable(properties) || BrivaviaActionTypes.LiveSpeechCall == result;
                                switch (result)
                                {
                                    case BrivaviaActionTypes.Call:
                                    case BrivaviaActionTypes.LiveSpeechCall:
                                        string startChime = string.Empty;
                                        string endChime = string.Empty;
                                        string audioInput = string.Empty;
                                        // Defaults apply when a property is absent: priority 100,
                                        // attenuation 0, empty chimes and audio input, and null
                                        // message and zone lists.
                                        uint prio = 100;
                                        uint attenuation = 0;
                                        IReadOnlyList<string>? messages = null;
                                        IReadOnlyList<string>? zones = null;
                                        bool bPropertyError = false;
                                        bool bValidProperties = true;
                                        if (properties is not null)
                                        {
                                            foreach (SystemProperty p in properties)
                                            {
                                                // Properties with no name or no values are skipped,
                                                // so an empty Zones entry leaves zones null and the
                                                // call is rejected below.
                                                if (!string.IsNullOrEmpty(p.Name) && p.Values is not null && p.Values.Count > 0)
                                                {
                                                    // Names outside ActionCallPropertyTypes are ignored
                                                    // without a log; recognised names that a call does
                                                    // not use fall to the default branch and are logged.
                                                    if (Enum.TryParse(p.Name, out ActionCallPropertyTypes ac))
                                                    {
                                                        switch (ac)
                                                        {
                                                            case ActionCallPropertyTypes.StartChime:
                                                                startChime = SystemProperty.TranslateToExternal(p.Value);
                                                                break;
                                                            case ActionCallPropertyTypes.EndChime:
                                                                endChime = SystemProperty.TranslateToExternal(p.Value);
                                                                break;
                                                            case ActionCallPropertyTypes.Messages:
                                                                messages = new System.Collections.ObjectModel.ReadOnlyCollection<string>(SystemProperty.TranslateToExternal(p.Values));
                                                                break;
                                                            case ActionCallPropertyTypes.AudioInput:
                                                                audioInput = SystemProperty.TranslateToExternal(p.Value);
                                                                break;
                                                            case ActionCallPropertyTypes.Zones:
                                                                zones = new System.Collections.ObjectModel.ReadOnlyCollection<string>(SystemProperty.TranslateToExternal(p.Values));
                                                                break;
                                                            // CallPriority and Priority both write prio, so when
                                                            // both are present the one later in the collection
                                                            // wins. A non-numeric or negative value, such as
                                                            // "-5", fails uint.TryParse and sets bPropertyError.
                                                            case ActionCallPropertyTypes.CallPriority:
                                                                if (!uint.TryParse(p.Value, out prio))
                                                                {
                                                                    bPropertyError = true;
                                                                }
                                                                break;
                                                            case ActionCallPropertyTypes.Attenuation:
                                                                if (!uint.TryParse(p.Value, out attenuation))
                                                                {
                                                                    bPropertyError = true;
                                                                }
                                                                break;
                                                            case ActionCallPropertyTypes.Priority:
                                                                if (!uint.TryParse(p.Value, out prio))
                                                                {
                                                                    bPropertyError = true;
                                                                }
                                                                break;
                                                            default:
                                                                m_logger?.LogWarning("Call property \"{0}\" unknown", ac);
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // When a numeric property failed to parse, nothing is done
                                        // here, not even removing an earlier tracking entry for
                                        // this action name.
                                        if (!bPropertyError && bValidProperties)
                                        {
                                            // uint.MaxValue means no running call for the rest of
                                            // this block.
                                            uint callId = uint.MaxValue;
                                            // A call needs zones plus either messages or a
                                            // non-blank audio input. Example: one zone and one
                                            // message with nothing else gives CreateCall with
                                            // empty chimes, priority 100, attenuation 0 and an
                                            // empty audio input.
                                            if (((messages is not null && messages.Count > 0) || !string.IsNullOrWhiteSpace(audioInput)) && zones is not null && zones.Count > 0)
                                            {
                                                callId = m_devices[systemName].CreateCall(zones, messages, startChime, endChime, prio, attenuation, audioInput);
                                                // A call that was created but did not start is
                                                // treated the same as a failed creation.
                                                if (uint.MaxValue != callId && !m_devices[systemName].StartCreatedCall(callId))
                                                {
                                                    callId = uint.MaxValue;
                                                }
                                            }
                                            else
                                            {
                                                m_logger?.LogWarning("Invalid callproperties. Need at least one zone and either messages or live speech");
                                            }

                                            if (uint.MaxValue != callId)
                                            {
                                                // When the action name is already tracked, only its
                                                // call id is replaced; otherwise a new BrivaviaCall
                                                // for this system is added.
                                                if (bActionIsStoppable)
                                                {
                                                    if (!m_activeActions.ContainsKey(actionName))
                                                    {
                                                        m_activeActions.Add(actionName, new BrivaviaCall(systemName, callId));
                                                    }
                                                    else
                                                    {
                                                        (m_activeActions[actionName] as BrivaviaCall).CallId = callId;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A failed start drops any entry left under this
                                                // action name from an earlier run, so StopAction
                                                // will not stop the older call through it.
                                                if (m_activeActions.ContainsKey(actionName))
                                                {
                                                    m_activeActions.Remove(actionName);
                                                }
                                            }
                                        }
                                        break;
                                    case BrivaviaActionTypes.VirtualInputContact:
                                        string? virtualInputContactname = null;
                                        bool bPropertyError2 = false;
                                        // Deactivate is the default when no Action property is
                                        // given. An Action value that does not parse sets
                                        // bPropertyError2 instead, and then nothing is done.
                                        ActionVirtualInputContactActionProperty activation = ActionVirtualInputContactActionProperty.Deactivate;
                                        foreach (SystemProperty p in properties)
                                        {
                                            if (!string.IsNullOrEmpty(p.Name) && p.Values is not null && p.Values.Count > 0)
                                            {
                                                if (Enum.TryParse(p.Name, out ActionVirtualInputContactPropertyTypes ac))
                                                {
                                                    switch (ac)
                                                    {
                                                        case ActionVirtualInputContactPropertyTypes.ContactName:
                                                            virtualInputContactname = SystemProperty.TranslateToExternal(p.Value);
                                                            break;
                                                        case ActionVirtualInputContactPropertyTypes.Action:
                                                            // Parsing is case-sensitive, so "activate" fails; a
                                                            // numeric string such as "0" is accepted by
                                                            // Enum.TryParse.
                                                            if (!Enum.TryParse(p.Value, out activation))
                                                            {
                                                                bPropertyError2 = true;
                                                            }
                                                            break;
                                                        default:
                                                            m_logger?.LogWarning("Call property \"{0}\" unknown", ac);
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        // A missing contact name also skips the action, without
                                        // any warning.
                                        if (!bPropertyError2 && !string.IsNullOrEmpty(virtualInputContactname))
                                        {
                                            bool bActivated = false;
                                            if (ActionVirtualInputContactActionProperty.Activate == activation)
                                            {
                                                bActivated = m_devices[systemName].ActivateVirtualControlInput(virtualInputContactname);
                                            }
                                            else
                                            {
                                                bActivated = m_devices[systemName].DeactivateVirtualControlInput(virtualInputContactname);
                                            }

                                            if (!bActivated)
                                            {
                                                m_logger?.LogWarning("Failed to start action = \"{0}\", VIName = \"{1}\"", actionName, virtualInputContactname);
                                            }

                                            // Only a successful change is tracked, and the indexer
                                            // adds or replaces the entry. The stored flag is true
                                            // when the start deactivated the contact, and
                                            // StopAction activates when StopValue is true.
                                            // Example: starting with Deactivate means stopping
                                            // activates the contact again.
                                            if (bActionIsStoppable && bActivated)
                                            {
                                                m_activeActions[actionName] = new BrivaviaVirtualInputContact(systemName, virtualInputContactname, ActionVirtualInputContactActionProperty.Activate != activation);
                                            }
                                        }
                                        break;
                                    // The volume steps read only the Zones property. Missing or
                                    // empty zones make the action do nothing, and the result is
                                    // never tracked.
                                    case BrivaviaActionTypes.DecrementBgmVolume:
                                        SystemProperty? decrementZones = SystemProperty.GetProperty(properties, nameof(ActionCallPropertyTypes.Zones));
                                        if (decrementZones is not null && decrementZones.Values is not null && decrementZones.Values.Count > 0)
                                        {
                                            m_devices[systemName].DecrementBgmVolume(SystemProperty.TranslateToExternal(decrementZones.Values));
                                        };
                                        break;
                                    case BrivaviaActionTypes.IncrementBgmVolume:
                                        SystemProperty? incrementZones = SystemProperty.GetProperty(properties, nameof(ActionCallPropertyTypes.Zones));
                                        if (incrementZones is not null && incrementZones.Values is not null && incrementZones.Values.Count > 0)
                                        {
                                            m_devices[systemName].IncrementBgmVolume(SystemProperty.TranslateToExternal(incrementZones.Values));
                                        };
                                        break;
                                    // Both a zone list and a volume that passes int.TryParse are
                                    // needed. A missing volume, or text such as "loud", sets
                                    // bError; missing zones leave setVolumeZones null. In either
                                    // case nothing is sent. A valid value is passed as parsed, so
                                    // "-20" becomes -20.
                                    case BrivaviaActionTypes.SetBgmVolume:
                                        bool bError = false;
                                        IList<string>? setVolumeZones = null;
                                        int setVolumeValue = 0;
                                        SystemProperty? actionZone = SystemProperty.GetProperty(properties, nameof(ActionCallPropertyTypes.Zones));
                                        if (actionZone is not null && actionZone.Values is not null && actionZone.Values.Count > 0)
                                        {
                                            setVolumeZones = SystemProperty.TranslateToExternal(actionZone.Values);
                                        }
                                        SystemProperty? volume = SystemProperty.GetProperty(properties, nameof(ActionCallPropertyTypes.Volume));
                                        if (volume is not null && volume.Value is not null)
                                        {
                                            if (!int.TryParse(volume.Value, out setVolumeValue))
                                            {
                                                bError = true;
                                            }
                                        }
                                        else
                                        {
                                            bError = true;
                                        }

                                        if (!bError && setVolumeZones is not null)
                                        {
                                            m_logger?.LogDebug("\"{0}\": SetBgmVolume in zones \"{1}\" to \"{2}\"", systemName, string.Join(",", setVolumeZones.ToArray()), setVolumeValue);
                                            m_devices[systemName].SetBgmVolume(setVolumeValue, setVolumeZones);
                                        };
                                        break;
                                    // The start is tracked only when the client reports success
                                    // and the action is stoppable. StopAction adds routing when
                                    // AddToStop is set and removes it otherwise; this entry is
                                    // created with false.
                                    case BrivaviaActionTypes.AddBgmZones:
                                        IList<string>? addBgmZones = null;
                                        string? addBgmChannelName = null;
                                        SystemProperty? addBgmChannel = SystemProperty.GetProperty(properties, nameof(ActionCallPropertyTypes.BgmChannel));
                                        if (addBgmChannel is not null)
                                        {
                                            addBgmChannelName = addBgmChannel.Value;
                                        }
                                        SystemProperty? addBgmZonesSystemProp = SystemProperty.GetProperty(properties, nameof(ActionCallPropertyTypes.Zones));
                                        if (addBgmZonesSystemProp is not null && addBgmZonesSystemProp.Values is not null && addBgmZonesSystemProp.Values.Count > 0)
                                        {
                                            addBgmZones = SystemProperty.TranslateToExternal(addBgmZonesSystemProp.Values);
                                        }

                                        if (!string.IsNullOrEmpty(addBgmChannelName) && addBgmZones is not null && addBgmZones.Count > 0)
                                        {
                                            m_logger?.LogDebug("\"{0}\": AddBgmZones \"{1}\" to channel \"{2}\"", systemName, string.Join(",", addBgmZones.ToArray()), addBgmChannelName);
                                            if (m_devices[systemName].AddBgmRouting(addBgmChannelName, addBgmZones))
                                            {
                                                if (bActionIsStoppable)
                                                {
                                                    m_activeActions[actionName] = new BrivaviaAddRemoveBgmZones(systemName, addBgmChannelName, addBgmZones, false);
                                                }
                                            }
                                        };
                                        break;
                                    // The mirror of AddBgmZones. Its tracked entry is created with
                                    // true, so StopAction routes the zones back through
                                    // AddBgmRouting.
                                    case BrivaviaActionTypes.RemoveBgmZones:
                                        IList<string>? removeBgmZones = null;
                                        string? removeBgmChannelName = null;
                                        SystemProperty? removeBgmChannel = SystemProperty.GetProperty(properties, nameof(ActionCallPropertyTypes.BgmChannel));
                                        if (removeBgmChannel is not null)
                                        {
                                            removeBgmChannelName = SystemProperty.TranslateToExternal(removeBgmChannel.Value);
                                        }
                                        SystemProperty? removeBgmZonesSystemProp = SystemProperty.GetProperty(properties, nameof(ActionCallPropertyTypes.Zones));
                                        if (removeBgmZonesSystemProp is not null && removeBgmZonesSystemProp.Values is not null && removeBgmZonesSystemProp.Values.Count > 0)
                                        {
                                            removeBgmZones = SystemProperty.TranslateToExternal(removeBgmZonesSystemProp.Values);
                                        }

                                        if (!string.IsNullOrEmpty(removeBgmChannelName) && removeBgmZones is not null && removeBgmZones.Count > 0)
                                        {
                                            m_logger?.LogDebug("\"{0}\": RemoveBgmZones \"{1}\" from channel \"{2}\"", systemName, string.Join(",", removeBgmZones.ToArray()), removeBgmChannelName);
                                            if (m_devices[systemName].RemoveBgmRouting(removeBgmChannelName, removeBgmZones))
                                            {
                                                if (bActionIsStoppable)
                                                {
                                                    m_activeActions[actionName] = new BrivaviaAddRemoveBgmZones(systemName, removeBgmChannelName, removeBgmZones, true);
                                                }
                                            }
                                        };
                                        break;
                                    // The fault text must be non-blank. On success the client
                                    // returns an event id; a stoppable action stores it so
                                    // StopAction can pass it to ResolveFault. Empty text and
                                    // failed reports are only logged.
                                    case BrivaviaActionTypes.ReportFault:
                                        string? faultText = SystemProperty.GetPropertyString(properties, nameof(ActionReportFaultPropertyTypes.FaultText), null);
                                        if (!string.IsNullOrWhiteSpace(faultText))
                                        {
                                            if (m_devices[systemName].ReportFault(faultText, out uint eventId))
                                            {
                                                if (bActionIsStoppable)
                                                {
                                                    m_activeActions[actionName] = new BrivaviaEventId(systemName, eventId);
                                                }
                                            }
                                            else
                                            {
                                                m_logger?.LogWarning("\"{0}\": ReportFault failed", systemName);
                                            }
                                        }
                                        else
                                        {
                                            m_logger?.LogWarning("\"{0}\": ReportFault empty faulttext", systemName);
                                        }
                                        break;
                                    // Not tracked even when ActionIsStoppable is true, so
                                    // StopAction finds no entry for it.
                                    case BrivaviaActionTypes.SynchronizeDateTime:
                                        if (!m_devices[systemName].SynchronizeDateTime())
                                        {
                                            m_logger?.LogWarning("\"{0}\": SynchronizeDateTime failed", systemName);
                                        }
                                        break;
                                    // Every named member has a case above; a numeric actionType
                                    // such as "42" still parses, as an undefined enum value, and
                                    // lands here.
                                    default:
                                        m_logger?.LogWarning("Action type \"{0}\" unknown", actionType);
                                        break;
                                }
                            }
                            else
                            {
                                // Reached when actionType is neither a member name nor a number.
                                m_logger?.LogWarning("Action type \"{0}\" unkown", actionType);
                            }
                        }
                        else
                        {
                            // A known but disconnected system is logged only at debug level,
                            // unlike an unknown system.
                            m_logger?.LogDebug("System with name \"{0}\" not connected", systemName);
                        }
                    }
                    else
                    {
                        m_logger?.LogWarning("System with name \"{0}\" not found (actionType = \"{1}\", actionName = \"{2}\"", systemName, actionType, actionName);
                    }
                }
            }
        }
        /// <summary>
        /// Undoes a tracked action. Nothing happens unless the client exists and the action name is
        /// tracked; the connection state is not checked here. The entry is removed whatever the
        /// outcome, so a failed stop is logged once and a later call with the same name does
        /// nothing.
        /// </summary>
        public void StopAction(string systemName,
                               string actionType,
                               string actionName)
        {
            lock (m_locker)
            {
                if (m_devices.ContainsKey(systemName) && m_activeActions.ContainsKey(actionName))
                {
                    bool bSuccess = false;
                    // actionType chooses how the stored entry is undone. If it does not parse,
                    // bSuccess stays false and only the error below is logged.
                    if (Enum.TryParse(actionType, out BrivaviaActionTypes result))
                    {
                        switch (result)
                        {
                            // A Call is ended with AbortCall and a LiveSpeechCall with StopCall,
                            // both using the stored call id.
                            case BrivaviaActionTypes.Call:
                                if ((m_activeActions[actionName] as BrivaviaCall) is BrivaviaCall call)
                                {
                                    bSuccess = m_devices[systemName].AbortCall(call.CallId);
                                }
                                else
                                {
                                    m_logger?.LogError("Expected type BrivaviaCall for action {0} but it is not....", actionName);
                                }
                                break;
                            case BrivaviaActionTypes.LiveSpeechCall:
                                if ((m_activeActions[actionName] as BrivaviaCall) is BrivaviaCall call2)
                                {
                                    bSuccess = m_devices[systemName].StopCall(call2.CallId);
                                }
                                else
                                {
                                    m_logger?.LogError("Expected type BrivaviaCall for action {0} but it is not....", actionName);
                                }
                                break;
                            // StopValue true reactivates the contact and false deactivates it,
                            // reversing what StartAction did.
                            case BrivaviaActionTypes.VirtualInputContact:
                                if ((m_activeActions[actionName] as BrivaviaVirtualInputContact) is BrivaviaVirtualInputContact vic)
                                {
                                    if (vic.StopValue)
                                    {
                                        bSuccess = m_devices[systemName].ActivateVirtualControlInput(vic.VirtualInputContactName);
                                    }
                                    else
                                    {
                                        bSuccess = m_devices[systemName].DeactivateVirtualControlInput(vic.VirtualInputContactName);
                                    }
                                }
                                else
                                {
                                    m_logger?.LogError("Expected type PraesensaVirtualInputContact for action {0} but it is not....", actionName);
                                }
                                break;
                            // Both routing actions share one entry type; AddToStop decides whether
                            // the zones are routed back to the channel or removed from it.
                            case BrivaviaActionTypes.AddBgmZones:
                            case BrivaviaActionTypes.RemoveBgmZones:
                                if ((m_activeActions[actionName] as BrivaviaAddRemoveBgmZones) is BrivaviaAddRemoveBgmZones bgmChannel)
                                {
                                    if (bgmChannel.AddToStop)
                                    {
                                        bSuccess = m_devices[systemName].AddBgmRouting(bgmChannel.BgmChannel, bgmChannel.Zones);
                                    }
                                    else
                                    {
                                        bSuccess = m_devices[systemName].RemoveBgmRouting(bgmChannel.BgmChannel, bgmChannel.Zones);
                                    }
                                }
                                else
                                {
                                    m_logger?.LogError("Expected type BrivaviaAddRemoveBgmZones for action {0} but it is not....", actionName);
                                }
                                break;
                            case BrivaviaActionTypes.ReportFault:
                                if ((m_activeActions[actionName] as BrivaviaEventId) is BrivaviaEventId e)
                                {
                                    bSuccess = m_devices[systemName].ResolveFault(e.EventId);
                                }
                                else
                                {
                                    m_logger?.LogError("Expected type BrivaviaEventId for action {0} but it is not....", actionName);
                                }
                                break;
                            // Types with no stop support, such as SynchronizeDateTime or the
                            // volume steps, land here. They are never tracked by StartAction, so
                            // this branch is reached when the actionType given differs from the
                            // one used at start.
                            default:
                                m_logger?.LogError("Cannot stop actionType=\"{0}\" (not supported), actionName=\"{1}\"", result, actionName);
                                break;
                        }
                    }
                    m_activeActions.Remove(actionName);

                    if (!bSuccess)
                    {
                        m_logger?.LogError("Failed to stop action. Systemname=\"{0}\", ActionType=\"{1}\", ActionName=\"{2}\"", systemName, actionType, actionName);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the given properties against a host without touching m_devices or taking
        /// m_locker. Returns false for a null collection, a parse error, or an empty host, user
        /// name or password; the Connect flag is ignored. The password is unwrapped with the key
        /// wrapper before BrivaviaClient.TestConnection is called.
        /// </summary>
        public bool TestConnection(string name,
                                   ICollection<SystemProperty> connectionProperties)
        {
            bool bSuccessfull = false;
            if (DeviceConnectionProperties.Parse(connectionProperties) is DeviceConnectionProperties parsed)
            {
                if (!parsed.Error)
                {
                    if (!string.IsNullOrEmpty(parsed.HostOrIp) && !string.IsNullOrEmpty(parsed.Username) && !string.IsNullOrEmpty(parsed.Password))
                    {
                        bSuccessfull = BrivaviaClient.TestConnection(parsed.HostOrIp, parsed.Username, m_keyWrapper.Unwrap(parsed.Password));
                    }
                }
            }
            return bSuccessfull;
        }

        #endregion
        #endregion
        #region Private methods
        /// <summary>
        /// A null collection, a missing property or a value that bool.TryParse rejects all mean
        /// false. Example: "True" or "true" give true, while "yes" gives false.
        /// </summary>
        private static bool IsActionStoppable(ICollection<SystemProperty>? properties)
        {
            bool bIsActionStoppable = false;
            if (properties is not null)
            {
                SystemProperty? p = SystemProperty.GetProperty(properties, "ActionIsStoppable");
                if (p is not null)
                {
                    if (!bool.TryParse(p.Value, out bIsActionStoppable))
                    {
                        bIsActionStoppable = false;
                    }
                }
            }
            return bIsActionStoppable;
        }
        #endregion
        #region Members
        #region Readonly
        /// <summary>
        /// Guards m_devices and m_activeActions. It is held across calls into the clients, so a
        /// client method that blocks also blocks every other locked method here.
        /// </summary>
        private readonly object m_locker = new object();

        /// <summary>
        /// Set once in the constructor and returned as SystemType and in every event this adapter
        /// raises.
        /// </summary>
        private readonly string m_systemTypeName;
        #endregion
        #region Privates
        /// <summary>
        /// Null until Initialize runs; every use goes through ?., so logging is skipped rather than
        /// failing.
        /// </summary>
        private ILogging? m_logger;

        /// <summary>
        /// Used only to unwrap passwords in Connect and TestConnection.
        /// </summary>
        private IKeyWrapper? m_keyWrapper;

        /// <summary>
        /// Clients keyed by the name passed to Connect, compared with the dictionary's default
        /// case-sensitive string comparer.
        /// </summary>
        private Dictionary<string, BrivaviaClient> m_devices = new Dictionary<string, BrivaviaClient>();

        /// <summary>
        /// Stop information for tracked actions, keyed by action name alone, so one action name
        /// used on two systems shares a single entry. StartAction stores BrivaviaCall,
        /// BrivaviaVirtualInputContact, BrivaviaAddRemoveBgmZones or BrivaviaEventId values here.
        /// </summary>
        private Dictionary<string, S2SStopActionProperties> m_activeActions = new Dictionary<string, S2SStopActionProperties>();
        #endregion
        #endregion
    }
}
