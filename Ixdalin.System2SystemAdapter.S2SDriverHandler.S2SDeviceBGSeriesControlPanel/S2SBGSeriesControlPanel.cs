/*
 * Exposes BG-Series control panels to the hosting system as one ISystemDevice, with each panel
 * reached through its own BGSeriesControlPanelOpenInterfaceClient. Connect parses the raw
 * SystemProperty list with DeviceConnectionProperties.Parse, unwraps the password, and creates,
 * replaces or removes the client stored in m_devices under the system name. GetActions and
 * GetTriggers build their descriptions from the live area, door, output and point lists of a
 * connected client, and StartAction turns action properties back into client calls. The client's
 * state, connection and configuration events are re-raised as OnSystemEventChanged,
 * OnSystemConnected and OnSystemDisconnected. Initialize must run before Connect or
 * TestConnection, because both call m_keyWrapper without a null check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixdalin.BGSeriesControlPanel.OpenInterface;
using Commands = Ixdalin.BGSeriesControlPanel.OpenInterface.Commands;
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.Omneo.Helpers;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using Ixdalin.System2SystemAdapter.S2SInterfaces;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceBGSeriesControlPanel
{
    /// <summary>
    /// Implements the <see cref="ISystemDevice"/> for the BG-Series Control Panel.
    /// </summary>
    public class S2SBGSeriesControlPanel : BaseClass, ISystemDevice
    {
        /// <summary>
        /// Connection property names. Parse matches SystemProperty.Name against these with a
        /// case-sensitive Enum.TryParse, so "hostorip" is ignored, while a numeric name such as "0"
        /// parses as HostOrIp.
        /// </summary>
        private enum BGSeriesControlPanelConnectionPropertyTypes
        {
            HostOrIp,
            Password,
            Port,
            Connect
        };

        /// <summary>
        /// Property names of the SetOutputState action. StartAction compares them by nameof with
        /// OrdinalIgnoreCase, so their spelling here is the accepted input.
        /// </summary>
        private enum ActionSetOutputStatePropertyTypes
        {
            OutputName,
            OutputState,
        };

        /// <summary>
        /// Property names of the SetDoorState action, matched case-insensitively by nameof in
        /// StartAction.
        /// </summary>
        private enum ActionSetDoorStatePropertyTypes
        {
            DoorName,
            DoorState
        }

        /// <summary>
        /// Property names of the ArmDisarmArea action, matched case-insensitively by nameof in
        /// StartAction.
        /// </summary>
        private enum ActionArmAreaPropertyTypes
        {
            AreaName,
            AreaState
        };

        /// <summary>
        /// Door sub-states, one per boolean flag pair in DoorStateEventArgs. GetTriggers offers
        /// these names as the EventName choices of every door trigger, and OnDoorStateChanged sends
        /// them as event names, so renaming a member changes both sides at once.
        /// </summary>
        private enum DoorStates
        {
            IsNotDefined,
            IsCycling,
            InSDIFailure,
            NotInstalled,
            InDiagnosticMode,
            InLearnMode,
            Secured,
            Unlocked,
            Locked
        }

        /// <summary>
        /// Contains the BGSeriesControlPanel connection properties.
        /// </summary>
        private class DeviceConnectionProperties
        {
            /// <summary>
            ///     Host name or IP of the BGSeriesControlPanel.
            /// </summary>
            public string HostOrIp
            {
                get { return m_hostorip; }
                set { m_hostorip = value; }
            }

            /// <summary>
            ///     Port of the BGSeriesControlPanel.
            /// </summary>
            public int Port
            {
                get { return m_port; }
                set { m_port = value; }
            }
            /// <summary>
            ///     Password to access the BGSeriesControlPanel.
            /// </summary>
            public string Password
            {
                get { return m_password; }
                set { m_password = value; }
            }

            /// <summary>
            ///     Connect to the BGSeriesControlPanel.
            /// </summary>
            public bool Connect
            {
                get { return m_bConnect; }
                set { m_bConnect = value; }
            }

            /// <summary>
            ///     Parse the (connection) system properties.
            /// </summary>
            /// <param name="connectionProperties">The properties to parse.</param>
            /// <returns>The parsed connection properties; <c>null</c> in case of parse error.</returns>
            public static DeviceConnectionProperties Parse(ICollection<SystemProperty> connectionProperties)
            {
                // A null input yields null rather than an empty object. Connect throws before it
                // gets here, but TestConnection passes null through and reports false.
                DeviceConnectionProperties deviceConnectionProperties = null;
                if (connectionProperties != null)
                {
                    // A new object starts from the field defaults: empty host, port 7700, empty
                    // password, Connect true and Error false.
                    deviceConnectionProperties = new DeviceConnectionProperties();

                    // Names that don't parse are skipped without error. When a name repeats, a
                    // later valid value overwrites an earlier one, but once Error is set nothing
                    // clears it.
                    foreach (SystemProperty systemProperty in connectionProperties)
                    {
                        if (Enum.TryParse(systemProperty.Name, out BGSeriesControlPanelConnectionPropertyTypes type))
                        {
                            switch (type)
                            {
                                case BGSeriesControlPanelConnectionPropertyTypes.HostOrIp:
                                    // Exactly one value is required. Zero or several values set
                                    // Error and leave HostOrIp at its previous value.
                                    if (systemProperty.Values.Count == 1)
                                    {
                                        deviceConnectionProperties.HostOrIp = systemProperty.Values[0];
                                    }
                                    else
                                    {
                                        deviceConnectionProperties.Error = true;
                                    }
                                    break;
                                case BGSeriesControlPanelConnectionPropertyTypes.Password:
                                    // Same single-value rule as HostOrIp. The value is still
                                    // wrapped here; Connect and TestConnection unwrap it.
                                    if (systemProperty.Values.Count == 1)
                                    {
                                        deviceConnectionProperties.Password = systemProperty.Values[0];
                                    }
                                    else
                                    {
                                        deviceConnectionProperties.Error = true;
                                    }
                                    break;
                                case BGSeriesControlPanelConnectionPropertyTypes.Port:
                                    if (systemProperty.Values.Count == 1)
                                    {
                                        // A value that doesn't parse is an error, but an
                                        // out-of-range number isn't. For example, "abc" sets
                                        // Error, "0" or "70000" becomes 7700, and "8080" is kept.
                                        if (int.TryParse(systemProperty.Values[0], out int port))
                                        {
                                            // Together with the <= 0 test this keeps the port
                                            // within 1..65535, the same bounds published as
                                            // PortList in ConnectionProperties.
                                            if ((port <= 0) || (port > MAXIMUM_BGSERIESCONTROLPANEL_PORT))
                                            {
                                                port = DEFAULT_BGSERIESCONTROLPANEL_PORT;
                                            }

                                            deviceConnectionProperties.Port = port;
                                        }
                                        else
                                        {
                                            deviceConnectionProperties.Error = true;
                                        }

                                    }
                                    else
                                    {
                                        deviceConnectionProperties.Error = true;
                                    }
                                    break;
                                case BGSeriesControlPanelConnectionPropertyTypes.Connect:
                                    {
                                        // For this property only, an empty value list is valid and
                                        // means "do not connect"; Connect then disconnects the
                                        // system.
                                        if (systemProperty.Values.Count == 0)
                                        {
                                            deviceConnectionProperties.Connect = false;
                                        }
                                        else if (systemProperty.Values.Count == 1)
                                        {
                                            // bool.TryParse accepts "true" or "False" in any case,
                                            // but "1" or "yes" fails and sets Error.
                                            if (!bool.TryParse(systemProperty.Values[0], out bool bConnect))
                                            {
                                                deviceConnectionProperties.Error = true;
                                            }
                                            else
                                            {
                                                deviceConnectionProperties.Connect = bConnect;
                                            }
                                        }
                                        else
                                        {
                                            deviceConnectionProperties.Error = true;
                                        }
                                        break;
                                    }
                            }
                        }
                    }
                }
                // A missing HostOrIp property doesn't set Error. Callers reject the result
                // themselves when HostOrIp is empty.
                return deviceConnectionProperties;
            }

            /// <summary>
            /// Defaults used when a property is absent. Connect defaults to true, so leaving out
            /// the Connect property means connect.
            /// </summary>
            private string m_hostorip = string.Empty;
            private int m_port = DEFAULT_BGSERIESCONTROLPANEL_PORT;
            private string m_password = string.Empty;
            private bool m_bConnect = true;
            /// <summary>
            /// Set by Parse when a recognized property has the wrong number of values or an
            /// unparsable value.
            /// </summary>
            private bool m_bError;
            /// <summary>
            ///     Default constructor.
            /// </summary>
            private DeviceConnectionProperties()
            {
                // Empty.
            }
            /// <summary>
            ///     The paring has detected an error.
            /// </summary>
            public bool Error
            {
                get { return m_bError; }
                set { m_bError = value; }
            }
        }

        /// <summary>
        /// Action names. GetActions publishes them with nameof, and StartAction maps actionType
        /// back to them with a case-sensitive Enum.TryParse.
        /// </summary>
        private enum BGSeriesControlPanelActionTypes
        {
            ArmDisarmArea,
            SetDoorState,
            SetOutputState
        }

        /// <summary>
        /// Trigger and event type names for points, areas and outputs. Door events don't use Door
        /// as their type, because each door gets its own trigger named after the door.
        /// </summary>
        private enum BGSeriesControlPanelEventTypes
        {
            Point,
            Area,
            Door,
            Output
        }

        /// <summary>
        /// Keys of the value lists in PropertyValueDictionary; each SystemPropertyDescription
        /// refers to its list by one of these names.
        /// </summary>
        private enum BGSeriesControlPanelValueTypes
        {
            PortList,
            PointList,
            PointStateList,
            AreaList,
            AreaStateList,
            OutputList,
            OutputStateList,
            DoorList,
            DoorStateList,
            ConnectedList,
            RelationalOperatorList
        }

        /// <summary>
        /// Port bounds published as PortList. Parse falls back to the default when a port is
        /// outside 1..MAXIMUM.
        /// </summary>
        private const int MINIMUM_BGSERIESCONTROLPANEL_PORT = 1;
        private const int MAXIMUM_BGSERIESCONTROLPANEL_PORT = 65535;
        private const int DEFAULT_BGSERIESCONTROLPANEL_PORT = 7700;
        /// <summary>
        /// Set once in the constructor and stamped on every event and description this device
        /// produces.
        /// </summary>
        private readonly string m_systemTypeName;
        /// <summary>
        /// One live client per system name, compared with the default case-sensitive string
        /// comparer. Every read or write happens inside lock(m_locker).
        /// </summary>
        private readonly Dictionary<string, BGSeriesControlPanelOpenInterfaceClient> m_devices = new Dictionary<string, BGSeriesControlPanelOpenInterfaceClient>();
        /// <summary>
        /// Guards m_devices. Monitor locks are re-entrant, so handlers that call GetActions while
        /// the same thread already holds the lock don't deadlock.
        /// </summary>
        private readonly object m_locker = new object();
        /// <summary>
        /// Null until Initialize runs, which is why every log call uses the null-conditional
        /// operator.
        /// </summary>
        private ILogging m_logger;
        private IKeyWrapper m_keyWrapper;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="systemTypeName">The system type name.</param>
        /// <exception cref="ArgumentNullException">System type is null.</exception>
        public S2SBGSeriesControlPanel(string systemTypeName)
        {
            // A whitespace-only name is rejected with ArgumentNullException, not
            // ArgumentException.
            if (string.IsNullOrWhiteSpace(systemTypeName))
            {
                throw new ArgumentNullException("systemTypeName");
            }
            m_systemTypeName = systemTypeName;
        }

        /// <summary>
        /// Event fired after connection with a BGSeriesControlPanel is made.
        /// </summary>
        public event EventHandler<SystemConnectedEventArgs> OnSystemConnected;

        /// <summary>
        /// Event fired after connection with a BGSeriesControlPanel is lost.
        /// </summary>
        public event EventHandler<SystemDisconnectedEventArgs> OnSystemDisconnected;

        /// <summary>
        /// Event fired after a BGSeriesControlPanel is added.
        /// </summary>
        public event EventHandler<SystemDiscoveredEventArgs> OnSystemDiscovered;
        /// <summary>
        /// Event fired after a BGSeriesControlPanel is removed.
        /// </summary>
        public event EventHandler<SystemDiscoveredEventArgs> OnSystemLost;

        /// <summary>
        /// Event fired after a trigger value has changed.
        /// </summary>
        public event EventHandler<EventChangedEventArgs> OnSystemEventChanged;

        /// <summary>
        /// Event fired after a trigger single shot event has occured.
        /// </summary>
        public event EventHandler<EventChangedEventArgs> OnSystemSingleShotFired;

        /// <summary>
        /// The properties that are required to connect with this device.
        /// </summary>
        public TypeDescription ConnectionProperties
        {
            get
            {
                // A new description is built on every read, so callers can't change shared state
                // through it.
                string systemTypeName = m_systemTypeName;
                bool readOnly = true;
                // HostOrIp is a free string with no value list. An empty host makes Connect and
                // TestConnection do nothing.
                List<SystemPropertyDescription> validProperties = new List<SystemPropertyDescription>
                {
                    new SystemPropertyDescription(nameof(BGSeriesControlPanelConnectionPropertyTypes.HostOrIp), false, SystemPropertyDescription.ValueTypeEnum.ValueString, SystemPropertyDescription.SystemPropertyList.None)
                };

                // Port is an integer limited by PortList, with "7700" formatted with the invariant
                // culture as its default text.
                validProperties.Add(new SystemPropertyDescription(nameof(BGSeriesControlPanelConnectionPropertyTypes.Port), false, SystemPropertyDescription.ValueTypeEnum.ValueInteger, nameof(BGSeriesControlPanelValueTypes.PortList), SystemPropertyDescription.SystemPropertyList.One, false, DEFAULT_BGSERIESCONTROLPANEL_PORT.ToString(CultureInfo.InvariantCulture)));
                // The password is declared as an encoded string with an empty default. Connect
                // passes it through m_keyWrapper.Unwrap before handing it to the client.
                validProperties.Add(new SystemPropertyDescription(nameof(BGSeriesControlPanelConnectionPropertyTypes.Password), false, SystemPropertyDescription.ValueTypeEnum.ValueEncodedString, SystemPropertyDescription.SystemPropertyList.None, true, string.Empty));

                // PortList holds just the two bounds, "1" and "65535", and no list of every port.
                PropertyValueDictionary propertyValues = new PropertyValueDictionary
                {
                    { nameof(BGSeriesControlPanelValueTypes.PortList), new List<string> { MINIMUM_BGSERIESCONTROLPANEL_PORT.ToString(CultureInfo.InvariantCulture), MAXIMUM_BGSERIESCONTROLPANEL_PORT.ToString(CultureInfo.InvariantCulture) } }
                };

                // readOnly is true. The Connect property that Parse also accepts isn't part of
                // this description.
                return new TypeDescription(systemTypeName, readOnly, validProperties, propertyValues);
            }
        }

        /// <summary>
        /// The type of device.
        /// </summary>
        public string SystemType
        {
            get { return m_systemTypeName; }
        }

        /// <summary>
        /// The BGSeriesControlPanels that are discovered, but not yet connected to calnoTor Automation.
        /// </summary>
        public IReadOnlyCollection<string> SystemsDiscovered
        {
            // Always a new empty list. No discovery happens here, and Initialize ignores the
            // systemDiscovery argument.
            get { return new List<string>().AsReadOnly(); }
        }

        /// <summary>
        /// Connect to a BGSeriesControlPanel.
        /// </summary>
        /// <param name="name">The name of the BGSeriesControlPanel.</param>
        /// <param name="connectionProperties">The list of connection properties.</param>
        /// <exception cref="ArgumentNullException">name or connectionProperties are null.</exception>
        /// <exception cref="ArgumentNullException">name contains white spaces only.</exception>
        public void Connect(string name, ICollection<SystemProperty> connectionProperties)
        {
            // Null gives ArgumentNullException, while empty or whitespace gives ArgumentException,
            // so callers can tell the two apart.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            else if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Should not be empty", "name");
            }

            if (connectionProperties == null)
            {
                throw new ArgumentNullException("connectionProperties");
            }
            // The whole compare, disconnect and add sequence runs under the lock, so two Connect
            // calls for the same name can't both create a client.
            lock (m_locker)
            {
                DeviceConnectionProperties deviceConnectionProperties = DeviceConnectionProperties.Parse(connectionProperties);
                // Invalid properties return silently, with no exception or log entry, and any
                // existing client for the name stays as it was.
                if ((deviceConnectionProperties != null) && !deviceConnectionProperties.Error && !string.IsNullOrEmpty(deviceConnectionProperties.HostOrIp))
                {
                    // Connect=false, or an empty Connect value list, removes an existing client
                    // through Disconnect, which also raises OnSystemDisconnected.
                    if (deviceConnectionProperties.Connect)
                    {
                        // The password is unwrapped on every call, so the comparison below uses
                        // the plain value.
                        BGSeriesControlPanelConnectionProperties connectionProperties1 = new BGSeriesControlPanelConnectionProperties(deviceConnectionProperties.HostOrIp, deviceConnectionProperties.Port, m_keyWrapper.Unwrap(deviceConnectionProperties.Password));

                        // A changed host, port or password replaces the client. For example,
                        // moving from port 7700 to 7701 disconnects the old client and creates a
                        // new one, while identical settings keep the existing client and do
                        // nothing further.
                        if (m_devices.ContainsKey(name) && !m_devices[name].ConnectionProperties.Equals(connectionProperties1))
                        {
                            Disconnect(name);
                        }

                        // Reached with the name absent either on first connect or after the
                        // Disconnect above.
                        if (!m_devices.ContainsKey(name))
                        {
                            BGSeriesControlPanelOpenInterfaceClient bGSeriesControlPanelOpenInterfaceClient = new BGSeriesControlPanelOpenInterfaceClient(name, connectionProperties1);

                            // Handlers are attached before Initialize so that events the client
                            // raises from Initialize onward are forwarded.
                            bGSeriesControlPanelOpenInterfaceClient.ConnectionChanged += OnConnectionChanged;
                            bGSeriesControlPanelOpenInterfaceClient.BGSeriesControlPanelLogging += OnBGSeriesControlPanelLoggingChanged;
                            bGSeriesControlPanelOpenInterfaceClient.OnAreaStateChanged += OnAreaStateChanged;
                            bGSeriesControlPanelOpenInterfaceClient.OnDoorStateChanged += OnDoorStateChanged;
                            bGSeriesControlPanelOpenInterfaceClient.OnPointStateChanged += OnPointStateChanged;
                            bGSeriesControlPanelOpenInterfaceClient.OnOutputStateChanged += OnOutputStateChanged;
                            bGSeriesControlPanelOpenInterfaceClient.ConfigurationChanged += OnConfigurationChanged;

                            // If the client raises ConnectionChanged synchronously inside
                            // Initialize, the name isn't in m_devices yet, so GetActions and
                            // GetTriggers return empty lists. An event raised from another thread
                            // waits on m_locker until Connect returns.
                            bGSeriesControlPanelOpenInterfaceClient.Initialize();

                            // Registered only after Initialize returns. Disconnect and Shutdown
                            // find clients only through this dictionary.
                            m_devices.Add(name, bGSeriesControlPanelOpenInterfaceClient);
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
        /// Test a connection to BGSeriesControlPanel.
        /// </summary>
        /// <param name="name">The name of the BGSeriesControlPanel.</param>
        /// <param name="connectionProperties">The list of connection properties.</param>
        /// <returns><c>true</c> in case of success; otherwise <c>false</c>.</returns>
        public bool TestConnection(string name, ICollection<SystemProperty> connectionProperties)
        {
            // Runs without the lock and never touches m_devices, so testing doesn't affect a
            // connected client of the same name.
            bool bSuccess = false;
            // Unlike Connect, a null property list gives false here instead of an exception.
            DeviceConnectionProperties deviceConnectionProperties = DeviceConnectionProperties.Parse(connectionProperties);
            if ((deviceConnectionProperties != null) && !deviceConnectionProperties.Error && !string.IsNullOrEmpty(deviceConnectionProperties.HostOrIp))
            {
                // A temporary client with no event handlers attached, so the test raises no system
                // events.
                BGSeriesControlPanelOpenInterfaceClient bGSeriesControlPanelOpenInterfaceClient = new BGSeriesControlPanelOpenInterfaceClient(name, new BGSeriesControlPanelConnectionProperties(deviceConnectionProperties.HostOrIp, deviceConnectionProperties.Port, m_keyWrapper.Unwrap(deviceConnectionProperties.Password)));
                bSuccess = bGSeriesControlPanelOpenInterfaceClient.TestConnection();
                // The temporary client is disposed right after the test result is read.
                bGSeriesControlPanelOpenInterfaceClient.Dispose();
            }
            return bSuccess;
        }

        /// <summary>
        /// Disconnect from a BGSeriesControlPanel.
        /// </summary>
        /// <param name="name">The name of the BGSeriesControlPanel to disconnect from.</param>
        public void Disconnect(string name)
        {
            // An unknown name is a no-op. A null name makes Dictionary.ContainsKey throw
            // ArgumentNullException.
            lock (m_locker)
            {
                if (m_devices.ContainsKey(name))
                {
                    // Sends the disconnected notification through the normal handler before
                    // teardown, so OnSystemDisconnected fires even if the client had already
                    // reported the loss.
                    OnConnectionChanged(this, new ConnectionChangedEventArgs(name, m_devices[name].HostName, false));
                    // Handlers are detached before Terminate so that events the client raises
                    // while shutting down aren't forwarded anymore.
                    m_devices[name].ConnectionChanged -= OnConnectionChanged;
                    m_devices[name].BGSeriesControlPanelLogging -= OnBGSeriesControlPanelLoggingChanged;
                    m_devices[name].OnAreaStateChanged -= OnAreaStateChanged;
                    m_devices[name].OnDoorStateChanged -= OnDoorStateChanged;
                    m_devices[name].OnPointStateChanged -= OnPointStateChanged;
                    m_devices[name].OnOutputStateChanged -= OnOutputStateChanged;
                    m_devices[name].ConfigurationChanged -= OnConfigurationChanged;
                    // Terminate, then Dispose, then Remove. The entry stays in the dictionary
                    // until the client is fully torn down.
                    m_devices[name].Terminate();
                    m_devices[name].Dispose();
                    m_devices.Remove(name);
                }
            }
        }

        /// <summary>
        /// The possible actions that can be executed on the BGSeriesControlPanel.
        /// </summary>
        /// <param name="systemName">The BGSeriesControlPanel to get the actions for.</param>
        /// <returns>The list of actions.</returns>
        public IReadOnlyCollection<TypeDescription> GetActions(string systemName)
        {
            // Returns an empty list when the system is unknown or not connected.
            List<TypeDescription> lstActions = new List<TypeDescription>();

            lock (m_locker)
            {
                // Connected is checked under the lock, so a client that has lost its link
                // contributes no actions even though it is still registered.
                if (m_devices.ContainsKey(systemName) && m_devices[systemName].Connected)
                {
                    // Each action is offered only when the panel reports at least one matching
                    // item. A panel with no areas, doors or outputs has no actions.
                    if (m_devices[systemName].Areas.Count > 0)
                    {
                        // Area names are passed through TranslateToInternal and sorted
                        // case-insensitively. The state choices are every ArmingType name,
                        // although StartAction rejects the member equal to default(ArmingType).
                        lstActions.Add(new TypeDescription(nameof(BGSeriesControlPanelActionTypes.ArmDisarmArea), true, new List<SystemPropertyDescription>
                        {
                            new SystemPropertyDescription(nameof(ActionArmAreaPropertyTypes.AreaName), false, nameof(BGSeriesControlPanelValueTypes.AreaList), SystemPropertyDescription.SystemPropertyList.One),
                            new SystemPropertyDescription(nameof(ActionArmAreaPropertyTypes.AreaState), false, nameof(BGSeriesControlPanelValueTypes.AreaStateList), SystemPropertyDescription.SystemPropertyList.One)
                        },
                        new PropertyValueDictionary
                            {
                                { nameof(BGSeriesControlPanelValueTypes.AreaList), SystemProperty.TranslateToInternal(m_devices[systemName].Areas).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                { nameof(BGSeriesControlPanelValueTypes.AreaStateList), Enum.GetNames(typeof(ArmingType)).ToList() }
                            }));
                    }
                    // The door state choices are every Commands.DoorState name. StartAction
                    // rejects the member equal to default(Commands.DoorState), as it does for
                    // areas.
                    if (m_devices[systemName].Doors.Count > 0)
                    {
                        lstActions.Add(new TypeDescription(nameof(BGSeriesControlPanelActionTypes.SetDoorState), true, new List<SystemPropertyDescription>
                        {
                            new SystemPropertyDescription(nameof(ActionSetDoorStatePropertyTypes.DoorName), false, nameof(BGSeriesControlPanelValueTypes.DoorList), SystemPropertyDescription.SystemPropertyList.One),
                            new SystemPropertyDescription(nameof(ActionSetDoorStatePropertyTypes.DoorState), false, nameof(BGSeriesControlPanelValueTypes.DoorStateList), SystemPropertyDescription.SystemPropertyList.One)
                        },

                            new PropertyValueDictionary
                            {
                                { nameof(BGSeriesControlPanelValueTypes.DoorList), SystemProperty.TranslateToInternal(m_devices[systemName].Doors).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                { nameof(BGSeriesControlPanelValueTypes.DoorStateList), Enum.GetNames(typeof(Commands.DoorState)).ToList() }
                            }));
                    }
                    // The output state choices are every OutputStatus name. StartAction accepts
                    // any of them, including the default one, through its separate bSetOutputState
                    // flag.
                    if (m_devices[systemName].Outputs.Count > 0)
                    {
                        lstActions.Add(new TypeDescription(nameof(BGSeriesControlPanelActionTypes.SetOutputState), true, new List<SystemPropertyDescription>
                        {
                            new SystemPropertyDescription(nameof(ActionSetOutputStatePropertyTypes.OutputName), false, nameof(BGSeriesControlPanelValueTypes.OutputList), SystemPropertyDescription.SystemPropertyList.One),
                            new SystemPropertyDescription(nameof(ActionSetOutputStatePropertyTypes.OutputState), false, nameof(BGSeriesControlPanelValueTypes.OutputStateList), SystemPropertyDescription.SystemPropertyList.One)
                        },

                            new PropertyValueDictionary
                            {
                                { nameof(BGSeriesControlPanelValueTypes.OutputList), SystemProperty.TranslateToInternal(m_devices[systemName].Outputs).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                { nameof(BGSeriesControlPanelValueTypes.OutputStateList), Enum.GetNames(typeof(OutputStatus)).ToList() }
                            }));
                    }
                }
            }
            return lstActions;
        }

        /// <summary>
        /// The possible triggers that can be used for a BGSeriesControlPanel.
        /// </summary>
        /// <param name="systemName">The BGSeriesControlPanel to get the triggers for.</param>
        /// <returns>The list of triggers.</returns>
        public IReadOnlyCollection<TypeDescription> GetTriggers(string systemName)
        {
            // Same rule as GetActions: an unknown or disconnected system yields an empty list.
            List<TypeDescription> lstTriggers = new List<TypeDescription>();
            lock (m_locker)
            {
                if (m_devices.ContainsKey(systemName) && m_devices[systemName].Connected)
                {
                    // The Connection trigger is always first for a connected panel. Its only event
                    // name is "Connected", its value comes from the shared boolean list, and it
                    // allows only "Equal".
                    lstTriggers.Add(new TypeDescription("Connection", true, new List<SystemPropertyDescription>
                    {
                        new SystemPropertyDescription("EventName", false, nameof(BGSeriesControlPanelValueTypes.ConnectedList), SystemPropertyDescription.SystemPropertyList.One),
                        new SystemPropertyDescription("EventValue", false, "BooleanList", SystemPropertyDescription.SystemPropertyList.One),
                        new SystemPropertyDescription("RelationalOperator", false, nameof(BGSeriesControlPanelValueTypes.RelationalOperatorList), SystemPropertyDescription.SystemPropertyList.One)
                    },
                        new PropertyValueDictionary
                        {
                            { nameof(BGSeriesControlPanelValueTypes.ConnectedList), new List<string>() { "Connected" } },
                            { "BooleanList", ISystemDevice.EVENT_VALUE_BOOLEAN_VALUES_LIST },
                            { nameof(BGSeriesControlPanelValueTypes.RelationalOperatorList), new List<string>() { "Equal" } }
                        }));
                    // Point triggers compare a point's PointStatus name with Equal or NotEqual.
                    // OnPointStateChanged sends events under the same "Point" type and translated
                    // point name.
                    if (m_devices[systemName].Points.Count > 0)
                    {
                        lstTriggers.Add(new TypeDescription(nameof(BGSeriesControlPanelEventTypes.Point), true, new List<SystemPropertyDescription>
                        {
                            new SystemPropertyDescription("EventName", false, nameof(BGSeriesControlPanelValueTypes.PointList), SystemPropertyDescription.SystemPropertyList.One),
                            new SystemPropertyDescription("EventValue", false, nameof(BGSeriesControlPanelValueTypes.PointStateList), SystemPropertyDescription.SystemPropertyList.One),
                            new SystemPropertyDescription("RelationalOperator", false, nameof(BGSeriesControlPanelValueTypes.RelationalOperatorList), SystemPropertyDescription.SystemPropertyList.One)
                        },
                            new PropertyValueDictionary
                            {
                                { nameof(BGSeriesControlPanelValueTypes.PointList), SystemProperty.TranslateToInternal(m_devices[systemName].Points).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                { nameof(BGSeriesControlPanelValueTypes.PointStateList), Enum.GetNames(typeof(PointStatus)) },
                                { nameof(BGSeriesControlPanelValueTypes.RelationalOperatorList), new List<string>() { "Equal", "NotEqual" } }
                            }));
                    }
                    // Area triggers use AreaStatus names, which are separate from the ArmingType
                    // names offered for the arm action.
                    if (m_devices[systemName].Areas.Count > 0)
                    {
                        lstTriggers.Add(new TypeDescription(nameof(BGSeriesControlPanelEventTypes.Area), true, new List<SystemPropertyDescription>
                        {
                            new SystemPropertyDescription("EventName", false, nameof(BGSeriesControlPanelValueTypes.AreaList), SystemPropertyDescription.SystemPropertyList.One),
                            new SystemPropertyDescription("EventValue", false, nameof(BGSeriesControlPanelValueTypes.AreaStateList), SystemPropertyDescription.SystemPropertyList.One),
                            new SystemPropertyDescription("RelationalOperator", false, nameof(BGSeriesControlPanelValueTypes.RelationalOperatorList), SystemPropertyDescription.SystemPropertyList.One)
                        },
                            new PropertyValueDictionary
                            {
                                { nameof(BGSeriesControlPanelValueTypes.AreaList), SystemProperty.TranslateToInternal(m_devices[systemName].Areas).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                { nameof(BGSeriesControlPanelValueTypes.AreaStateList), Enum.GetNames(typeof(AreaStatus)) },
                                { nameof(BGSeriesControlPanelValueTypes.RelationalOperatorList), new List<string>() { "Equal", "NotEqual" } }
                            }));
                    }
                    // One trigger per door, named by the translated door name and listed in the
                    // client's own order. EventName picks a DoorStates member and EventValue a
                    // boolean, which matches how OnDoorStateChanged reports each flag.
                    if (m_devices[systemName].Doors.Count > 0)
                    {
                        foreach (string strDoor in m_devices[systemName].Doors)
                        {
                            lstTriggers.Add(new TypeDescription(SystemProperty.TranslateToInternal(strDoor), true, new List<SystemPropertyDescription>
                            {
                                new SystemPropertyDescription("EventName", false, nameof(BGSeriesControlPanelValueTypes.DoorStateList), SystemPropertyDescription.SystemPropertyList.One),
                                new SystemPropertyDescription("EventValue", false, "BooleanList", SystemPropertyDescription.SystemPropertyList.One),
                                new SystemPropertyDescription("RelationalOperator", false, nameof(BGSeriesControlPanelValueTypes.RelationalOperatorList), SystemPropertyDescription.SystemPropertyList.One)
                            },
                                new PropertyValueDictionary
                                {
                                    { nameof(BGSeriesControlPanelValueTypes.DoorStateList), Enum.GetNames(typeof(DoorStates)) },
                                    { "BooleanList", ISystemDevice.EVENT_VALUE_BOOLEAN_VALUES_LIST },
                                    { nameof(BGSeriesControlPanelValueTypes.RelationalOperatorList), new List<string>() { "Equal" } }
                                }));
                        }
                    }
                    // Output triggers use the same OutputStatus names as the SetOutputState
                    // action, with Equal or NotEqual.
                    if (m_devices[systemName].Outputs.Count > 0)
                    {
                        lstTriggers.Add(new TypeDescription(nameof(BGSeriesControlPanelEventTypes.Output), true, new List<SystemPropertyDescription>
                        {
                            new SystemPropertyDescription("EventName", false, nameof(BGSeriesControlPanelValueTypes.OutputList), SystemPropertyDescription.SystemPropertyList.One),
                            new SystemPropertyDescription("EventValue", false, nameof(BGSeriesControlPanelValueTypes.OutputStateList), SystemPropertyDescription.SystemPropertyList.One),
                            new SystemPropertyDescription("RelationalOperator", false, nameof(BGSeriesControlPanelValueTypes.RelationalOperatorList), SystemPropertyDescription.SystemPropertyList.One)
                        },
                            new PropertyValueDictionary
                            {
                                { nameof(BGSeriesControlPanelValueTypes.OutputList), SystemProperty.TranslateToInternal(m_devices[systemName].Outputs).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList() },
                                { nameof(BGSeriesControlPanelValueTypes.OutputStateList), Enum.GetNames(typeof(OutputStatus)) },
                                { nameof(BGSeriesControlPanelValueTypes.RelationalOperatorList), new List<string>() { "Equal", "NotEqual" } }
                            }));
                    }
                }
            }
            return lstTriggers;
        }

        /// <summary>
        /// Initializes the device.
        /// </summary>
        /// <param name="logger">The logger interface.</param>
        /// <param name="systemDiscovery">The system discovery interface.</param>
        /// <param name="keyWrapper">The key wrapper interface.</param>
        /// <exception cref="ArgumentNullException">The logger is null.</exception>
        /// <exception cref="ArgumentNullException">The key wrapper is null.</exception>
        public void Initialize(ILogging logger, ISystemDiscovery systemDiscovery, IKeyWrapper keyWrapper)
        {
            // Logger and key wrapper are required. systemDiscovery is accepted but not stored.
            m_logger = logger ?? throw new ArgumentNullException("logger");
            m_keyWrapper = keyWrapper ?? throw new ArgumentNullException("keyWrapper");
        }

        /// <summary>
        /// Shutdown the device.
        /// </summary>
        public void Shutdown()
        {
            // Same teardown steps as Disconnect, but no disconnected event is raised for each
            // panel.
            lock (m_locker)
            {
                // Clients are only torn down inside the loop; the dictionary is cleared
                // afterwards, because changing it while enumerating Values would throw.
                foreach (BGSeriesControlPanelOpenInterfaceClient bGSeriesControlPanelOpenInterfaceClient in m_devices.Values)
                {
                    bGSeriesControlPanelOpenInterfaceClient.ConnectionChanged -= OnConnectionChanged;
                    bGSeriesControlPanelOpenInterfaceClient.BGSeriesControlPanelLogging -= OnBGSeriesControlPanelLoggingChanged;
                    bGSeriesControlPanelOpenInterfaceClient.OnAreaStateChanged -= OnAreaStateChanged;
                    bGSeriesControlPanelOpenInterfaceClient.OnDoorStateChanged -= OnDoorStateChanged;
                    bGSeriesControlPanelOpenInterfaceClient.OnPointStateChanged -= OnPointStateChanged;
                    bGSeriesControlPanelOpenInterfaceClient.OnOutputStateChanged -= OnOutputStateChanged;
                    bGSeriesControlPanelOpenInterfaceClient.ConfigurationChanged -= OnConfigurationChanged;

                    bGSeriesControlPanelOpenInterfaceClient.Terminate();
                    bGSeriesControlPanelOpenInterfaceClient.Dispose();
                }
                m_devices.Clear();
            }
        }

        /// <summary>
        /// An action shall be executed on a BGSeriesControlPanel.
        /// </summary>
        /// <param name="systemName">The BGSeriesControlPanel name.</param>
        /// <param name="actionType">The name of the action to be executed.</param>
        /// <param name="actionName">The name for the action execution.</param>
        /// <param name="properties">The properties of the action.</param>
        /// <exception cref="ArgumentNullException">The parameter properties is null.</exception>
        public void StartAction(string systemName, string actionType, string actionName, ICollection<SystemProperty> properties)
        {
            // Only a null property list throws. Every other invalid input is ignored or logged.
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            lock (m_locker)
            {
                // An unknown, disconnected or blank-named system returns silently. actionName
                // isn't used anywhere in the method.
                if (!string.IsNullOrWhiteSpace(systemName) && !string.IsNullOrWhiteSpace(actionType) && m_devices.ContainsKey(systemName) && m_devices[systemName].Connected)
                {
                    // A case-sensitive parse. An unrecognized name returns without logging, but a
                    // numeric string such as "7" parses to an undefined value and reaches the
                    // warning after the switch.
                    if (Enum.TryParse(actionType, out BGSeriesControlPanelActionTypes type))
                    {
                        switch (type)
                        {
                            case BGSeriesControlPanelActionTypes.ArmDisarmArea:
                                {
                                    bool bParseError = false;
                                    string strAreaName = null;
                                    ArmingType areaState = default(ArmingType);
                                    // Property names match case-insensitively. With repeats, the
                                    // last AreaName wins, and any bad AreaState marks an error
                                    // even if another one parsed.
                                    foreach (SystemProperty systemProperty in properties)
                                    {
                                        if (systemProperty.Name.Equals(nameof(ActionArmAreaPropertyTypes.AreaName), StringComparison.OrdinalIgnoreCase))
                                        {
                                            strAreaName = systemProperty.Value;
                                        }
                                        else if (systemProperty.Name.Equals(nameof(ActionArmAreaPropertyTypes.AreaState), StringComparison.OrdinalIgnoreCase) && (!Enum.TryParse(systemProperty.Value, out areaState)))
                                        {
                                            m_logger?.LogWarning("S2SIntrusion.StartAction \"{0}\" unknown ArmingType \"{1}\"", systemName, systemProperty.Value);
                                            bParseError = true;
                                        }
                                    }

                                    // A missing AreaState leaves areaState at its default, so this
                                    // check fails and "Cannot start" is logged. For the same
                                    // reason the zero-valued ArmingType can never be sent.
                                    if (!bParseError && !string.IsNullOrWhiteSpace(strAreaName) && areaState != default(ArmingType))
                                    {
                                        // The name comes from GetActions in internal form and is
                                        // converted back with TranslateToExternal before the
                                        // client call. A false result is only logged.
                                        if (!m_devices[systemName].ArmPanelArea(SystemProperty.TranslateToExternal(strAreaName), areaState))
                                        {
                                            m_logger?.LogError("Failed to start action \"{0}\" on system \"{1}\" - AreaName = \"{2}\", ArmingType = \"{3}\"", type, systemName, strAreaName, areaState);
                                        }
                                    }
                                    else
                                    {
                                        m_logger?.LogError("Cannot start action \"{0}\" on system \"{1}\" - AreaName = \"{2}\", ArmingType = \"{3}\"", type, systemName, strAreaName, areaState);
                                    }
                                    // Each case returns, so the unknown-action warning below runs
                                    // only when no case matched.
                                    return;
                                }
                            case BGSeriesControlPanelActionTypes.SetDoorState:
                                {
                                    bool bParseError = false;
                                    string strDoorName = null;
                                    Commands.DoorState doorState = default(Commands.DoorState);

                                    // Same parsing pattern as for areas: the last DoorName wins,
                                    // and any unparsable DoorState sets the error flag.
                                    foreach (SystemProperty systemProperty in properties)
                                    {
                                        if (systemProperty.Name.Equals(nameof(ActionSetDoorStatePropertyTypes.DoorName), StringComparison.OrdinalIgnoreCase))
                                        {
                                            strDoorName = systemProperty.Value;
                                        }
                                        else if (systemProperty.Name.Equals(nameof(ActionSetDoorStatePropertyTypes.DoorState), StringComparison.OrdinalIgnoreCase) && (!Enum.TryParse(systemProperty.Value, out doorState)))
                                        {
                                            m_logger?.LogWarning("S2SIntrusion.StartAction \"{0}\" unknown Doorstate \"{1}\"", systemName, systemProperty.Value);
                                            bParseError = true;
                                        }
                                    }

                                    // A missing DoorState, or one equal to
                                    // default(Commands.DoorState), fails this check and is logged
                                    // as "Cannot start".
                                    if (!bParseError && !string.IsNullOrWhiteSpace(strDoorName) && doorState != default(Commands.DoorState))
                                    {
                                        // The door name is converted back to external form, and a
                                        // false return from the client is logged as a failure.
                                        if (!m_devices[systemName].SetDoorState(SystemProperty.TranslateToExternal(strDoorName), doorState))
                                        {
                                            m_logger?.LogError("Failed to start action \"{0}\" on system \"{1}\" - Doorname = \"{2}\", Doorstate = \"{3}\"", type, systemName, strDoorName, doorState);
                                        }
                                    }
                                    else
                                    {
                                        m_logger?.LogError("Cannot start action \"{0}\" on system \"{1}\" - Doorname = \"{2}\", Doorstate = \"{3}\"", type, systemName, strDoorName, doorState);
                                    }
                                    return;
                                }
                            case BGSeriesControlPanelActionTypes.SetOutputState:
                                {
                                    bool bParseError = false;
                                    string strOutputName = null;
                                    // Inactive is only a placeholder. bSetOutputState records
                                    // whether a state was actually given, because every
                                    // OutputStatus value, including the default, is a valid
                                    // command.
                                    OutputStatus outputState = OutputStatus.Inactive;
                                    bool bSetOutputState = false;

                                    foreach (SystemProperty systemProperty in properties)
                                    {
                                        if (systemProperty.Name.Equals(nameof(ActionSetOutputStatePropertyTypes.OutputName), StringComparison.OrdinalIgnoreCase))
                                        {
                                            strOutputName = systemProperty.Value;
                                        }
                                        else if (systemProperty.Name.Equals(nameof(ActionSetOutputStatePropertyTypes.OutputState), StringComparison.OrdinalIgnoreCase))
                                        {
                                            // A later valid OutputState after an invalid one sets
                                            // bSetOutputState again, but bParseError stays set and
                                            // still blocks the action.
                                            if (Enum.TryParse(systemProperty.Value, out outputState))
                                            {
                                                bSetOutputState = true;
                                            }
                                            else
                                            {
                                                m_logger?.LogWarning("S2SIntrusion.StartAction \"{0}\" unknown OutputState \"{1}\"", systemName, systemProperty.Value);
                                                bParseError = true;
                                            }
                                        }
                                    }

                                    // Needs no parse error, a non-blank name and an explicitly
                                    // given state. For example, OutputName "Siren" without
                                    // OutputState logs "Cannot start" with Outputstateset False.
                                    if (!bParseError && !string.IsNullOrWhiteSpace(strOutputName) && bSetOutputState)
                                    {
                                        // On a false return the flag values are included in the
                                        // failure log, which shows whether the state was parsed or
                                        // defaulted.
                                        if (!m_devices[systemName].SetOutputState(SystemProperty.TranslateToExternal(strOutputName), outputState))
                                        {
                                            m_logger?.LogError("Failed to start action \"{0}\" on system \"{1}\" - Outputname = \"{2}\", Outputstate = \"{3}\", Outputstateset = \"{4}\"", type, systemName, strOutputName, outputState, bSetOutputState);
                                        }
                                    }
                                    else
                                    {
                                        m_logger?.LogError("Cannot start action \"{0}\" on system \"{1}\" - Outputname = \"{2}\", Outputstate = \"{3}\", Outputstateset = \"{4}\"", type, systemName, strOutputName, outputState, bSetOutputState);
                                    }
                                    return;
                                }
                        }
                        // Reached only when actionType parsed to a value that matches none of the
                        // cases.
                        m_logger?.LogWarning("S2SIntrusion.StartAction \"{0}\" unknown actiontype \"{1}\"", systemName, actionType);
                    }
                }
            }
        }

        /// <summary>
        /// An action shall be stopped on a BGSeriesControlPanel.
        /// </summary>
        /// <param name="systemName">The BGSeriesControlPanel name.</param>
        /// <param name="actionType">The name of the action to be stopped.</param>
        /// <param name="actionName">The name of the action to be stopped.</param>
        public void StopAction(string systemName, string actionType, string actionName)
        {
            // Nothing to do.
        }

        /// <summary>
        /// Maps the client's log levels one-to-one onto the logger. Other levels, or a null logger,
        /// drop the message.
        /// </summary>
        private void OnBGSeriesControlPanelLoggingChanged(object sender, BGSeriesControlPanelLoggingEventArgs e)
        {
            switch (e.Level)
            {
                case BGSeriesControlPanelLoggingEventArgs.BGSeriesControlPanelLoggingLevelEnum.Debug:
                    m_logger?.LogDebug(e.Logging);
                    break;
                case BGSeriesControlPanelLoggingEventArgs.BGSeriesControlPanelLoggingLevelEnum.Information:
                    m_logger?.LogInfo(e.Logging);
                    break;
                case BGSeriesControlPanelLoggingEventArgs.BGSeriesControlPanelLoggingLevelEnum.Warning:
                    m_logger?.LogWarning(e.Logging);
                    break;
                case BGSeriesControlPanelLoggingEventArgs.BGSeriesControlPanelLoggingLevelEnum.Error:
                    m_logger?.LogError(e.Logging);
                    break;
            }
        }

        /// <summary>
        /// A connect event publishes the current actions and triggers, rebuilt under m_locker.
        /// Disconnect also calls this directly with Connected false to raise OnSystemDisconnected.
        /// </summary>
        private void OnConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            if (e.Connected)
            {
                // On a thread other than one already holding m_locker, GetActions and GetTriggers
                // wait until a running Connect, Disconnect or StartAction has finished.
                OnSystemConnected?.Invoke(this, new SystemConnectedEventArgs(m_systemTypeName, e.Name, GetActions(e.Name), GetTriggers(e.Name)));
            }
            else
            {
                OnSystemDisconnected?.Invoke(this, new SystemDisconnectedEventArgs(m_systemTypeName, e.Name));
            }
        }

        /// <summary>
        /// A configuration change re-raises OnSystemConnected with rebuilt lists, so subscribers
        /// refresh the area, door, output and point choices without a reconnect.
        /// </summary>
        private void OnConfigurationChanged(object sender, EventArgs e)
        {
            // A sender that isn't a client is ignored, since its Name is needed to look up the
            // device.
            if (sender is BGSeriesControlPanelOpenInterfaceClient bGSeriesControlPanelOpenInterfaceClient)
            {
                OnSystemConnected?.Invoke(this, new SystemConnectedEventArgs(m_systemTypeName, bGSeriesControlPanelOpenInterfaceClient.Name, GetActions(bGSeriesControlPanelOpenInterfaceClient.Name), GetTriggers(bGSeriesControlPanelOpenInterfaceClient.Name)));
            }
        }

        /// <summary>
        /// The event type is "Point", the event name is the translated point name, and the value is
        /// the PointStatus enum name, which lines up with the Point trigger's lists.
        /// </summary>
        private void OnPointStateChanged(object sender, PointStateEventArgs e)
        {
            OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.Name, e.HostName, nameof(BGSeriesControlPanelEventTypes.Point), SystemProperty.TranslateToInternal(e.PointName), e.PointState.ToString()));
        }

        /// <summary>
        /// Same mapping for outputs: type "Output", the translated output name, and the
        /// OutputStatus name as value.
        /// </summary>
        private void OnOutputStateChanged(object sender, OutputStateEventArgs e)
        {
            OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.Name, e.HostName, nameof(BGSeriesControlPanelEventTypes.Output), SystemProperty.TranslateToInternal(e.OutputName), e.OutputState.ToString()));
        }

        /// <summary>
        /// Same mapping for areas: type "Area", the translated area name, and the AreaStatus name
        /// as value.
        /// </summary>
        private void OnAreaStateChanged(object sender, AreaStatusEventArgs e)
        {
            OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.Name, e.HostName, nameof(BGSeriesControlPanelEventTypes.Area), SystemProperty.TranslateToInternal(e.AreaName), e.Status.ToString()));
        }

        /// <summary>
        /// One event is raised per flag that changed, in DoorStates order. The fourth argument is
        /// the translated door name where the other handlers pass an event type, matching the
        /// per-door triggers. For example, Locked true to false plus Unlocked false to true gives
        /// two events with values "False" and "True".
        /// </summary>
        private void OnDoorStateChanged(object sender, DoorStateEventArgs e)
        {
            if (e.IsNotDefinedChanged)
            {
                OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.Name, e.HostName, SystemProperty.TranslateToInternal(e.DoorName), nameof(DoorStates.IsNotDefined), e.IsNotDefined.ToString()));
            }
            if (e.IsCyclingChanged)
            {
                OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.Name, e.HostName, SystemProperty.TranslateToInternal(e.DoorName), nameof(DoorStates.IsCycling), e.IsCycling.ToString()));
            }
            if (e.InSdiFailureChanged)
            {
                OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.Name, e.HostName, SystemProperty.TranslateToInternal(e.DoorName), nameof(DoorStates.InSDIFailure), e.InSdiFailure.ToString()));
            }
            if (e.NotInstalledChanged)
            {
                OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.Name, e.HostName, SystemProperty.TranslateToInternal(e.DoorName), nameof(DoorStates.NotInstalled), e.NotInstalled.ToString()));
            }
            if (e.InDiagnosticModeChanged)
            {
                OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.Name, e.HostName, SystemProperty.TranslateToInternal(e.DoorName), nameof(DoorStates.InDiagnosticMode), e.InDiagnosticMode.ToString()));
            }
            if (e.InLearnModeChanged)
            {
                OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.Name, e.HostName, SystemProperty.TranslateToInternal(e.DoorName), nameof(DoorStates.InLearnMode), e.InLearnMode.ToString()));
            }
            if (e.SecuredChanged)
            {
                OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.Name, e.HostName, SystemProperty.TranslateToInternal(e.DoorName), nameof(DoorStates.Secured), e.Secured.ToString()));
            }
            if (e.UnlockedChanged)
            {
                OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.Name, e.HostName, SystemProperty.TranslateToInternal(e.DoorName), nameof(DoorStates.Unlocked), e.Unlocked.ToString()));
            }
            if (e.LockedChanged)
            {
                OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.Name, e.HostName, SystemProperty.TranslateToInternal(e.DoorName), nameof(DoorStates.Locked), e.Locked.ToString()));
            }
        }
    }
}
