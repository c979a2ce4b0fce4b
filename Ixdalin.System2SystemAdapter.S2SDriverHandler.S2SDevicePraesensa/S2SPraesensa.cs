/*
 * Adapts one or more Praesensa systems to the generic system-to-system device interface, so that a
 * host can discover them, connect and disconnect them, list what they offer, and run or stop
 * actions on them. Discovery events come in through the injected ISystemDiscovery, are cached by
 * unique id and passed on as OnSystemDiscovered and OnSystemLost. Connect creates one
 * PraesensaClient per system name, subscribes to its events and turns those events into
 * OnSystemConnected, OnSystemDisconnected and OnSystemEventChanged. StartAction parses the untyped
 * property lists into client calls and records the stoppable ones in m_activeActions, so that
 * StopAction can undo them later. Initialize must run before Connect, TestConnection or discovery
 * handling, because it supplies the logger, the discovery source and the key wrapper.
 */
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.Omneo.Helpers;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using Ixdalin.System2SystemAdapter.S2SInterfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDevicePraesensa
{
    /// <summary>
    /// Connect, Disconnect, GetActions, GetTriggers, Shutdown, StartAction and StopAction each take
    /// m_locker, so changes to m_devices, m_activeActions and m_discoveredDevices are serialized.
    /// C# lock is reentrant on the same thread, so Connect can call Disconnect, and a handler can
    /// call GetActions, without deadlocking.
    /// </summary>
    public class S2SPraesensa : BaseClass, ISystemDevice
    {
        #region Enums

        //! <summary>
        //! Describes all supported praesensa actions
        //! </summary>
        private enum PraesensaActionTypes
        {
            /// <summary>
            /// These member names are the action type strings that hosts send and receive.
            /// GetActions builds names with ToString, and StartAction and StopAction read them back
            /// with Enum.TryParse, so renaming a member changes the external contract.
            /// </summary>
            Call,
            LiveSpeechCall,
            VirtualInputContact,
            IncrementBgmVolume,
            DecrementBgmVolume,
            SetBgmVolume,
            AddBgmZones,
            RemoveBgmZones,
            ReportFault
        }

        //! <summary>
        //! Describes all parameters for onewayaction call
        //! </summary>
        private enum ActionCallPropertyTypes
        {
            /// <summary>
            /// StartAction parses property names against these members case-sensitively.
            /// CallPriority and Priority both write the same priority variable, so whichever comes
            /// later in the property collection wins. Volume, Zones and BgmChannel are also looked
            /// up by nameof in the BGM actions.
            /// </summary>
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

        //! <summary>
        //! Describes all parameters for oneway action faultreport
        //! </summary>
        private enum ActionReportFaultPropertyTypes
        {
            /// <summary>
            /// GetActions exposes FaultText as a free string, and StartAction reads it with
            /// GetPropertyString, using an empty default.
            /// </summary>
            FaultText
        }

        //! <summary>
        //! Describes all parameters for oneway action VirtualInputContact
        //! </summary>
        private enum ActionVirtualInputContactPropertyTypes
        {
            /// <summary>
            /// ContactName selects the virtual input contact. Action carries one of the
            /// ActionVirtualInputContactActionProperty names.
            /// </summary>
            ContactName,
            Action
        }

        //! <summary>
        //! Describes the paramters for oneway action VirtualInputContact.Action
        //! </summary>
        private enum ActionVirtualInputContactActionProperty
        {
            /// <summary>
            /// Enum.GetNames of this enum becomes the ActivateDeactivateList offered to hosts.
            /// StartAction parses the value back without ignoring case, so "activate" in lower case
            /// fails to parse and the action is dropped.
            /// </summary>
            Activate,
            Deactivate
        }

        //! <summary>
        //! Describes all supported triggers
        //! </summary>
        private enum PraesensaTriggerTypes
        {
            /// <summary>
            /// The names become trigger type strings in GetTriggers and in the
            /// EventChangedEventArgs raised by the client event handlers. A trigger definition and
            /// its raised events only match while both use the same member.
            /// </summary>
            VirtualInputContactActivated,
            AlarmState,
            BgmVolumeChanged,
            BgmRoutingChanged,
            ZoneBusy,
            ZonePriority
        }

        //! <summary>
        //! Describes all supported fault/evac types of AlarmState trigger
        //! </summary>
        private enum AlarmStateTypes
        {
            /// <summary>
            /// The member name is the EventName of an AlarmState event. The evac handler sends Evac
            /// and the fault handler sends Fault.
            /// </summary>
            Evac,
            Fault
        }

        //! <summary>
        //! Describes all connectionproperties of a device
        //! </summary>
        private enum PraesensaConnectionPropertyTypes
        {
            /// <summary>
            /// DeviceConnectionProperties.Parse matches incoming property names against these
            /// members. Connect is absent from the ConnectionProperties description, but the
            /// discovery event sends it, and Parse honours it.
            /// </summary>
            HostOrIp,
            UserName,
            Password,
            Secure,
            Connect
        }

        //! <summary>
        //! Describes all available valuelists
        //! </summary>
        private enum PraesensaValueTypes
        {
            /// <summary>
            /// Each nameof of a member is used as a key that ties a SystemPropertyDescription to
            /// its list of allowed values in the PropertyValueDictionary. Both sides must therefore
            /// use the same member.
            /// </summary>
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
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="systemTypeName">The name of the system type handled by this driver</param>
        public S2SPraesensa(string systemTypeName)
        {
            // A null, empty or whitespace-only type name is rejected with ArgumentNullException.
            // The name becomes the type key of every description and event this instance produces.
            if (string.IsNullOrWhiteSpace(systemTypeName))
            {
                throw new ArgumentNullException(nameof(systemTypeName));
            }

            m_systemTypeName = systemTypeName;
        }

        /// <summary>
        /// The handlers below raise these events synchronously on whichever thread delivered the
        /// client or discovery event. Subscribers therefore run on that thread, and the connection
        /// handler first calls GetActions and GetTriggers, which take m_locker.
        /// </summary>
        public event System.EventHandler<SystemConnectedEventArgs> OnSystemConnected;
        public event System.EventHandler<SystemDisconnectedEventArgs> OnSystemDisconnected;
        public event System.EventHandler<SystemDiscoveredEventArgs> OnSystemDiscovered;
        public event System.EventHandler<SystemDiscoveredEventArgs> OnSystemLost;
        public event System.EventHandler<EventChangedEventArgs> OnSystemEventChanged;
        public event System.EventHandler<EventChangedEventArgs> OnSystemSingleShotFired;

        public TypeDescription ConnectionProperties
        {
            get
            {
                // A new description is built on every get. Secure defaults to true.ToString under
                // the invariant culture, which gives "True", and that matches what bool.TryParse
                // accepts in DeviceConnectionProperties.Parse.
                var sysProperty = new List<SystemPropertyDescription>
                {
                    new SystemPropertyDescription("HostOrIp", false, SystemPropertyDescription.ValueTypeEnum.ValueHostNameOrIpAddress, SystemPropertyDescription.SystemPropertyList.None, false, ""),
                    new SystemPropertyDescription("UserName", false, SystemPropertyDescription.ValueTypeEnum.ValueString, SystemPropertyDescription.SystemPropertyList.None, false, ""),
                    new SystemPropertyDescription("Password", false, SystemPropertyDescription.ValueTypeEnum.ValueEncodedString, SystemPropertyDescription.SystemPropertyList.None, false, ""),
                    new SystemPropertyDescription("Secure", false, SystemPropertyDescription.ValueTypeEnum.ValueBoolean, SystemPropertyDescription.SystemPropertyList.None, false, true.ToString(CultureInfo.InvariantCulture)),
                };
                // The empty PropertyValueDictionary means that none of these connection fields
                // offers a pick list.
                var typeDescrip = new TypeDescription(m_systemTypeName, true, sysProperty, new PropertyValueDictionary());
                return typeDescrip;
            }
        }

        //! <summary>
        //! Get the name of the system driver
        //! </summary>
        public string SystemType => m_systemTypeName;

        //! <summary>
        //! Returns a readonly list of the names of the systems this driver found
        //! </summary>
        public IReadOnlyCollection<string> SystemsDiscovered => m_systemsDiscovered.AsReadOnly();

        /// <summary>
        /// Connect to system
        /// </summary>
        /// <param name="name">The name of the system to connect to</param>
        /// <param name="connectionProperties">Credentials needed for connecting to the system</param>
        public void Connect(string name, ICollection<Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties.SystemProperty> connectionProperties)
        {
            // Only a null collection throws. A collection with no recognized entries still parses,
            // and because Connect defaults to true it reaches the credential check, which fails on
            // the empty host and does nothing.
            if (connectionProperties == null)
            {
                throw new ArgumentNullException(nameof(connectionProperties));
            }

            // Parsing, the comparison with any existing client and the creation of a new one all
            // happen under one lock, so two concurrent Connect calls for the same name cannot both
            // create a client.
            lock (m_locker)
            {
                // get connection properties
                var props = DeviceConnectionProperties.Parse(connectionProperties);
                // On a parse error, such as a HostOrIp entry with two values, the call returns
                // silently and leaves any existing client untouched.
                if (null != props && !props.Error)
                {
                    // connect or disconnect on user request
                    if (props.Connect)
                    {
                        // enough properties set for connecting
                        if (!string.IsNullOrEmpty(props.HostOrIp) && !string.IsNullOrEmpty(props.Username) && !string.IsNullOrEmpty(props.Password))
                        {
                            // The stored password is wrapped, so it is unwrapped here before the
                            // comparison and before the client is created. m_keyWrapper is set
                            // only by Initialize, so Connect before Initialize fails with a
                            // NullReferenceException.
                            var devProps = new PraesensaConnectionProperties(props.HostOrIp, props.Username, m_keyWrapper.Unwrap(props.Password), props.Secure);
                            // When a client already exists and its connection properties differ,
                            // for example after a password change, it is torn down first. The
                            // ContainsKey test below then creates a fresh one. When the properties
                            // are equal, the existing client is kept and the call does nothing.
                            if (m_devices.ContainsKey(name) && false == m_devices[name].ConnectionProperties.Equals(devProps))
                            {
                                // cleanup old stuff (e.g. changed pw)
                                Disconnect(name);
                            }

                            // create praesensa client
                            if (false == m_devices.ContainsKey(name))
                            {
                                // Handlers are attached before Initialize runs, so events the
                                // client raises while it initializes reach this class. Every
                                // handler added here must be removed again in Disconnect and
                                // Shutdown.
                                var dev = new PraesensaClient(m_logger, name, devProps);

                                // register events
                                dev.BgmRoutingChanged += OnPraesensaBgmRoutingChanged;
                                dev.BgmVolumeChanged += OnPraesensaBgmVolumeChanged;
                                dev.ConnectionChanged += OnPraesensaClientConnectionChanged;
                                dev.EvacStateChanged += OnPraesensaEvacStateChanged;
                                dev.FaultStateChanged += OnPraesensaFaultStateChanged;
                                dev.OnCallEndded += OnPraesensaCallEnded;
                                dev.VirtualInputContactChanged += OnPraesensaVIContactChanged;
                                dev.ResourceStateChanged += OnPraesensaResourceStateChanged;

                                // init praesensa object
                                dev.Initialize();
                                // The client is registered only after Initialize returns. During
                                // initialization, lookups by this name in m_devices, such as
                                // GetActions from the connection handler, do not yet find it.
                                m_devices.Add(name, dev);
                            }
                        }
                        else
                        {
                            // not enough properties entered
                        }
                    }
                    else
                    {
                        // user unchecked connect box
                        Disconnect(name);
                    }
                }
            }
        }

        /// <summary>
        /// Test the connection with the given information
        /// </summary>
        /// <param name="name">name of the device to test</param>
        /// <param name="connectionProperties">properties of the device to test</param>
        /// <returns>True of test connect was positive</returns>
        public bool TestConnection(string name, ICollection<Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties.SystemProperty> connectionProperties)
        {
            // TestConnection neither takes the lock nor touches m_devices, and it ignores the
            // Connect flag. Only a parsed, error-free set with a host, a user name and a password
            // gets as far as a probe.
            bool result = false;
            // Parse returns null for a null collection, so a null argument yields false here
            // instead of an exception, unlike Connect.
            var props = DeviceConnectionProperties.Parse(connectionProperties);
            if (null != props && !props.Error)
            {
                // enough properties set for connecting
                if (!string.IsNullOrEmpty(props.HostOrIp) && !string.IsNullOrEmpty(props.Username) && !string.IsNullOrEmpty(props.Password))
                {
                    // The password is unwrapped exactly as in Connect, so a test and a real
                    // connect use the same credentials.
                    result = PraesensaClient.TestConnection(props.HostOrIp, props.Username, m_keyWrapper.Unwrap(props.Password), props.Secure);
                }
            }

            return result;
        }

        /// <summary>
        /// Disconnect from devices
        /// </summary>
        /// <param name="name">The name of the device to disconnect from</param>
        public void Disconnect(string name)
        {
            // An unknown name is ignored. This makes it harmless for Connect to call Disconnect
            // when the user clears the connect flag for a system that never connected.
            lock (m_locker)
            {
                // The disconnected notification is sent through the same handler a client would
                // use. That handler removes this system's active actions and raises
                // OnSystemDisconnected before the client is dismantled.
                if (m_devices.ContainsKey(name))
                {
                    // inform about disconnect
                    OnPraesensaClientConnectionChanged(this, new ConnectionStateChanged(name, m_devices[name].HostName, false));

                    // cleanup event registration
                    m_devices[name].BgmRoutingChanged -= OnPraesensaBgmRoutingChanged;
                    // Unsubscribing before Shutdown keeps events that the client raises while
                    // shutting down from reaching this class.
                    m_devices[name].BgmVolumeChanged -= OnPraesensaBgmVolumeChanged;
                    m_devices[name].ConnectionChanged -= OnPraesensaClientConnectionChanged;
                    m_devices[name].EvacStateChanged -= OnPraesensaEvacStateChanged;
                    m_devices[name].FaultStateChanged -= OnPraesensaFaultStateChanged;
                    m_devices[name].OnCallEndded -= OnPraesensaCallEnded;
                    m_devices[name].VirtualInputContactChanged -= OnPraesensaVIContactChanged;
                    m_devices[name].ResourceStateChanged -= OnPraesensaResourceStateChanged;

                    // The client is shut down, then disposed, and only then removed. After this
                    // step no state for the name remains in m_devices.
                    m_devices[name].Shutdown();
                    m_devices[name].Dispose();
                    m_devices.Remove(name);
                }
            }
        }

        /// <summary>
        /// Get supported action for this device
        /// </summary>
        /// <param name="systemName">The name of the device</param>
        /// <returns>List of action</returns>
        public IReadOnlyCollection<TypeDescription> GetActions(string systemName)
        {
            // An unknown or disconnected system yields an empty list, which tells the host that
            // nothing can be configured yet.
            List<TypeDescription> returnDescription = new List<TypeDescription>();

            lock (m_locker)
            {
                // Every action below requires a connected client, and each one also depends on its
                // own inventory list being non-empty.
                if (m_devices.ContainsKey(systemName) && m_devices[systemName].Connected)
                {
                    // Without any zone or zone group, no call or BGM volume action is offered,
                    // because each of them needs a Zones value.
                    if (m_devices[systemName].ZonesAndZoneGroups.Count > 0)
                    {
                        // A Call needs at least one message to play, so it is listed only when the
                        // client reports messages. Messages here allow several ordered entries
                        // with duplicates, so the same message can repeat.
                        if (m_devices[systemName].Messages.Count > 0)
                        {
                            // The Call description carries ActionIsStoppable with a default of
                            // False. StartAction reads that value back through IsActionStoppable.
                            returnDescription.Add(new TypeDescription(PraesensaActionTypes.Call.ToString(), true,
                                new List<SystemPropertyDescription>
                                {
                                    new SystemPropertyDescription(ActionCallPropertyTypes.CallPriority.ToString(), false, SystemPropertyDescription.ValueTypeEnum.ValueInteger, nameof(PraesensaValueTypes.CallPriorityList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                                    new SystemPropertyDescription(ActionCallPropertyTypes.Attenuation.ToString(), false, SystemPropertyDescription.ValueTypeEnum.ValueInteger, nameof(PraesensaValueTypes.CallAttenuationList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                                    new SystemPropertyDescription(ActionCallPropertyTypes.StartChime.ToString(), false, nameof(PraesensaValueTypes.MessageList), SystemPropertyDescription.SystemPropertyList.NoneOrOne, true, ""),
                                    new SystemPropertyDescription(ActionCallPropertyTypes.Messages.ToString(), false, nameof(PraesensaValueTypes.MessageList), SystemPropertyDescription.SystemPropertyList.OneOrMoreOrderedWithDuplicates, false, ""),
                                    new SystemPropertyDescription(ActionCallPropertyTypes.EndChime.ToString(), false, nameof(PraesensaValueTypes.MessageList), SystemPropertyDescription.SystemPropertyList.NoneOrOne, true, ""),
                                    new SystemPropertyDescription(ActionCallPropertyTypes.Zones.ToString(), false, nameof(PraesensaValueTypes.ZoneList), SystemPropertyDescription.SystemPropertyList.OneOrMore, false, ""),
                                    new SystemPropertyDescription("ActionIsStoppable", false, SystemPropertyDescription.ValueTypeEnum.ValueBoolean, SystemPropertyDescription.SystemPropertyList.None, false, false.ToString())
                                },
                                new PropertyValueDictionary()
                                {
                                    {
                                        nameof(PraesensaValueTypes.CallPriorityList),
                                        new List<string>
                                        {
                                            32.ToString(CultureInfo.InvariantCulture),
                                            223.ToString(CultureInfo.InvariantCulture)
                                        }
                                    },
                                    {
                                        nameof(PraesensaValueTypes.CallAttenuationList),
                                        new List<string>
                                        {
                                            0.ToString(CultureInfo.InvariantCulture),
                                            60.ToString(CultureInfo.InvariantCulture),
                                        }
                                    },
                                    { nameof(PraesensaValueTypes.ZoneList), SystemProperty.TranslateToInternal(m_devices[systemName].ZonesAndZoneGroups).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                    { nameof(PraesensaValueTypes.MessageList), SystemProperty.TranslateToInternal(m_devices[systemName].Messages).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                }));
                        }

                        // LiveSpeechCall is offered whenever audio inputs exist, even if there are
                        // no messages. Its Messages entry is optional, with at most one message,
                        // and it has no ActionIsStoppable flag, because StartAction always treats
                        // live speech as stoppable.
                        if (m_devices[systemName].AudioInputs.Count > 0)
                        {
                            // The zone and message lists are sorted case-insensitively with the
                            // ordinal comparer. For example, "b", "A" and "c" are offered as "A",
                            // "b", "c".
                            returnDescription.Add(new TypeDescription(PraesensaActionTypes.LiveSpeechCall.ToString(), true,
                                new List<SystemPropertyDescription>
                                {
                                    new SystemPropertyDescription(ActionCallPropertyTypes.CallPriority.ToString(), false, SystemPropertyDescription.ValueTypeEnum.ValueInteger, nameof(PraesensaValueTypes.CallPriorityList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                                    new SystemPropertyDescription(ActionCallPropertyTypes.Attenuation.ToString(), false, SystemPropertyDescription.ValueTypeEnum.ValueInteger, nameof(PraesensaValueTypes.CallAttenuationList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                                    new SystemPropertyDescription(ActionCallPropertyTypes.StartChime.ToString(), false, nameof(PraesensaValueTypes.MessageList), SystemPropertyDescription.SystemPropertyList.NoneOrOne, true, ""),
                                    new SystemPropertyDescription(ActionCallPropertyTypes.Messages.ToString(), false, nameof(PraesensaValueTypes.MessageList), SystemPropertyDescription.SystemPropertyList.NoneOrOne, true, ""),
                                    new SystemPropertyDescription(ActionCallPropertyTypes.AudioInput.ToString(), false, nameof(PraesensaValueTypes.AudioInputList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                                    new SystemPropertyDescription(ActionCallPropertyTypes.EndChime.ToString(), false, nameof(PraesensaValueTypes.MessageList), SystemPropertyDescription.SystemPropertyList.NoneOrOne, true, ""),
                                    new SystemPropertyDescription(ActionCallPropertyTypes.Zones.ToString(), false, nameof(PraesensaValueTypes.ZoneList), SystemPropertyDescription.SystemPropertyList.OneOrMore, false, "")
                                },
                                new PropertyValueDictionary()
                                {
                                    {
                                        nameof(PraesensaValueTypes.CallPriorityList),
                                        new List<string>
                                        {
                                            32.ToString(CultureInfo.InvariantCulture),
                                            223.ToString(CultureInfo.InvariantCulture)
                                        }
                                    },
                                    {
                                        nameof(PraesensaValueTypes.CallAttenuationList),
                                        new List<string>
                                        {
                                            0.ToString(CultureInfo.InvariantCulture),
                                            60.ToString(CultureInfo.InvariantCulture),
                                        }
                                    },
                                    { nameof(PraesensaValueTypes.AudioInputList), m_devices[systemName].AudioInputs.OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                    { nameof(PraesensaValueTypes.ZoneList), SystemProperty.TranslateToInternal(m_devices[systemName].ZonesAndZoneGroups).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                    { nameof(PraesensaValueTypes.MessageList), SystemProperty.TranslateToInternal(m_devices[systemName].Messages).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                }));
                        }

                        // IncrementBgmVolume and DecrementBgmVolume take only zones and have no
                        // ActionIsStoppable flag. StartAction never records them, so StopAction
                        // has nothing to undo for them.
                        returnDescription.Add(new TypeDescription(PraesensaActionTypes.IncrementBgmVolume.ToString(), true,
                               new List<SystemPropertyDescription>
                               {
                                   new SystemPropertyDescription(ActionCallPropertyTypes.Zones.ToString(), false, nameof(PraesensaValueTypes.ZoneList), SystemPropertyDescription.SystemPropertyList.OneOrMore, false, ""),
                               },
                               new PropertyValueDictionary()
                               {
                                   { nameof(PraesensaValueTypes.ZoneList), SystemProperty.TranslateToInternal(m_devices[systemName].ZonesAndZoneGroups).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                               }));
                        returnDescription.Add(new TypeDescription(PraesensaActionTypes.DecrementBgmVolume.ToString(), true,
                               new List<SystemPropertyDescription>
                               {
                                   new SystemPropertyDescription(ActionCallPropertyTypes.Zones.ToString(), false, nameof(PraesensaValueTypes.ZoneList), SystemPropertyDescription.SystemPropertyList.OneOrMore, false, ""),
                               },
                               new PropertyValueDictionary()
                               {
                                    { nameof(PraesensaValueTypes.ZoneList), SystemProperty.TranslateToInternal(m_devices[systemName].ZonesAndZoneGroups).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                               }));
                        // SetBgmVolume pairs an integer Volume with a value list of the two
                        // entries -96 and 0. StartAction only parses the integer and applies no
                        // range of its own.
                        returnDescription.Add(new TypeDescription(PraesensaActionTypes.SetBgmVolume.ToString(), true,
                              new List<SystemPropertyDescription>
                              {
                                   new SystemPropertyDescription(ActionCallPropertyTypes.Volume.ToString(), false, SystemPropertyDescription.ValueTypeEnum.ValueInteger, nameof(PraesensaValueTypes.BgmVolumeList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                                   new SystemPropertyDescription(ActionCallPropertyTypes.Zones.ToString(), false, nameof(PraesensaValueTypes.ZoneList), SystemPropertyDescription.SystemPropertyList.OneOrMore, false, "")
                              },
                              new PropertyValueDictionary()
                              {
                                   { nameof(PraesensaValueTypes.ZoneList), SystemProperty.TranslateToInternal(m_devices[systemName].ZonesAndZoneGroups).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                   { nameof(PraesensaValueTypes.BgmVolumeList), new List<string>{ (-96).ToString(CultureInfo.InvariantCulture), 0.ToString(CultureInfo.InvariantCulture) } },
                              }));
                    }

                    // Virtual input contact actions appear only when the client reports at least
                    // one contact.
                    if (m_devices[systemName].VirtualInputContacts.Count > 0)
                    {
                        returnDescription.Add(new TypeDescription(PraesensaActionTypes.VirtualInputContact.ToString(), true,
                        new List<SystemPropertyDescription>
                        {
                            new SystemPropertyDescription(ActionVirtualInputContactPropertyTypes.ContactName.ToString(), false, nameof(PraesensaValueTypes.VirtualInputContactList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                            new SystemPropertyDescription(ActionVirtualInputContactPropertyTypes.Action.ToString(), false, nameof(PraesensaValueTypes.ActivateDeactivateList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                            new SystemPropertyDescription("ActionIsStoppable", false, SystemPropertyDescription.ValueTypeEnum.ValueBoolean, SystemPropertyDescription.SystemPropertyList.None, false, false.ToString())
                        },
                        new PropertyValueDictionary()
                        {
                            { nameof(PraesensaValueTypes.VirtualInputContactList), SystemProperty.TranslateToInternal(m_devices[systemName].VirtualInputContacts).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                            { nameof(PraesensaValueTypes.ActivateDeactivateList), Enum.GetNames(typeof(ActionVirtualInputContactActionProperty)).ToList() }
                        }));
                    }

                    // AddBgmZones and RemoveBgmZones depend on BGM channels, not on the zone check
                    // above. They are offered whenever channels exist, and their zone list then
                    // comes from ZonesAndZoneGroups even if that list is empty.
                    if (m_devices[systemName].BgmChannels.Count > 0)
                    {
                        returnDescription.Add(new TypeDescription(PraesensaActionTypes.AddBgmZones.ToString(), true,
                        new List<SystemPropertyDescription>
                        {
                            new SystemPropertyDescription(ActionCallPropertyTypes.BgmChannel.ToString(), false, nameof(PraesensaValueTypes.BgmChannelList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                            new SystemPropertyDescription(ActionCallPropertyTypes.Zones.ToString(), false, nameof(PraesensaValueTypes.ZoneList), SystemPropertyDescription.SystemPropertyList.OneOrMore, false, ""),
                            new SystemPropertyDescription("ActionIsStoppable", false, SystemPropertyDescription.ValueTypeEnum.ValueBoolean, SystemPropertyDescription.SystemPropertyList.None, false, false.ToString())
                        },
                        new PropertyValueDictionary()
                        {
                            { nameof(PraesensaValueTypes.ZoneList), SystemProperty.TranslateToInternal(m_devices[systemName].ZonesAndZoneGroups).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                            { nameof(PraesensaValueTypes.BgmChannelList), SystemProperty.TranslateToInternal(m_devices[systemName].BgmChannels).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() }
                        }));
                        returnDescription.Add(new TypeDescription(PraesensaActionTypes.RemoveBgmZones.ToString(), true,
                        new List<SystemPropertyDescription>
                        {
                            new SystemPropertyDescription(ActionCallPropertyTypes.BgmChannel.ToString(), false, nameof(PraesensaValueTypes.BgmChannelList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                            new SystemPropertyDescription(ActionCallPropertyTypes.Zones.ToString(), false, nameof(PraesensaValueTypes.ZoneList), SystemPropertyDescription.SystemPropertyList.OneOrMore, false, ""),
                            new SystemPropertyDescription("ActionIsStoppable", false, SystemPropertyDescription.ValueTypeEnum.ValueBoolean, SystemPropertyDescription.SystemPropertyList.None, false, false.ToString())
                        },
                        new PropertyValueDictionary()
                        {
                            { nameof(PraesensaValueTypes.ZoneList), SystemProperty.TranslateToInternal(m_devices[systemName].ZonesAndZoneGroups).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                            { nameof(PraesensaValueTypes.BgmChannelList), SystemProperty.TranslateToInternal(m_devices[systemName].BgmChannels).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() }
                        }));
                    }

                    // ReportFault is offered for every connected system. It is the only action
                    // whose ActionIsStoppable is marked with true in the second argument and
                    // defaults to True, so a reported fault is by default resolved by StopAction.
                    returnDescription.Add(new TypeDescription(PraesensaActionTypes.ReportFault.ToString(), true,
                                new List<SystemPropertyDescription>
                                {
                                    new SystemPropertyDescription(ActionReportFaultPropertyTypes.FaultText.ToString(), false, SystemPropertyDescription.ValueTypeEnum.ValueString, SystemPropertyDescription.SystemPropertyList.None, false, ""),
                                    new SystemPropertyDescription("ActionIsStoppable", true, SystemPropertyDescription.ValueTypeEnum.ValueBoolean, SystemPropertyDescription.SystemPropertyList.None, false, true.ToString())
                                },
                                new PropertyValueDictionary()));
                }
            }

            // The list is returned as IReadOnlyCollection, but its builder is local, so every call
            // produces an independent list.
            return returnDescription;
        }

        /// <summary>
        /// Get supported triggers for this device
        /// </summary>
        /// <param name="systemName">The name of the device</param>
        /// <returns>List of triggers</returns>
        public IReadOnlyCollection<TypeDescription> GetTriggers(string systemName)
        {
            // Each trigger has three fields: EventName, EventValue and RelationalOperator. The
            // handlers fill the first two when they raise OnSystemEventChanged.
            List<TypeDescription> returnDescription = new List<TypeDescription>();

            lock (m_locker)
            {
                // As in GetActions, an unknown or disconnected system gets no triggers.
                if (m_devices.ContainsKey(systemName) && m_devices[systemName].Connected)
                {
                    // The Connection trigger offers only the event name "Connected" and the Equal
                    // operator, with values from the shared boolean list of ISystemDevice.
                    returnDescription.Add(new TypeDescription("Connection", true,
                                new List<SystemPropertyDescription>
                                {
                                    new SystemPropertyDescription("EventName", false, nameof(PraesensaValueTypes.ConnectedList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                                    new SystemPropertyDescription("EventValue", false, "BooleanList", SystemPropertyDescription.SystemPropertyList.One, false, ""),
                                    new SystemPropertyDescription("RelationalOperator", false, nameof(PraesensaValueTypes.RelationalOperatorList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                                },
                                new PropertyValueDictionary()
                                {
                                    { nameof(PraesensaValueTypes.ConnectedList), new List<string>{"Connected" } },
                                    { "BooleanList", ISystemDevice.EVENT_VALUE_BOOLEAN_VALUES_LIST },
                                    { nameof(PraesensaValueTypes.RelationalOperatorList), new List<string>{ RelationalOperator.Equal.ToString() } }
                                }));
                    // The evac and fault handlers send the EvacAndFaultState name through
                    // e.State.ToString, and that matches the AckOrResetList offered here.
                    returnDescription.Add(new TypeDescription(PraesensaTriggerTypes.AlarmState.ToString(), true,
                                new List<SystemPropertyDescription>
                                {
                                    new SystemPropertyDescription("EventName", false, nameof(PraesensaValueTypes.FaultOrEvacList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                                    new SystemPropertyDescription("EventValue", false, nameof(PraesensaValueTypes.AckOrResetList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                                    new SystemPropertyDescription("RelationalOperator", false, nameof(PraesensaValueTypes.RelationalOperatorList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                                },
                                new PropertyValueDictionary()
                                {
                                    { nameof(PraesensaValueTypes.FaultOrEvacList), new List<string>(Enum.GetNames(typeof(AlarmStateTypes))) },
                                    { nameof(PraesensaValueTypes.AckOrResetList), new List<string>(Enum.GetNames(typeof(PraesensaClient.EvacAndFaultState))) },
                                    { nameof(PraesensaValueTypes.RelationalOperatorList), new List<string>{ RelationalOperator.Equal.ToString(), RelationalOperator.NotEqual.ToString() } }
                                }));
                    // Only contacts that exist at connect time can be chosen as the EventName of
                    // this trigger.
                    if (m_devices[systemName].VirtualInputContacts.Count > 0)
                    {
                        returnDescription.Add(new TypeDescription(PraesensaTriggerTypes.VirtualInputContactActivated.ToString(), true,
                            new List<SystemPropertyDescription>
                            {
                                new SystemPropertyDescription("EventName", false, nameof(PraesensaValueTypes.VirtualInputContactList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                                new SystemPropertyDescription("EventValue", false, "BooleanList", SystemPropertyDescription.SystemPropertyList.One, false, ""),
                                new SystemPropertyDescription("RelationalOperator", false, nameof(PraesensaValueTypes.RelationalOperatorList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                            },
                            new PropertyValueDictionary()
                            {
                                { nameof(PraesensaValueTypes.VirtualInputContactList), SystemProperty.TranslateToInternal(m_devices[systemName].VirtualInputContacts).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                { "BooleanList", ISystemDevice.EVENT_VALUE_BOOLEAN_VALUES_LIST },
                                { nameof(PraesensaValueTypes.RelationalOperatorList), new List<string>{ RelationalOperator.Equal.ToString() } }
                            }));
                    }

                    // Triggers use the Zones list alone, while actions use ZonesAndZoneGroups.
                    // Zone groups therefore cannot be trigger sources, and with no single zones
                    // none of these four triggers is listed.
                    if (m_devices[systemName].Zones.Count > 0)
                    {
                        var bgmChannels = new List<string> { NONE_SELECTED };
                        bgmChannels.AddRange(m_devices[systemName].BgmChannels);
                        returnDescription.Add(new TypeDescription(PraesensaTriggerTypes.BgmRoutingChanged.ToString(), true,
                        new List<SystemPropertyDescription>
                        {
                            new SystemPropertyDescription("EventName", false, nameof(PraesensaValueTypes.ZoneList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                            new SystemPropertyDescription("EventValue", false, nameof(PraesensaValueTypes.BgmChannelList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                            new SystemPropertyDescription("RelationalOperator", false, nameof(PraesensaValueTypes.RelationalOperatorList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                        },
                        new PropertyValueDictionary()
                        {
                            { nameof(PraesensaValueTypes.ZoneList), SystemProperty.TranslateToInternal(m_devices[systemName].Zones).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                            { nameof(PraesensaValueTypes.BgmChannelList), SystemProperty.TranslateToInternal(bgmChannels) },
                            { nameof(PraesensaValueTypes.RelationalOperatorList), new List<string>{ RelationalOperator.Equal.ToString(), RelationalOperator.NotEqual.ToString() } }
                        }));
                        // The BGM volume trigger allows all six comparison operators, so a host
                        // can react, for example, when a zone volume drops below a threshold.
                        returnDescription.Add(new TypeDescription(PraesensaTriggerTypes.BgmVolumeChanged.ToString(), true,
                        new List<SystemPropertyDescription>
                        {
                            new SystemPropertyDescription("EventName", false, nameof(PraesensaValueTypes.ZoneList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                            new SystemPropertyDescription("EventValue", false, SystemPropertyDescription.ValueTypeEnum.ValueInteger, nameof(PraesensaValueTypes.BgmVolumeList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                            new SystemPropertyDescription("RelationalOperator", false, nameof(PraesensaValueTypes.RelationalOperatorList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                        },
                        new PropertyValueDictionary()
                        {
                            { nameof(PraesensaValueTypes.ZoneList), SystemProperty.TranslateToInternal(m_devices[systemName].Zones).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                            { nameof(PraesensaValueTypes.BgmVolumeList), new List<string>{ (-96).ToString(CultureInfo.InvariantCulture), 0.ToString(CultureInfo.InvariantCulture) } },
                            { nameof(PraesensaValueTypes.RelationalOperatorList), new List<string>
                            {
                                RelationalOperator.Equal.ToString(),
                                RelationalOperator.NotEqual.ToString(),
                                RelationalOperator.GreaterThan.ToString(),
                                RelationalOperator.GreaterThanOrEqual.ToString(),
                                RelationalOperator.LessThan.ToString(),
                                RelationalOperator.LessThanOrEqual.ToString()
                            } }
                        }));
                        // ZoneBusy events send e.InUse as "True" or "False", so this trigger
                        // compares against the boolean list with Equal only.
                        returnDescription.Add(new TypeDescription(PraesensaTriggerTypes.ZoneBusy.ToString(), true,
                        new List<SystemPropertyDescription>
                        {
                            new SystemPropertyDescription("EventName", false, nameof(PraesensaValueTypes.ZoneList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                            new SystemPropertyDescription("EventValue", false, "BooleanList", SystemPropertyDescription.SystemPropertyList.One, false, ""),
                            new SystemPropertyDescription("RelationalOperator", false, nameof(PraesensaValueTypes.RelationalOperatorList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                        },
                        new PropertyValueDictionary()
                        {
                            { nameof(PraesensaValueTypes.ZoneList), SystemProperty.TranslateToInternal(m_devices[systemName].Zones).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                            { "BooleanList", ISystemDevice.EVENT_VALUE_BOOLEAN_VALUES_LIST },
                            { nameof(PraesensaValueTypes.RelationalOperatorList), new List<string>{ RelationalOperator.Equal.ToString() } }
                        }));
                        // The ZonePriority value list holds the entries 0 and 255. The handler
                        // sends a priority only while the zone is in use and null otherwise, so an
                        // idle zone produces no number to compare.
                        returnDescription.Add(new TypeDescription(PraesensaTriggerTypes.ZonePriority.ToString(), true,
                        new List<SystemPropertyDescription>
                        {
                            new SystemPropertyDescription("EventName", false, nameof(PraesensaValueTypes.ZoneList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                            new SystemPropertyDescription("EventValue", false, SystemPropertyDescription.ValueTypeEnum.ValueInteger, nameof(PraesensaValueTypes.CallPriorityList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                            new SystemPropertyDescription("RelationalOperator", false, nameof(PraesensaValueTypes.RelationalOperatorList), SystemPropertyDescription.SystemPropertyList.One, false, ""),
                        },
                        new PropertyValueDictionary()
                        {
                            { nameof(PraesensaValueTypes.ZoneList), SystemProperty.TranslateToInternal(m_devices[systemName].Zones).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                            { nameof(PraesensaValueTypes.CallPriorityList), new List<string>{ 0.ToString(CultureInfo.InvariantCulture), 255.ToString(CultureInfo.InvariantCulture) } },
                            { nameof(PraesensaValueTypes.RelationalOperatorList), new List<string>
                            {
                                RelationalOperator.Equal.ToString(),
                                RelationalOperator.NotEqual.ToString(),
                                RelationalOperator.GreaterThan.ToString(),
                                RelationalOperator.GreaterThanOrEqual.ToString(),
                                RelationalOperator.LessThan.ToString(),
                                RelationalOperator.LessThanOrEqual.ToString()
                            } }
                        }));
                    }
                }
            }

            return returnDescription;
        }

        /// <summary>
        /// Initialize the device. Register to device events
        /// </summary>
        /// <param name="logger">logging object</param>
        /// <param name="systemDiscovery">The object that sends alarms regarding system availability</param>
        /// <param name="keyWrapper"><see cref="IKeyWrapper"/> implementation to decrypt/encrypt information with DeviceHub</param>
        public void Initialize(ILogging logger, ISystemDiscovery systemDiscovery, IKeyWrapper keyWrapper)
        {
            // Each dependency is mandatory, and a null one throws before anything is subscribed,
            // so a failed Initialize leaves no discovery handlers attached.
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            m_discovery = systemDiscovery ?? throw new ArgumentNullException(nameof(systemDiscovery));
            m_keyWrapper = keyWrapper ?? throw new ArgumentNullException(nameof(keyWrapper));

            // After these subscriptions, discovery callbacks can arrive on the discovery source's
            // thread at any time. Their handlers take m_locker before touching
            // m_discoveredDevices.
            m_discovery.PraesensaDiscovered += OnPraesensaDiscovered;
            m_discovery.PraesensaLost += OnPraesensaLost;
        }

        /// <summary>
        /// Shutdown operation. Dispose all used devices
        /// </summary>
        public void Shutdown()
        {
            // Shutdown raises no OnSystemDisconnected events, unlike Disconnect. Subscribers learn
            // only that the driver went away.
            lock (m_locker)
            {
                // m_discovery is set to null, so a second Shutdown skips the unsubscribe step.
                if (null != m_discovery)
                {
                    m_discovery.PraesensaDiscovered -= OnPraesensaDiscovered;
                    m_discovery.PraesensaLost -= OnPraesensaLost;
                    m_discovery = null;
                }

                // cleanup praesensa devices
                foreach (var dev in m_devices.Values)
                {
                    // Clients are unsubscribed before their own Shutdown, so they cannot call back
                    // into this instance while it is clearing its collections.
                    dev.BgmRoutingChanged -= OnPraesensaBgmRoutingChanged;
                    dev.BgmVolumeChanged -= OnPraesensaBgmVolumeChanged;
                    dev.ConnectionChanged -= OnPraesensaClientConnectionChanged;
                    dev.EvacStateChanged -= OnPraesensaEvacStateChanged;
                    dev.FaultStateChanged -= OnPraesensaFaultStateChanged;
                    dev.OnCallEndded -= OnPraesensaCallEnded;
                    dev.VirtualInputContactChanged -= OnPraesensaVIContactChanged;
                    dev.ResourceStateChanged -= OnPraesensaResourceStateChanged;

                    // Every client is shut down and disposed while the collection is being
                    // enumerated. The dictionary is cleared only after the loop, because removing
                    // entries during foreach throws InvalidOperationException.
                    dev.Shutdown();
                    dev.Dispose();
                }

                // After this, GetActions and GetTriggers return empty lists until Connect creates
                // clients again.
                m_devices.Clear();
                m_discoveredDevices.Clear();
            }
        }

        /// <summary>
        /// Start actions of the device
        /// </summary>
        /// <param name="systemName">The name of the device</param>
        /// <param name="actionType">The type of the action to execute</param>
        /// <param name="actionName">The name of the action to execute</param>
        /// <param name="properties">The action properties to set before execution</param>
        public void StartAction(string systemName, string actionType, string actionName, ICollection<Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties.SystemProperty> properties)
        {
            // Only a null collection throws. Empty system, type or action names make the call
            // return silently without logging.
            if (null == properties)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            if (!string.IsNullOrEmpty(systemName) && !string.IsNullOrEmpty(actionType) && !string.IsNullOrEmpty(actionName))
            {
                lock (m_locker)
                {
                    // An unknown system is logged as a warning, while a known but disconnected one
                    // is logged only at debug level.
                    if (m_devices.ContainsKey(systemName))
                    {
                        // execute action only if the system is connected
                        if (m_devices[systemName].Connected)
                        {
                            // The type string must match a PraesensaActionTypes name exactly. A
                            // name not listed there, such as a trigger name, ends up in the
                            // "unkown" warning below.
                            if (Enum.TryParse(actionType, out PraesensaActionTypes actionTypeEnum))
                            {
                                // Stoppability is decided once, before the switch. For example, a
                                // Call whose ActionIsStoppable is "False" is never recorded, while
                                // a LiveSpeechCall is always recorded when it starts successfully.
                                bool isStoppable = IsActionStoppable(properties) || (PraesensaActionTypes.LiveSpeechCall == actionTypeEnum); // LiveSpeech action has no stoppable flag in property list, so use this short cut here
                                switch (actionTypeEnum)
                                {
                                    // Call and LiveSpeechCall share one parser. What separates
                                    // them is which properties arrive, namely Messages or
                                    // AudioInput, and which stop method StopAction picks later.
                                    case PraesensaActionTypes.Call:
                                    case PraesensaActionTypes.LiveSpeechCall:
                                        {
                                            // fetch all parameters for call
                                            string startChimeName = string.Empty;
                                            string endChimeName = string.Empty;
                                            string audioInputName = string.Empty;
                                            // These defaults apply when a property is missing:
                                            // priority 100, attenuation 0 and no chimes. A call
                                            // without CallPriority therefore runs at priority 100.
                                            uint priority = 100;
                                            uint attenuation = 0;
                                            IReadOnlyList<string> messages = null;
                                            IReadOnlyList<string> zoneNames = null;
                                            // Any integer parse failure sets callParamError. In
                                            // that case the call is not started and
                                            // m_activeActions is left exactly as it was.
                                            bool callParamError = false;
                                            bool isParamSet = true;

                                            // parse and build call object
                                            if (null != properties)
                                            {
                                                foreach (var prop in properties)
                                                {
                                                    // Properties with no values, empty names or names
                                                    // outside ActionCallPropertyTypes are skipped
                                                    // without a warning. The default branch only logs
                                                    // recognized members that this switch does not
                                                    // handle, such as Volume or BgmChannel.
                                                    if (!string.IsNullOrEmpty(prop.Name) && (null != prop.Values) && (prop.Values.Count > 0) && Enum.TryParse(prop.Name, out ActionCallPropertyTypes propType))
                                                    {
                                                        switch (propType)
                                                        {
                                                            case ActionCallPropertyTypes.StartChime:
                                                                // Single-valued entries use prop.Value, while
                                                                // Messages and Zones convert their whole Values list
                                                                // into read-only lists for the client.
                                                                startChimeName = SystemProperty.TranslateToExternal(prop.Value);
                                                                break;
                                                            case ActionCallPropertyTypes.EndChime:
                                                                endChimeName = SystemProperty.TranslateToExternal(prop.Value);
                                                                break;
                                                            case ActionCallPropertyTypes.Messages:
                                                                messages = new ReadOnlyCollection<string>(SystemProperty.TranslateToExternal(prop.Values));
                                                                break;
                                                            case ActionCallPropertyTypes.AudioInput:
                                                                audioInputName = SystemProperty.TranslateToExternal(prop.Value);
                                                                break;
                                                            case ActionCallPropertyTypes.Zones:
                                                                zoneNames = new ReadOnlyCollection<string>(SystemProperty.TranslateToExternal(prop.Values));
                                                                break;
                                                            // uint.TryParse sets priority to 0 on failure. The
                                                            // error flag then keeps that value from being used.
                                                            // A negative text such as "-1" also fails to parse
                                                            // and aborts the call.
                                                            case ActionCallPropertyTypes.CallPriority:
                                                                if (!uint.TryParse(prop.Value, out priority))
                                                                {
                                                                    callParamError = true;
                                                                }
                                                                break;
                                                            case ActionCallPropertyTypes.Attenuation:
                                                                if (!uint.TryParse(prop.Value, out attenuation))
                                                                {
                                                                    callParamError = true;
                                                                }
                                                                break;
                                                            // Priority is an alias of CallPriority. If both are
                                                            // present, the later property in the collection
                                                            // determines the priority.
                                                            case ActionCallPropertyTypes.Priority:
                                                                if (!uint.TryParse(prop.Value, out priority))
                                                                {
                                                                    callParamError = true;
                                                                }
                                                                break;
                                                            default:
                                                                m_logger?.LogWarning("Call property \"{0}\" unknown", propType);
                                                                break;
                                                        }
                                                    }
                                                }
                                            }

                                            // isParamSet is initialized to true and is not changed
                                            // in this block, so only callParamError decides
                                            // whether a call is attempted.
                                            if (!callParamError && isParamSet)
                                            {
                                                // start the call
                                                uint eventId = uint.MaxValue;

                                                // a call needs at least one zone and either messages or liveaudio
                                                if (((null != messages && messages.Count > 0) ||
                                                    !string.IsNullOrWhiteSpace(audioInputName)) &&
                                                    null != zoneNames && zoneNames.Count > 0)
                                                {
                                                    // uint.MaxValue serves as the "no call" marker
                                                    // throughout this block. A call needs at least one
                                                    // zone and either at least one message or a
                                                    // non-blank audio input. For example, zones plus
                                                    // only a start chime do not qualify.
                                                    eventId = m_devices[systemName].CreateCall(zoneNames, messages, startChimeName, endChimeName, priority, attenuation, audioInputName);
                                                    // A call that was created but failed to start is
                                                    // treated the same as one that failed to be created,
                                                    // so it is never recorded as active.
                                                    if (uint.MaxValue != eventId && !m_devices[systemName].StartCreatedCall(eventId))
                                                    {
                                                        eventId = uint.MaxValue;
                                                    }
                                                }
                                                else
                                                {
                                                    m_logger?.LogWarning("Invalid callproperties. Need at least one zone and either messages or live speech");
                                                }

                                                // On success, stoppable calls are stored under the
                                                // action name. A restarted action keeps its entry
                                                // and only has its CallId replaced with the new id.
                                                if (uint.MaxValue != eventId)
                                                {
                                                    // store callid if action is stoppable
                                                    if (isStoppable)
                                                    {
                                                        if (false == m_activeActions.ContainsKey(actionName))
                                                        {
                                                            m_activeActions.Add(actionName, new PraesensaCall(systemName, eventId));
                                                        }
                                                        else
                                                        {
                                                            (m_activeActions[actionName] as PraesensaCall).CallId = eventId;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // event start failed!
                                                    if (m_activeActions.ContainsKey(actionName))
                                                    {
                                                        // When a call fails to start, any entry left under
                                                        // this action name is dropped, so a later StopAction
                                                        // does not act on an id from an earlier run.
                                                        m_activeActions.Remove(actionName);
                                                    }
                                                }
                                            }
                                        }

                                        break;

                                    case PraesensaActionTypes.VirtualInputContact:
                                        string contactName = null;
                                        bool error = false;
                                        // Deactivate is the default, so a VirtualInputContact
                                        // action without a valid Action property deactivates the
                                        // contact.
                                        ActionVirtualInputContactActionProperty contactState = ActionVirtualInputContactActionProperty.Deactivate;
                                        foreach (var prop in properties)
                                        {
                                            // Only ContactName and Action are recognized. A Value
                                            // that fails to parse, such as "activate" in lower
                                            // case, sets error and cancels the whole action.
                                            if (!string.IsNullOrEmpty(prop.Name) && (null != prop.Values) && (0 < prop.Values.Count) && Enum.TryParse(prop.Name, out ActionVirtualInputContactPropertyTypes propType))
                                            {
                                                switch (propType)
                                                {
                                                    case ActionVirtualInputContactPropertyTypes.ContactName:
                                                        contactName = SystemProperty.TranslateToExternal(prop.Value);
                                                        break;
                                                    case ActionVirtualInputContactPropertyTypes.Action:
                                                        if (!Enum.TryParse(prop.Value, out contactState))
                                                        {
                                                            error = true;
                                                        }
                                                        break;
                                                    default:
                                                        m_logger?.LogWarning("Call property \"{0}\" unknown", propType);
                                                        break;
                                                }
                                            }
                                        }

                                        // Nothing is sent to the device unless a contact name was
                                        // supplied and the Action value parsed.
                                        if (!error && !string.IsNullOrEmpty(contactName))
                                        {
                                            var success = false;

                                            // The requested state selects the client call. A
                                            // failure is logged, but it does not throw.
                                            if (ActionVirtualInputContactActionProperty.Activate == contactState)
                                            {
                                                success = m_devices[systemName].ActivateVirtualInputContact(contactName);
                                            }
                                            else
                                            {
                                                success = m_devices[systemName].DeactivateVirtualInputContact(contactName);
                                            }

                                            if (!success)
                                            {
                                                m_logger?.LogWarning("Failed to start action = \"{0}\", VIName = \"{1}\"", actionName, contactName);
                                            }

                                            if (isStoppable && success)
                                            {
                                                // StopValue records what StopAction must do to undo
                                                // this action. It is true after a deactivation, so
                                                // stopping reactivates the contact, and false after
                                                // an activation, so stopping deactivates it. The
                                                // indexer overwrites any earlier entry for the name.
                                                m_activeActions[actionName] = new PraesensaVirtualInputContact(systemName, contactName, ActionVirtualInputContactActionProperty.Deactivate == contactState);
                                            }
                                        }
                                        break;
                                    // The volume step actions act only when a Zones property with
                                    // values is present. Otherwise they are skipped without
                                    // logging, and they are never stored in m_activeActions.
                                    case PraesensaActionTypes.DecrementBgmVolume:
                                        {
                                            SystemProperty zoneProp = SystemProperty.GetProperty(properties, nameof(ActionCallPropertyTypes.Zones));
                                            if ((null != zoneProp) && (null != zoneProp.Values) && (zoneProp.Values.Count > 0))
                                            {
                                                m_devices[systemName].DecrementBgmVolume(SystemProperty.TranslateToExternal(zoneProp.Values).ToList());
                                            }
                                        }
                                        break;
                                    case PraesensaActionTypes.IncrementBgmVolume:
                                        {
                                            SystemProperty zoneProp = SystemProperty.GetProperty(properties, nameof(ActionCallPropertyTypes.Zones));
                                            if ((null != zoneProp) && (null != zoneProp.Values) && (zoneProp.Values.Count > 0))
                                            {
                                                m_devices[systemName].IncrementBgmVolume(SystemProperty.TranslateToExternal(zoneProp.Values).ToList());
                                            }
                                        }
                                        break;
                                    // SetBgmVolume needs both a Volume that parses as an int and a
                                    // non-empty Zones property. If either is missing, it is
                                    // skipped silently.
                                    case PraesensaActionTypes.SetBgmVolume:
                                        {
                                            bool paramError = false;
                                            IList<string> zoneList = null;
                                            int volume = 0;
                                            SystemProperty zoneProp = SystemProperty.GetProperty(properties, nameof(ActionCallPropertyTypes.Zones));
                                            if ((null != zoneProp) && (null != zoneProp.Values) && (zoneProp.Values.Count > 0))
                                            {
                                                zoneList = SystemProperty.TranslateToExternal(zoneProp.Values).ToList();
                                            }

                                            // A missing Volume property and an unparseable value
                                            // such as "loud" both set paramError, so SetBgmVolume
                                            // is never sent with the default of 0.
                                            SystemProperty volumeProp = SystemProperty.GetProperty(properties, nameof(ActionCallPropertyTypes.Volume));
                                            if ((null != volumeProp) && (null != volumeProp.Value))
                                            {
                                                if (!int.TryParse(volumeProp.Value, out volume))
                                                {
                                                    paramError = true;
                                                }
                                            }
                                            else
                                            {
                                                paramError = true;
                                            }

                                            // For example, Volume "-20" with zones A and B calls
                                            // SetBgmVolume(-20, [A, B]) and logs "A,B" at debug
                                            // level.
                                            if (!paramError && null != zoneList)
                                            {
                                                m_logger?.LogDebug("\"{0}\": SetBgmVolume in zones \"{1}\" to \"{2}\"", systemName, string.Join(",", zoneList.ToArray()), volume);
                                                m_devices[systemName].SetBgmVolume(volume, zoneList);
                                            }
                                        }
                                        break;
                                    // AddBgmZones requires a non-empty channel and at least one
                                    // zone. A routing that the client accepts is recorded only
                                    // when the action is stoppable.
                                    case PraesensaActionTypes.AddBgmZones:
                                        {
                                            IList<string> zoneList = null;
                                            string bgm = null;

                                            // Here the channel text is taken from bgmProp.Value as
                                            // given, while the zones pass through
                                            // TranslateToExternal.
                                            SystemProperty bgmProp = SystemProperty.GetProperty(properties, nameof(ActionCallPropertyTypes.BgmChannel));
                                            if (null != bgmProp)
                                            {
                                                bgm = bgmProp.Value;
                                            }

                                            SystemProperty zoneProp = SystemProperty.GetProperty(properties, nameof(ActionCallPropertyTypes.Zones));
                                            if ((null != zoneProp) && (null != zoneProp.Values) && (zoneProp.Values.Count > 0))
                                            {
                                                zoneList = SystemProperty.TranslateToExternal(zoneProp.Values).ToList();
                                            }

                                            if (!string.IsNullOrEmpty(bgm) && null != zoneList && zoneList.Count > 0)
                                            {
                                                m_logger?.LogDebug("\"{0}\": AddBgmZones \"{1}\" to channel \"{2}\"", systemName, string.Join(",", zoneList.ToArray()), bgm);
                                                // The recorded entry has AddToStop set to false, so
                                                // StopAction removes the same zones from the same
                                                // channel again.
                                                if (m_devices[systemName].AddBgmRouting(bgm, zoneList) && isStoppable)
                                                {
                                                    m_activeActions[actionName] = new PraesensaAddRemoveBgmZones(systemName, bgm, zoneList, false);
                                                }
                                            }
                                        }
                                        break;
                                    case PraesensaActionTypes.RemoveBgmZones:
                                        {
                                            IList<string> zoneList = null;
                                            string bgm = null;

                                            // RemoveBgmZones runs TranslateToExternal on the
                                            // channel name before using it.
                                            SystemProperty bgmProp = SystemProperty.GetProperty(properties, nameof(ActionCallPropertyTypes.BgmChannel));
                                            if (null != bgmProp)
                                            {
                                                bgm = SystemProperty.TranslateToExternal(bgmProp.Value);
                                            }

                                            SystemProperty zoneProp = SystemProperty.GetProperty(properties, nameof(ActionCallPropertyTypes.Zones));
                                            if ((null != zoneProp) && (null != zoneProp.Values) && (zoneProp.Values.Count > 0))
                                            {
                                                zoneList = SystemProperty.TranslateToExternal(zoneProp.Values).ToList();
                                            }

                                            if (!string.IsNullOrEmpty(bgm) && null != zoneList && zoneList.Count > 0)
                                            {
                                                m_logger?.LogDebug("\"{0}\": RemoveBgmZones \"{1}\" from channel \"{2}\"", systemName, string.Join(",", zoneList.ToArray()), bgm);
                                                if (m_devices[systemName].RemoveBgmRouting(bgm, zoneList) && isStoppable)
                                                {
                                                    // AddToStop set to true makes StopAction add the
                                                    // removed zones back to the channel.
                                                    m_activeActions[actionName] = new PraesensaAddRemoveBgmZones(systemName, bgm, zoneList, true);
                                                }
                                            }
                                        }
                                        break;
                                    // ReportFault hands the text to the client and receives an
                                    // event id back. The id is the only handle that StopAction has
                                    // for resolving that fault later.
                                    case PraesensaActionTypes.ReportFault:
                                        {
                                            // A missing FaultText yields the empty default, which
                                            // is then rejected as blank together with
                                            // whitespace-only text.
                                            string faultName = SystemProperty.GetPropertyString(properties, nameof(ActionReportFaultPropertyTypes.FaultText), string.Empty);
                                            if (!string.IsNullOrWhiteSpace(faultName))
                                            {
                                                // The id is recorded only when the report succeeded
                                                // and the action is stoppable. With the default
                                                // ActionIsStoppable of True from GetActions,
                                                // StopAction then resolves the fault.
                                                if (m_devices[systemName].ReportFault(faultName, out uint id))
                                                {
                                                    if (isStoppable)
                                                    {
                                                        m_activeActions[actionName] = new PraesensaEventId(systemName, id);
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
                                        }

                                        break;
                                    // This branch is reached only by parsed members that have no
                                    // case here. The "unkown" warning below covers strings that do
                                    // not parse at all.
                                    default:
                                        m_logger?.LogWarning("Action type \"{0}\" unknown", actionType);
                                        break;
                                }
                            }
                            else
                            {
                                m_logger?.LogWarning("Action type \"{0}\" unkown", actionType);
                                // unknown type
                            }
                        }
                        else
                        {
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
        /// Stop the action depending on device specific logic
        /// </summary>
        /// <param name="systemName">The name of the device</param>
        /// <param name="actionType">The type of the action to execute</param>
        /// <param name="actionName">The name of the action to execute</param>
        public void StopAction(string systemName, string actionType, string actionName)
        {
            // StopAction does nothing unless the system is still known and the action name was
            // recorded by StartAction or left in place by a handler.
            lock (m_locker)
            {
                // Actions that were never recorded, such as the BGM volume steps or non-stoppable
                // calls, fall out here without any log message.
                if (m_devices.ContainsKey(systemName) && m_activeActions.ContainsKey(actionName))
                {
                    bool success = false;

                    // When the action type does not parse, no stop is attempted. The entry is
                    // still removed below and logged as a failed stop.
                    if (Enum.TryParse(actionType, out PraesensaActionTypes actionTypeEnum))
                    {
                        switch (actionTypeEnum)
                        {
                            // A message call is ended with AbortCall, while a live speech call
                            // uses StopCall further down. A Call record whose value is not a
                            // PraesensaCall is logged and counts as a failure.
                            case PraesensaActionTypes.Call:
                                var call = m_activeActions[actionName] as PraesensaCall;
                                if (null != call)
                                {
                                    success = m_devices[systemName].AbortCall(call.CallId);
                                }
                                else
                                {
                                    m_logger?.LogError("Expected type PraesensaCall for action {0} but it is not....", actionName);
                                }
                                break;
                            // The same PraesensaCall record is used, but live speech is stopped
                            // through StopCall.
                            case PraesensaActionTypes.LiveSpeechCall:
                                call = m_activeActions[actionName] as PraesensaCall;
                                if (null != call)
                                {
                                    success = m_devices[systemName].StopCall(call.CallId);
                                }
                                else
                                {
                                    m_logger?.LogError("Expected type PraesensaCall for action {0} but it is not....", actionName);
                                }
                                break;
                            // The stored StopValue inverts the original request. For example, an
                            // action that activated contact "X" is stopped by deactivating "X".
                            case PraesensaActionTypes.VirtualInputContact:
                                var vi = m_activeActions[actionName] as PraesensaVirtualInputContact;
                                if (null != vi)
                                {
                                    if (vi.StopValue)
                                    {
                                        success = m_devices[systemName].ActivateVirtualInputContact(vi.VirtualInputContactName);
                                    }
                                    else
                                    {
                                        success = m_devices[systemName].DeactivateVirtualInputContact(vi.VirtualInputContactName);
                                    }
                                }
                                else
                                {
                                    m_logger?.LogError("Expected type PraesensaVirtualInputContact for action {0} but it is not....", actionName);
                                }
                                break;
                            // Both BGM routing actions share one record type. AddToStop decides
                            // whether stopping re-adds the stored zones or removes them.
                            case PraesensaActionTypes.AddBgmZones:
                            case PraesensaActionTypes.RemoveBgmZones:
                                var bgm = m_activeActions[actionName] as PraesensaAddRemoveBgmZones;
                                if (null != bgm)
                                {
                                    if (bgm.AddToStop)
                                    {
                                        success = m_devices[systemName].AddBgmRouting(bgm.BgmChannel, bgm.Zones);
                                    }
                                    else
                                    {
                                        success = m_devices[systemName].RemoveBgmRouting(bgm.BgmChannel, bgm.Zones);
                                    }
                                }
                                else
                                {
                                    m_logger?.LogError("Expected type PraesensaAddRemoveBgmZones for action {0} but it is not....", actionName);
                                }
                                break;
                            // A reported fault is stopped by resolving it with the event id that
                            // ReportFault returned.
                            case PraesensaActionTypes.ReportFault:
                                var evId = m_activeActions[actionName] as PraesensaEventId;
                                if (null != evId)
                                {
                                    success = m_devices[systemName].ResolveFault(evId.EventId);
                                }
                                else
                                {
                                    m_logger?.LogError("Expected type PraesensaEventId for action {0} but it is not....", actionName);
                                }
                                break;
                            default:
                                m_logger?.LogError("Cannot stop actionType=\"{0}\" (not supported), actionName=\"{1}\"", actionTypeEnum, actionName);
                                break;
                        }
                    }

                    // The entry is removed whether or not the stop succeeded, so a failed stop
                    // cannot be retried through StopAction.
                    m_activeActions.Remove(actionName);

                    // success starts false, so an unparseable type, a record of the wrong type or
                    // a device call that returns false all end in this error log.
                    if (!success)
                    {
                        m_logger?.LogError("Failed to stop action. Systemname=\"{0}\", ActionType=\"{1}\", ActionName=\"{2}\"", systemName, actionType, actionName);
                    }
                }
            }
        }

        #region Private methods

        /// <summary>
        /// Discovery notifications are cached by UniqueId. OnSystemDiscovered is raised only for a
        /// new device or when the cached arguments no longer equal the new ones, so repeated
        /// identical announcements stay silent.
        /// </summary>
        private void OnPraesensaDiscovered(object sender, PraesensaDiscoverdEventArgs e)
        {
            bool changed = false;
            lock (m_locker)
            {
                // A new id is stored first. The equality check below then compares the stored
                // arguments with the incoming ones, as it would for an id that was already known.
                if (false == m_discoveredDevices.ContainsKey(e.UniqueId))
                {
                    m_discoveredDevices.Add(e.UniqueId, e);
                    changed = true;
                    m_logger?.LogInfo("OnPraesensaDiscovered new device id=\"{0}\" ip=\"{1}\" dn=\"{2}\"", e.UniqueId, e.IpAddress, e.DisplayName);
                }

                // A known id whose arguments differ, for example a new IP address, replaces the
                // cached entry and is announced again.
                if (false == m_discoveredDevices[e.UniqueId].Equals(e))
                {
                    m_discoveredDevices[e.UniqueId] = e;
                    changed = true;
                    m_logger?.LogInfo("OnPraesensaDiscovered changed device id=\"{0}\" ip=\"{1}\" dn=\"{2}\"", e.UniqueId, e.IpAddress, e.DisplayName);
                }
            }

            // The event is raised after the lock is released, so subscribers do not run while
            // m_locker is held.
            if (changed)
            {
                // The display name is used as both name arguments. The properties prefill only
                // HostOrIp, leave the credentials and Secure empty, and set Connect to False, so a
                // discovered system stays unconnected until the host fills in the rest.
                OnSystemDiscovered?.Invoke(this, new SystemDiscoveredEventArgs(m_systemTypeName,
                                                                               e.DisplayName,
                                                                               e.DisplayName,
                                                                               e.IpAddress,
                                                                               new List<SystemProperty>
                                                                               {
                                                                                    new SystemProperty("HostOrIp", e.IpAddress, true),
                                                                                    new SystemProperty("UserName", string.Empty, false),
                                                                                    new SystemProperty("Password", string.Empty, false),
                                                                                    new SystemProperty("Secure", string.Empty, false),
                                                                                    new SystemProperty("Connect", false.ToString(), false),
                                                                               }));
            }
        }

        /// <summary>
        /// Removal is keyed by e.Identification and does nothing for an unknown id.
        /// </summary>
        private void OnPraesensaLost(object sender, LostDeviceEventArgs e)
        {
            lock (m_locker)
            {
                if (m_discoveredDevices.ContainsKey(e.Identification))
                {
                    m_discoveredDevices.Remove(e.Identification);
                }
            }

            // OnSystemLost is raised even for ids that were never cached. The identification fills
            // all three name fields, and no properties are passed.
            OnSystemLost?.Invoke(this, new SystemDiscoveredEventArgs(m_systemTypeName, e.Identification, e.Identification, e.Identification, null));
        }

        /// <summary>
        /// This handler serves both the client ConnectionChanged event and Disconnect, which calls
        /// it directly while holding m_locker.
        /// </summary>
        private void OnPraesensaClientConnectionChanged(object sender, ConnectionStateChanged e)
        {
            try
            {
                // On connect, GetActions and GetTriggers are evaluated at once, so the host
                // receives the inventory the client reports at this moment.
                if (e.Connected)
                {
                    OnSystemConnected?.Invoke(this, new SystemConnectedEventArgs(m_systemTypeName, e.DeviceName, GetActions(e.DeviceName), GetTriggers(e.DeviceName)));
                }
                else
                {
                    // On disconnect, every active action of this device is dropped before
                    // subscribers hear about it, so a later StopAction for these names does
                    // nothing.
                    lock (m_locker)
                    {
                        // remove running actions of this systems
                        List<string> actionNamesToRemove = new List<string>();
                        // Keys are collected first and removed afterwards, because removing from a
                        // Dictionary while enumerating it throws InvalidOperationException.
                        foreach (var act in m_activeActions)
                        {
                            if (act.Value.DeviceName == e.DeviceName)
                            {
                                actionNamesToRemove.Add(act.Key);
                            }
                        }

                        foreach (var name in actionNamesToRemove)
                        {
                            m_activeActions.Remove(name);
                        }
                    }

                    OnSystemDisconnected?.Invoke(this, new SystemDisconnectedEventArgs(m_systemTypeName, e.DeviceName));
                }
            }
            catch (Exception ex)
            {
                // Exceptions from subscribers or lookups are logged as fatal and rethrown to the
                // caller that raised the client event. The same pattern repeats in every handler
                // below.
                m_logger?.LogFatal("S2SPraesensa.OnPraesensaClientConnectionChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Each contact change becomes a VirtualInputContactActivated event, with the contact name
        /// as EventName and "True" or "False" as value, matching the boolean list in GetTriggers.
        /// </summary>
        private void OnPraesensaVIContactChanged(object sender, VirtualInputContactChangedEventArgs e)
        {
            try
            {
                OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.DeviceName, e.ConnectName, PraesensaTriggerTypes.VirtualInputContactActivated.ToString(), e.VirtualInputContactName, e.Activated.ToString()));
            }
            catch (Exception ex)
            {
                m_logger?.LogFatal("S2SPraesensa.OnPraesensaVIContactChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Report zone state changes (busy and priority) for each routed zone.
        /// </summary>
        private void OnPraesensaResourceStateChanged(object sender, ResourceStateChangedEventArgs e)
        {
            // One resource change fans out to two events per routed zone. For example, InUse true
            // with Priority 200 over zones A and B produces ZoneBusy "True" and ZonePriority "200"
            // for each of the two zones.
            try
            {
                foreach (var routing in e.Routing)
                {
                    // inform client about zone priority change
                    OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.DeviceName, e.ConnectName, PraesensaTriggerTypes.ZoneBusy.ToString(), routing, e.InUse.ToString()));
                    // An idle zone reports a null priority instead of a number, so ZonePriority
                    // triggers get no value to compare once the zone is released.
                    OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.DeviceName, e.ConnectName, PraesensaTriggerTypes.ZonePriority.ToString(), routing, e.InUse ? e.Priority.ToString(CultureInfo.InvariantCulture) : null));
                }
            }
            catch (Exception ex)
            {
                m_logger?.LogFatal("S2SPraesensa.OnPraesensaResourceStateChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// A call that ends on the device is removed from m_activeActions, so a later StopAction
        /// for that action name does nothing.
        /// </summary>
        private void OnPraesensaCallEnded(object sender, CallEndedEventArgs e)
        {
            try
            {
                // FindCallName and the removal below each take m_locker separately. The name is
                // checked again under the lock before it is removed.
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
                m_logger?.LogFatal("S2SPraesensa.OnPraesensaCallEnded unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Evac and fault changes share the AlarmState trigger. Only the EventName, Evac or Fault,
        /// tells the two apart, and the state name is passed as the value.
        /// </summary>
        private void OnPraesensaEvacStateChanged(object sender, AlarmStateChangedEventArgs e)
        {
            try
            {
                OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.DeviceName, e.ConnectName, PraesensaTriggerTypes.AlarmState.ToString(), AlarmStateTypes.Evac.ToString(), e.State.ToString()));
            }
            catch (Exception ex)
            {
                m_logger?.LogFatal("S2SPraesensa.OnPraesensaEvacStateChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        private void OnPraesensaFaultStateChanged(object sender, AlarmStateChangedEventArgs e)
        {
            try
            {
                OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.DeviceName, e.ConnectName, PraesensaTriggerTypes.AlarmState.ToString(), AlarmStateTypes.Fault.ToString(), e.State.ToString()));
            }
            catch (Exception ex)
            {
                m_logger?.LogFatal("S2SPraesensa.OnPraesensaFaultStateChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// The volume is formatted with the invariant culture, so numeric comparisons against the
        /// BgmVolumeList entries of GetTriggers see, for example, "-20" and not a localized form.
        /// </summary>
        private void OnPraesensaBgmVolumeChanged(object sender, BgmVolumeChangedEventArgs e)
        {
            try
            {
                OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.DeviceName, e.ConnectName, PraesensaTriggerTypes.BgmVolumeChanged.ToString(), e.ZoneName, e.Volume.ToString(CultureInfo.InvariantCulture)));
            }
            catch (Exception ex)
            {
                m_logger?.LogFatal("S2SPraesensa.OnPraesensaBgmVolumeChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// One routing change can cover several zones, and each non-blank zone gets its own
        /// BgmRoutingChanged event.
        /// </summary>
        private void OnPraesensaBgmRoutingChanged(object sender, BgmRoutingChangedEventArgs e)
        {
            try
            {
                foreach (var routing in e.Routing)
                {
                    // empty is not allowed
                    if (!string.IsNullOrWhiteSpace(routing))
                    {
                        OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.DeviceName, e.ConnectName, PraesensaTriggerTypes.BgmRoutingChanged.ToString(), routing, e.Added ? e.Channel : NONE_SELECTED));
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger?.LogFatal("S2SPraesensa.OnPraesensaBgmRoutingChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Lookup the name of the call for a device and a callid
        /// </summary>
        /// <param name="deviceName">The device to search</param>
        /// <param name="callId">the call to search</param>
        /// <returns>the call name if found, empty otherwise</returns>
        private string FindCallName(string deviceName, uint callId)
        {
            // An empty string is returned when no match is found, and OnPraesensaCallEnded treats
            // that as nothing to remove.
            string name = string.Empty;
            lock (m_locker)
            {
                foreach (var act in m_activeActions)
                {
                    // Only PraesensaCall records of the same device are compared by CallId. The
                    // loop does not stop at a match, so if several names hold the same id, the
                    // last one enumerated is returned.
                    if (act.Value.DeviceName == deviceName && (act.Value as PraesensaCall is PraesensaCall) && (act.Value as PraesensaCall).CallId == callId)
                    {
                        name = act.Key;
                    }
                }
            }

            return name;
        }

        /// <summary>
        /// Find out, whether a given action is stoppable.
        /// </summary>
        /// <param name="properties">Properties to search</param>
        /// <returns>True if action is stoppable. False if not or no stoppable property available</returns>
        private static bool IsActionStoppable(ICollection<SystemProperty> properties)
        {
            // A missing ActionIsStoppable property, or one that does not parse, means not
            // stoppable.
            bool result = false;
            if (properties != null)
            {
                // The property name is matched as the literal text used in the descriptions built
                // by GetActions.
                var stpProp = SystemProperty.GetProperty(properties, "ActionIsStoppable");
                if (null != stpProp)
                {
                    // bool.TryParse ignores case and surrounding whitespace, so "True", "true" and
                    // " false " all parse. A failed parse already sets result to false, and the
                    // explicit assignment repeats that.
                    if (!bool.TryParse(stpProp.Value, out result))
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        #endregion

        #region Helper Classes

        /// <summary>
        /// Provide access to device connection properties as typed values
        /// </summary>
        private class DeviceConnectionProperties
        {
            /// <summary>
            /// Test wether error occured while reading data
            /// </summary>
            public bool Error
            {
                get
                {
                    return m_bError;
                }

                set
                {
                    m_bError = value;
                }
            }

            /// <summary>
            /// Get and sets the device host address
            /// </summary>
            public string HostOrIp
            {
                get
                {
                    return m_hostorip;
                }

                set
                {
                    m_hostorip = value;
                }
            }

            /// <summary>
            /// Get and sets the device username
            /// </summary>
            public string Username
            {
                get
                {
                    return m_username;
                }

                set
                {
                    m_username = value;
                }
            }

            /// <summary>
            /// Get and sets the device password
            /// </summary>
            public string Password
            {
                get
                {
                    return m_password;
                }

                set
                {
                    m_password = value;
                }
            }

            /// <summary>
            /// Get and sets the device secure flag
            /// </summary>
            public bool Secure
            {
                get
                {
                    return m_bSecure;
                }

                set
                {
                    m_bSecure = value;
                }
            }

            /// <summary>
            /// Get and sets the device connection flag
            /// </summary>
            public bool Connect
            {
                get
                {
                    return m_bConnect;
                }

                set
                {
                    m_bConnect = value;
                }
            }

            /// <summary>
            /// Parse typed device connection properties from untyped generic description
            /// </summary>
            /// <param name="connectionProperties">Untyped generic properties</param>
            /// <returns>typed device configuration or error flag</returns>
            public static DeviceConnectionProperties Parse(ICollection<SystemProperty> connectionProperties)
            {
                // The result is null only when the input is null. Otherwise an object is always
                // returned, and callers must check Error before using it.
                DeviceConnectionProperties result = null;
                if (null != connectionProperties)
                {
                    // Defaults apply to properties that are absent: empty host, user and password,
                    // Secure true and Connect true. A set without a Connect entry therefore means
                    // "connect".
                    result = new DeviceConnectionProperties();
                    foreach (var prop in connectionProperties)
                    {
                        // Unknown names, such as properties of another driver, are skipped without
                        // setting Error.
                        if (Enum.TryParse(prop.Name, out PraesensaConnectionPropertyTypes propEnum))
                        {
                            switch (propEnum)
                            {
                                case PraesensaConnectionPropertyTypes.HostOrIp:
                                    // The text fields need exactly one value. Zero or two values
                                    // set Error, and Error is never cleared, although the
                                    // remaining properties are still parsed.
                                    if (1 == prop.Values.Count)
                                    {
                                        result.HostOrIp = prop.Values[0];
                                    }
                                    else
                                    {
                                        result.Error = true;
                                    }
                                    break;

                                case PraesensaConnectionPropertyTypes.Password:
                                    if (1 == prop.Values.Count)
                                    {
                                        result.Password = prop.Values[0];
                                    }
                                    else
                                    {
                                        result.Error = true;
                                    }
                                    break;

                                case PraesensaConnectionPropertyTypes.UserName:
                                    if (1 == prop.Values.Count)
                                    {
                                        result.Username = prop.Values[0];
                                    }
                                    else
                                    {
                                        result.Error = true;
                                    }
                                    break;

                                case PraesensaConnectionPropertyTypes.Secure:
                                    // Secure is read through prop.Value and not through the Values
                                    // list. A null value, such as the empty Secure entry from
                                    // discovery if Value yields null for it, counts as an error.
                                    if (null != prop.Value)
                                    {
                                        // bool.TryParse overwrites the initial true. A parse
                                        // failure only sets Error and keeps the default Secure of
                                        // true.
                                        bool secure = true;
                                        if (!bool.TryParse(prop.Value, out secure))
                                        {
                                            result.Error = true;
                                        }
                                        else
                                        {
                                            result.Secure = secure;
                                        }
                                    }
                                    else
                                    {
                                        result.Error = true;
                                    }
                                    break;

                                case PraesensaConnectionPropertyTypes.Connect:
                                    {
                                        // Connect is the one field where no value is valid: an
                                        // empty list means false, so Connect disconnects; one
                                        // value must parse as a bool; more values set Error.
                                        if (0 == prop.Values.Count)
                                        {
                                            result.Connect = false;
                                        }
                                        else if (1 == prop.Values.Count)
                                        {
                                            bool connect;
                                            if (!bool.TryParse(prop.Values[0], out connect))
                                            {
                                                result.Error = true;
                                            }
                                            else
                                            {
                                                result.Connect = connect;
                                            }
                                        }
                                        else
                                        {
                                            result.Error = true;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Backbuffer for Error flag
            /// </summary>
            private bool m_bError;

            /// <summary>
            /// Backbuffer for HostOrIp
            /// </summary>
            private string m_hostorip = string.Empty;

            /// <summary>
            /// Backbuffer for Username
            /// </summary>
            private string m_username = string.Empty;

            /// <summary>
            /// Backbuffer for Password
            /// </summary>
            private string m_password = string.Empty;

            /// <summary>
            /// Backbuffer for Secure flag
            /// </summary>
            private bool m_bSecure = true;

            /// <summary>
            /// Backbuffer for Connection flag
            /// </summary>
            private bool m_bConnect = true;

            /// <summary>
            /// The private constructor leaves Parse as the only way to create an instance, so every
            /// instance starts from the field defaults above.
            /// </summary>
            private DeviceConnectionProperties() {
            }
        }
        #endregion

        #region Member variables

        /// <summary>
        /// Backbuffer for m_systemTypeName
        /// </summary>
        private readonly string m_systemTypeName;
        /// <summary>
        /// NONE_SELECTED is both the first entry of the BGM channel list of the routing trigger and
        /// the value sent when a zone leaves a channel, so both uses must keep the same text.
        /// m_devices maps system names to clients, m_activeActions maps action names to undo
        /// records that carry their device name, and m_discoveredDevices maps discovery ids to
        /// their last arguments, all guarded by m_locker.
        /// </summary>
        private const string NONE_SELECTED = "<none>";
        private const bool DEFAULT_SECURE_CONNECTION = true;

        /// <summary>
        /// Locker for all object members
        /// </summary>
        private readonly object m_locker = new object();

        /// <summary>
        /// Backbuffer for systems
        /// </summary>
        private Dictionary<string, PraesensaClient> m_devices = new Dictionary<string, PraesensaClient>();

        /// <summary>
        /// Backbuffer for discovered systems
        /// </summary>
        private List<string> m_systemsDiscovered = new List<string>();

        /// <summary>
        /// Backbuffer for System2SystemAdapter::SystemDiscovery instance
        /// </summary>
        private ISystemDiscovery m_discovery;

        /// <summary>
        /// Backbuffer for the logging instance
        /// </summary>
        private ILogging m_logger;

        /// <summary>
        /// Backbuffer for active actions, so that praesensa can be stopped
        /// </summary>
        private Dictionary<string, S2SStopActionProperties> m_activeActions = new Dictionary<string, S2SStopActionProperties>();

        /// <summary>
        /// Container collecting all discovered praesensa devices
        /// </summary>
        private Dictionary<string, PraesensaDiscoverdEventArgs> m_discoveredDevices = new Dictionary<string, PraesensaDiscoverdEventArgs>();

        /// <summary>
        /// Backbuffer for KeyWrapper
        /// </summary>
        private IKeyWrapper m_keyWrapper;
        #endregion
    }
}
