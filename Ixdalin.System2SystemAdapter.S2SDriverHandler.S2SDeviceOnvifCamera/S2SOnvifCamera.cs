/*
 * Adapts ONVIF cameras to the ISystemDevice contract. Configuration properties are parsed into
 * OnvifCamera instances held per system name. Each camera's connection, configuration, trigger and
 * single-shot events are re-raised as this adapter's events, while its log messages go to the
 * logger. Initialize must run before Connect or TestConnection, because it supplies the key
 * wrapper that unwraps passwords and the discovery source whose found and lost notifications are
 * cached and republished. GetActions and GetTriggers describe what a connected camera offers, and
 * StartAction and StopAction carry out those actions, with stoppable relay actions remembered by
 * action name so they can be reversed. m_locker guards the device, discovery and active-action
 * maps across these entry points.
 */
namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceOnvifCamera
{
    using Ixdalin.CalnoTor.Utilities;
    using Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary;
    using Ixdalin.System2SystemAdapter.S2SInterfaces;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// The <see cref="S2SOnvifCamera"/> class.
    /// </summary>
    public class S2SOnvifCamera : Omneo.Helpers.BaseClass, ISystemDevice
    {
        /// <summary>
        /// Type name given at construction. It is reported as SystemType, used as the name of the
        /// connection TypeDescription and stamped on every event this adapter raises.
        /// </summary>
        private readonly string m_systemTypeName;
        /// <summary>
        /// Key under which each camera trigger description stores the camera's event names; the
        /// EventName property description refers to it as its value source.
        /// </summary>
        private const string LISTNAMEX = "ListX";
        /// <summary>
        /// Key for a trigger's EventValue choices. Int and float triggers put a two-entry minimum
        /// and maximum under it, and xs:no_type triggers put an empty list.
        /// </summary>
        private const string LISTNAMEY = "ListY";
        /// <summary>
        /// Set by Initialize and set back to null by Shutdown. Shutdown only unsubscribes while it
        /// is still set, so a second Shutdown skips the unsubscription.
        /// </summary>
        private ISystemDiscovery m_discovery;
        /// <summary>
        /// May be null before Initialize. Every use goes through ?., so logging is skipped rather
        /// than throwing.
        /// </summary>
        private ILogging m_logger;
        /// <summary>
        /// Unwraps the stored password before it is handed to OnvifConnectionProperties. Connect
        /// and TestConnection call it directly, so Initialize has to have run first.
        /// </summary>
        private IKeyWrapper m_keyWrapper;
        /// <summary>
        /// Maps the number of cameras already managed to the pair of values passed to
        /// OnvifCamera.Initialize for the next camera. The ranges are half-open and cover every
        /// count from 0 upwards without overlap, and Connect relies on this when it picks the one
        /// matching key with Single. For example, with 7 cameras already in m_devices the new one
        /// gets (5000, 10000), and with 120 it gets (100000, 150000). An overlapping range, or a
        /// gap between ranges, would make Single throw.
        /// </summary>
        private readonly Dictionary<Func<int, bool>, Tuple<int, int>> m_connectionMap = new Dictionary<Func<int, bool>, Tuple<int, int>>
        {
            { d => d >= 0 && d < 5, Tuple.Create(500, 5000) },
            { d => d >= 5 && d < 10, Tuple.Create(5000, 10000) },
            { d => d >= 10 && d < 20, Tuple.Create(10000, 20000) },
            { d => d >= 20 && d < 50, Tuple.Create(20000, 50000) },
            { d => d >= 50 && d < 100, Tuple.Create(50000, 100000) },
            { d => d >= 100, Tuple.Create(100000, 150000) },
        };
        /// <summary>
        /// Monitor taken by Connect, Disconnect, GetActions, GetTriggers, Shutdown, StartAction,
        /// StopAction and the discovery handlers. Because C# lock is re-entrant on the owning
        /// thread, Connect can call Disconnect while it holds the lock.
        /// </summary>
        private readonly object m_locker = new object();

        /// <summary>
        /// Cameras currently managed, keyed by the system name given to Connect. An entry lives
        /// from Connect until Disconnect or Shutdown, whether or not the camera is actually
        /// connected, so the action and trigger queries also check Connected.
        /// </summary>
        private readonly Dictionary<string, OnvifCamera> m_devices = new Dictionary<string, OnvifCamera>();
        /// <summary>
        /// Last discovery payload per discovery UniqueId. It is used to raise OnSystemDiscovered
        /// only for new or changed devices.
        /// </summary>
        private readonly Dictionary<string, WSDiscoveredDeviceEventArgs> m_discoveredDevices = new Dictionary<string, WSDiscoveredDeviceEventArgs>();
        /// <summary>
        /// Stoppable actions that started successfully, keyed by action name, with what StopAction
        /// needs to undo them. A later successful start under the same name replaces the entry.
        /// </summary>
        private Dictionary<string, S2SStopActionProperties> m_activeActions = new Dictionary<string, S2SStopActionProperties>();

        /// <summary>
        /// Initializes a new instance of the S2SOnvifCamera class.
        /// </summary>
        /// <param name="systemTypeName">The system type name.</param>
        public S2SOnvifCamera(string systemTypeName)
        {
            // Null, empty and whitespace-only names are all rejected, because the name labels
            // every description and event this adapter produces.
            if (string.IsNullOrWhiteSpace(systemTypeName))
            {
                throw new ArgumentNullException(nameof(systemTypeName));
            }

            m_systemTypeName = systemTypeName;
        }

        #region ISystemDevice

        /// <summary>
        /// Gets the System type (e.g. PLC or Robot) for this System-device driver
        /// </summary>
        /// System type name (may has to match with the SystemTypes.xml file. Maybe extended in future)
        public string SystemType
        {
            get { return m_systemTypeName; }
        }

        /// <summary>
        /// Gets a list of the currently discovered systems.
        /// </summary>
        /// <value>The list of systems discovered.</value>
        public IReadOnlyCollection<string> SystemsDiscovered
        {
            // Returns a new empty list on every call. Discovered cameras are announced only
            // through OnSystemDiscovered.
            get { return new List<string>().AsReadOnly(); }
        }

        /// <summary>
        /// Gets the connection properties of this System.
        /// </summary>
        /// The connection properties of this System.
        public ConfigurationInterface.SystemProperties.TypeDescription ConnectionProperties
        {
            get
            {
                // Builds a fresh description on every call, listing six connection properties.
                // Manufacturer, Hardware and MACAddress are the values
                // OnWebServicesDeviceDiscovered fills in. ConnectionUrl is typed as a URL and
                // Password as an encoded string. Connect is absent from this list; discovery
                // supplies it as False.
                return new ConfigurationInterface.SystemProperties.TypeDescription(
                    m_systemTypeName,
                    true,
                    new List<ConfigurationInterface.SystemProperties.SystemPropertyDescription>
                    {
                        new ConfigurationInterface.SystemProperties.SystemPropertyDescription(OnvifCameraConnectionPropertyTypes.Manufacturer.ToString(), true, ConfigurationInterface.SystemProperties.SystemPropertyDescription.ValueTypeEnum.ValueString, ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.None, true, string.Empty),
                        new ConfigurationInterface.SystemProperties.SystemPropertyDescription(OnvifCameraConnectionPropertyTypes.Hardware.ToString(), true, ConfigurationInterface.SystemProperties.SystemPropertyDescription.ValueTypeEnum.ValueString, ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.None, true, string.Empty),
                        new ConfigurationInterface.SystemProperties.SystemPropertyDescription(OnvifCameraConnectionPropertyTypes.MACAddress.ToString(), true, ConfigurationInterface.SystemProperties.SystemPropertyDescription.ValueTypeEnum.ValueString, ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.None, true, string.Empty),
                        new ConfigurationInterface.SystemProperties.SystemPropertyDescription(OnvifCameraConnectionPropertyTypes.ConnectionUrl.ToString(), false, ConfigurationInterface.SystemProperties.SystemPropertyDescription.ValueTypeEnum.ValueUrl, ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.None, false, string.Empty),
                        new ConfigurationInterface.SystemProperties.SystemPropertyDescription(OnvifCameraConnectionPropertyTypes.UserName.ToString(), false, ConfigurationInterface.SystemProperties.SystemPropertyDescription.ValueTypeEnum.ValueString, ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.None, true, string.Empty),
                        new ConfigurationInterface.SystemProperties.SystemPropertyDescription(OnvifCameraConnectionPropertyTypes.Password.ToString(), false, ConfigurationInterface.SystemProperties.SystemPropertyDescription.ValueTypeEnum.ValueEncodedString, ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.None, true, string.Empty),
                    },
                    new ConfigurationInterface.SystemProperties.PropertyValueDictionary());
            }
        }

        /// <summary>
        /// Connect to a System device
        /// </summary>
        /// <param name="name">Unique name of requested System device to which the connection shall be done</param>
        /// <param name="connectionProperties">The connection strings. The meaning depends on the individual S2SMessagePort interface implementation. </param>
        public void Connect(string name, ICollection<ConfigurationInterface.SystemProperties.SystemProperty> connectionProperties)
        {
            // Throws before the lock is taken, so a missing property collection never changes any
            // state.
            if (connectionProperties == null)
            {
                throw new ArgumentNullException(nameof(connectionProperties));
            }

            // The whole parse, compare and replace sequence runs under the lock, so two concurrent
            // Connect calls for the same name cannot both create a camera.
            lock (m_locker)
            {
                // Parse returns null only for a null collection, which was rejected above. An
                // Error flag or a missing ConnectionUrl makes the call return without changing
                // anything, so a bad configuration leaves an existing camera running.
                DeviceConnectionProperties connectionProps = DeviceConnectionProperties.Parse(connectionProperties);

                if (connectionProps != null && !connectionProps.Error && connectionProps.ConnectionUrl != null)
                {
                    // Connect defaults to true in DeviceConnectionProperties. A property set
                    // without a Connect entry therefore connects, and only an explicit False leads
                    // to Disconnect.
                    if (connectionProps.Connect == true)
                    {
                        // Built from the parsed URL, the user name and the unwrapped password. It
                        // is compared below with the running camera's properties to detect a
                        // change.
                        OnvifConnectionProperties ocp = new OnvifConnectionProperties(connectionProps.ConnectionUrl, connectionProps.Username, m_keyWrapper.Unwrap(connectionProps.Password));

                        // A camera already registered under this name with different connection
                        // properties is torn down first, so the next block recreates it with the
                        // new ones. Identical properties leave the running camera untouched.
                        if (m_devices.ContainsKey(name) && !m_devices[name].ConnectionProperties.Equals(ocp))
                        {
                            Disconnect(name);
                        }

                        if (!m_devices.ContainsKey(name))
                        {
                            // Handlers are attached before Initialize, so every event the camera
                            // raises from Initialize onwards reaches this adapter.
                            OnvifCamera onvifCamera = new OnvifCamera(name, ocp, false);

                            onvifCamera.CameraConnected += this.OnCameraConnected;
                            onvifCamera.ConfigurationChanged += this.OnOnvifConfigurationChanged;
                            onvifCamera.OnvifTriggerChanged += this.OnOnvifTriggerChanged;
                            onvifCamera.OnvifSingleShotFired += this.OnOnvifSingleShotFired;
                            onvifCamera.OnvifLogging += this.OnOnvifLoggingChanged;

                            // The count is taken before the new camera is added. The first camera
                            // sees 0 and gets (500, 5000), the fifth sees 4 and still gets (500,
                            // 5000), and the sixth sees 5 and gets (5000, 10000).
                            var connectionInterval = m_connectionMap[m_connectionMap.Keys.Single(test => test(m_devices.Count))];
                            onvifCamera.Initialize(connectionInterval.Item1, connectionInterval.Item2);

                            m_devices.Add(name, onvifCamera);
                        }
                    }
                    else
                    {
                        // Connect set to False removes a running camera. For an unknown name it
                        // still raises OnSystemDisconnected, because Disconnect raises that first
                        // in every case.
                        Disconnect(name);
                    }
                }
            }
        }

        /// <summary>
        /// This just tries to connetc with teh onvif camera and immediately returns the result.
        /// </summary>
        /// <returns>
        /// true if connection was succesfful, false if not.
        /// </returns>
        public bool TestConnection(string name, ICollection<ConfigurationInterface.SystemProperties.SystemProperty> connectionProperties)
        {
            // Runs without the lock and without touching m_devices, so a test never affects a
            // running camera registered under the same name.
            bool bSuccess = false;
            DeviceConnectionProperties deviceConnectionProperties = DeviceConnectionProperties.Parse(connectionProperties);

            // Uses the same acceptance rule as Connect but ignores the Connect flag. An unparsable
            // or URL-less property set returns false without contacting the camera.
            if (deviceConnectionProperties != null && !deviceConnectionProperties.Error && deviceConnectionProperties.ConnectionUrl != null)
            {
                OnvifCamera onvifCamera = new OnvifCamera(
                    name,
                    new OnvifConnectionProperties(
                        deviceConnectionProperties.ConnectionUrl,
                        deviceConnectionProperties.Username,
                        m_keyWrapper.Unwrap(deviceConnectionProperties.Password)),
                    false);

                // A throw-away OnvifCamera is created, asked once and disposed. It is never
                // initialized and never gets event handlers.
                bSuccess = onvifCamera.TestConnection();
                onvifCamera.Dispose();
            }

            return bSuccess;
        }

        /// <summary>
        /// Disconnects the System device.
        /// </summary>
        /// <param name="name">Unique name of requested System device to which the connection shall be done</param>
        public void Disconnect(string name)
        {
            // OnSystemDisconnected is raised on every call, even when no camera is registered
            // under the name, so listeners may see it for systems never connected here.
            lock (m_locker)
            {
                // first inform Omneo app
                this.OnSystemDisconnected?.Invoke(this, new SystemDisconnectedEventArgs(m_systemTypeName, name));

                // Handlers are removed before Shutdown. A disconnect that the camera reports while
                // shutting down therefore does not raise OnSystemDisconnected a second time.
                if (m_devices.ContainsKey(name))
                {
                    // disconnect event handlers
                    m_devices[name].CameraConnected -= this.OnCameraConnected;
                    m_devices[name].ConfigurationChanged -= this.OnOnvifConfigurationChanged;
                    m_devices[name].OnvifTriggerChanged -= this.OnOnvifTriggerChanged;
                    m_devices[name].OnvifSingleShotFired -= this.OnOnvifSingleShotFired;
                    m_devices[name].OnvifLogging -= this.OnOnvifLoggingChanged;

                    // Shutdown is followed by Dispose, and the entry is removed last, so a later
                    // Connect under the same name builds a new camera.
                    m_devices[name].Shutdown();
                    m_devices[name].Dispose();

                    m_devices.Remove(name);
                }
            }
        }

        /// <summary>
        /// Obtains all of the data that can be an action for an object.
        /// </summary>
        /// <returns>A list of available actions.</returns>
        public IReadOnlyCollection<ConfigurationInterface.SystemProperties.TypeDescription> GetActions(string systemName)
        {
            // Returns an empty list when the name is unknown or the camera is not connected at
            // that moment. Otherwise each capability the camera reports adds its action types in a
            // fixed order: home position, presets, the two relay actions, then auxiliary commands.
            List<ConfigurationInterface.SystemProperties.TypeDescription> actionDescriptions = new List<ConfigurationInterface.SystemProperties.TypeDescription>();

            lock (m_locker)
            {
                if (m_devices.ContainsKey(systemName) && m_devices[systemName].Connected)
                {
                    // add the goto action if the home position is supported
                    if (m_devices[systemName].HomePositionSupported)
                    {
                        // GotoHomeposition takes no properties, so its description has empty
                        // property and value lists.
                        actionDescriptions.Add(new ConfigurationInterface.SystemProperties.TypeDescription(
                            OnvifCameraActionTypes.GotoHomeposition.ToString(),
                            true,
                            new List<ConfigurationInterface.SystemProperties.SystemPropertyDescription>(),
                            new ConfigurationInterface.SystemProperties.PropertyValueDictionary()));
                    }

                    // The Presetname property names PresetNameList as its value source, and the
                    // value dictionary supplies that list sorted case-insensitively, so the order
                    // does not depend on the camera. For example, translated names b, A and c are
                    // offered as A, b, c.
                    if (m_devices[systemName].PTZPresets.Count > 0)
                    {
                        actionDescriptions.Add(new ConfigurationInterface.SystemProperties.TypeDescription(
                            OnvifCameraActionTypes.GotoPredefinedPosition.ToString(),
                            true,
                            new List<ConfigurationInterface.SystemProperties.SystemPropertyDescription>
                            {
                                new ConfigurationInterface.SystemProperties.SystemPropertyDescription(ActionGotoPredefinedPositionPropertyTypes.Presetname.ToString(), false, OnvifCameraValueTypes.PresetNameList.ToString(), ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.One, false, string.Empty),
                            },
                            new ConfigurationInterface.SystemProperties.PropertyValueDictionary()
                            {
                                {
                                    OnvifCameraValueTypes.PresetNameList.ToString(),
                                    ConfigurationInterface.SystemProperties.SystemProperty.TranslateToInternal(m_devices[systemName].PTZPresets).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList()
                                },
                            }));
                    }

                    // A camera with relay outputs gets two actions, activate and deactivate, with
                    // the same property lists. Each carries an ActionIsStoppable flag defaulting
                    // to False, which StartAction reads to decide whether to remember the relay
                    // for StopAction.
                    if (m_devices[systemName].RelayOutputs.Count > 0)
                    {
                        actionDescriptions.Add(new ConfigurationInterface.SystemProperties.TypeDescription(
                            OnvifCameraActionTypes.ActivateRelayOutput.ToString(),
                            true,
                            new List<ConfigurationInterface.SystemProperties.SystemPropertyDescription>
                            {
                                new ConfigurationInterface.SystemProperties.SystemPropertyDescription(ActionRelayOutputTypes.RelayOutputName.ToString(), false, OnvifCameraValueTypes.RelayOutputList.ToString(), ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.One, false, string.Empty),
                                new ConfigurationInterface.SystemProperties.SystemPropertyDescription("ActionIsStoppable", false, ConfigurationInterface.SystemProperties.SystemPropertyDescription.ValueTypeEnum.ValueBoolean, ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.None, false, false.ToString()),
                            },
                            new ConfigurationInterface.SystemProperties.PropertyValueDictionary()
                            {
                                {
                                    OnvifCameraValueTypes.RelayOutputList.ToString(),
                                    ConfigurationInterface.SystemProperties.SystemProperty.TranslateToInternal(m_devices[systemName].RelayOutputs).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList()
                                },
                            }));

                        // Same shape as the activate action. StopAction reverses each of the two
                        // by calling the opposite relay operation.
                        actionDescriptions.Add(new ConfigurationInterface.SystemProperties.TypeDescription(
                            OnvifCameraActionTypes.DeactivateRelayOutput.ToString(),
                            true,
                            new List<ConfigurationInterface.SystemProperties.SystemPropertyDescription>
                            {
                                new ConfigurationInterface.SystemProperties.SystemPropertyDescription(ActionRelayOutputTypes.RelayOutputName.ToString(), false, OnvifCameraValueTypes.RelayOutputList.ToString(), ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.One, false, string.Empty),
                                new ConfigurationInterface.SystemProperties.SystemPropertyDescription("ActionIsStoppable", false, ConfigurationInterface.SystemProperties.SystemPropertyDescription.ValueTypeEnum.ValueBoolean, ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.None, false, false.ToString()),
                            },
                            new ConfigurationInterface.SystemProperties.PropertyValueDictionary()
                            {
                                {
                                    OnvifCameraValueTypes.RelayOutputList.ToString(),
                                    ConfigurationInterface.SystemProperties.SystemProperty.TranslateToInternal(m_devices[systemName].RelayOutputs).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList()
                                },
                            }));
                    }

                    // Offers one property whose values come from AuxiliaryCommandList. There is no
                    // stoppable flag, and StartAction never records these actions in
                    // m_activeActions.
                    if (m_devices[systemName].AuxiliaryCommands.Count > 0)
                    {
                        actionDescriptions.Add(new ConfigurationInterface.SystemProperties.TypeDescription(
                            OnvifCameraActionTypes.AuxiliaryCommand.ToString(),
                            true,
                            new List<ConfigurationInterface.SystemProperties.SystemPropertyDescription>()
                            {
                                new ConfigurationInterface.SystemProperties.SystemPropertyDescription(ActionAuxiliaryCommandTypes.AuxiliaryCommandName.ToString(), false, OnvifCameraValueTypes.AuxiliaryCommandList.ToString(), ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.One, false, string.Empty),
                            },
                            new ConfigurationInterface.SystemProperties.PropertyValueDictionary()
                            {
                                {
                                    OnvifCameraValueTypes.AuxiliaryCommandList.ToString(),
                                    ConfigurationInterface.SystemProperties.SystemProperty.TranslateToInternal(m_devices[systemName].AuxiliaryCommands).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList()
                                },
                            }));
                    }
                }
            }

            return actionDescriptions;
        }

        /// <summary>
        /// Obtains all of the data that can be a trigger for an action for an object.
        /// </summary>
        /// <returns>A list of available triggers.</returns>
        public IReadOnlyCollection<ConfigurationInterface.SystemProperties.TypeDescription> GetTriggers(string systemName)
        {
            // Like GetActions, returns an empty list unless the camera is registered and
            // connected. A connected camera always yields the Connection trigger first, then one
            // description for each camera trigger whose data type is recognised.
            List<ConfigurationInterface.SystemProperties.TypeDescription> triggerDescriptions = new List<ConfigurationInterface.SystemProperties.TypeDescription>();

            lock (m_locker)
            {
                if (m_devices.ContainsKey(systemName) && m_devices[systemName].Connected)
                {
                    // we add an artificial connection change boolean every time
                    triggerDescriptions.Add(new ConfigurationInterface.SystemProperties.TypeDescription(
                            "Connection",
                            true,
                            new List<ConfigurationInterface.SystemProperties.SystemPropertyDescription>
                            {
                                new ConfigurationInterface.SystemProperties.SystemPropertyDescription("EventName", false, OnvifCameraValueTypes.ConnectedList.ToString(), ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.One, false, string.Empty),
                                new ConfigurationInterface.SystemProperties.SystemPropertyDescription("EventValue", false, "BooleanList", ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.One, false, string.Empty),
                                new ConfigurationInterface.SystemProperties.SystemPropertyDescription("RelationalOperator", false, OnvifCameraValueTypes.RelationalOperatorList.ToString(), ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.One, false, string.Empty),
                            },
                            new ConfigurationInterface.SystemProperties.PropertyValueDictionary()
                            {
                                { OnvifCameraValueTypes.ConnectedList.ToString(), new List<string> { "Connected" } },
                                { "BooleanList", ISystemDevice.EVENT_VALUE_BOOLEAN_VALUES_LIST },
                                { OnvifCameraValueTypes.RelationalOperatorList.ToString(), new List<string> { "Equal" } }
                            }));


                    // Each OnvifTriggers entry maps a trigger name to a pair of its event names
                    // and a data type string. The data type alone chooses the description shape,
                    // and the switch compares it exactly and case-sensitively.
                    foreach (KeyValuePair<string, Tuple<List<string>, string>> trigger in m_devices[systemName].OnvifTriggers)
                    {
                        switch (trigger.Value.Item2)
                        {
                            // Boolean triggers compare only by equality against the shared
                            // true/false value list.
                            case "boolean":
                                triggerDescriptions.Add(new ConfigurationInterface.SystemProperties.TypeDescription(
                                    ConfigurationInterface.SystemProperties.SystemProperty.TranslateToInternal(trigger.Key),
                                    true,
                                    new List<ConfigurationInterface.SystemProperties.SystemPropertyDescription>
                                    {
                                            new ConfigurationInterface.SystemProperties.SystemPropertyDescription("EventName", false, LISTNAMEX, ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.One, false, string.Empty),
                                            new ConfigurationInterface.SystemProperties.SystemPropertyDescription("EventValue", false, "BooleanList", ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.One, false, string.Empty),
                                            new ConfigurationInterface.SystemProperties.SystemPropertyDescription("RelationalOperator", false, OnvifCameraValueTypes.RelationalOperatorList.ToString(), ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.One, false, string.Empty),
                                    },
                                    new ConfigurationInterface.SystemProperties.PropertyValueDictionary()
                                    {
                                        { LISTNAMEX, ConfigurationInterface.SystemProperties.SystemProperty.TranslateToInternal(trigger.Value.Item1) },
                                        { "BooleanList", ISystemDevice.EVENT_VALUE_BOOLEAN_VALUES_LIST },
                                        { OnvifCameraValueTypes.RelationalOperatorList.ToString(), new List<string> { "Equal" } }
                                    }));
                                break;
                            // Both spellings map to the same integer description. EventValue is an
                            // integer bounded by the LISTNAMEY pair, 0 and int.MaxValue written
                            // invariantly as 0 and 2147483647, and all six relational operators
                            // are offered.
                            case "int":
                            case "integer":
                                triggerDescriptions.Add(new ConfigurationInterface.SystemProperties.TypeDescription(
                                        ConfigurationInterface.SystemProperties.SystemProperty.TranslateToInternal(trigger.Key),
                                        true,
                                        new List<ConfigurationInterface.SystemProperties.SystemPropertyDescription>
                                        {
                                            new ConfigurationInterface.SystemProperties.SystemPropertyDescription("EventName", false, LISTNAMEX, ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.One, false, string.Empty),
                                            new ConfigurationInterface.SystemProperties.SystemPropertyDescription("EventValue", false, ConfigurationInterface.SystemProperties.SystemPropertyDescription.ValueTypeEnum.ValueInteger, LISTNAMEY, ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.One, false, string.Empty),
                                        new ConfigurationInterface.SystemProperties.SystemPropertyDescription("RelationalOperator", false, OnvifCameraValueTypes.RelationalOperatorList.ToString(), ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.One, false, string.Empty),
                                        },
                                        new ConfigurationInterface.SystemProperties.PropertyValueDictionary()
                                        {
                                            { LISTNAMEX, ConfigurationInterface.SystemProperties.SystemProperty.TranslateToInternal(trigger.Value.Item1) },
                                            { LISTNAMEY, new List<string> { 0.ToString(CultureInfo.InvariantCulture), int.MaxValue.ToString(CultureInfo.InvariantCulture) } },
                                            { OnvifCameraValueTypes.RelationalOperatorList.ToString(), new List<string> { "Equal", "NotEqual", "GreaterThan", "GreaterThanOrEqual", "LessThan", "LessThanOrEqual" } }
                                        }));
                                break;
                            // Same shape as the integer case, with a float value type and an upper
                            // bound of float.MaxValue. It is formatted with the invariant culture,
                            // so the decimal separator and exponent do not vary by locale.
                            case "float":
                                triggerDescriptions.Add(new ConfigurationInterface.SystemProperties.TypeDescription(
                                        ConfigurationInterface.SystemProperties.SystemProperty.TranslateToInternal(trigger.Key),
                                        true,
                                        new List<ConfigurationInterface.SystemProperties.SystemPropertyDescription>
                                        {
                                            new ConfigurationInterface.SystemProperties.SystemPropertyDescription("EventName", false, LISTNAMEX, ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.One, false, string.Empty),
                                            new ConfigurationInterface.SystemProperties.SystemPropertyDescription("EventValue", false, ConfigurationInterface.SystemProperties.SystemPropertyDescription.ValueTypeEnum.ValueFloat, LISTNAMEY, ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.One, false, string.Empty),
                                        new ConfigurationInterface.SystemProperties.SystemPropertyDescription("RelationalOperator", false, OnvifCameraValueTypes.RelationalOperatorList.ToString(), ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.One, false, string.Empty),
                                        },
                                        new ConfigurationInterface.SystemProperties.PropertyValueDictionary()
                                        {
                                            { LISTNAMEX, ConfigurationInterface.SystemProperties.SystemProperty.TranslateToInternal(trigger.Value.Item1) },
                                            { LISTNAMEY, new List<string> { 0.ToString(CultureInfo.InvariantCulture), float.MaxValue.ToString(CultureInfo.InvariantCulture) } },
                                            { OnvifCameraValueTypes.RelationalOperatorList.ToString(), new List<string> { "Equal", "NotEqual", "GreaterThan", "GreaterThanOrEqual", "LessThan", "LessThanOrEqual" } }
                                        }));
                                break;
                            // Triggers without a value type offer only their event names.
                            // EventValue has nothing to choose from, and both the value list and
                            // the operator list are empty.
                            case "xs:no_type":
                                triggerDescriptions.Add(new ConfigurationInterface.SystemProperties.TypeDescription(
                                        ConfigurationInterface.SystemProperties.SystemProperty.TranslateToInternal(trigger.Key),
                                        true,
                                        new List<ConfigurationInterface.SystemProperties.SystemPropertyDescription>
                                        {
                                            new ConfigurationInterface.SystemProperties.SystemPropertyDescription("EventName", false, LISTNAMEX, ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.One, false, string.Empty),
                                            new ConfigurationInterface.SystemProperties.SystemPropertyDescription("EventValue", false, LISTNAMEY, ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.None, false, string.Empty),
                                        new ConfigurationInterface.SystemProperties.SystemPropertyDescription("RelationalOperator", false, OnvifCameraValueTypes.RelationalOperatorList.ToString(), ConfigurationInterface.SystemProperties.SystemPropertyDescription.SystemPropertyList.One, false, string.Empty),
                                        },
                                        new ConfigurationInterface.SystemProperties.PropertyValueDictionary()
                                        {
                                            { LISTNAMEX, ConfigurationInterface.SystemProperties.SystemProperty.TranslateToInternal(trigger.Value.Item1) },
                                            { LISTNAMEY, new List<string>() },
                                            { OnvifCameraValueTypes.RelationalOperatorList.ToString(), new List<string>() }
                                        }));
                                break;
                            // Any other data type is logged and left out, and the remaining
                            // triggers are still described.
                            default:
                                m_logger?.LogWarning("S2SOnvifCamera \"{0}\", trigger type \"{1}\", unknown data type \"{2}\"", systemName, trigger.Key, trigger.Value.Item2);
                                break;
                        }
                    }
                }
            }

            return triggerDescriptions;
        }

        /// <summary>
        /// Prepares the specified logger.
        /// </summary>
        /// <param name="logger">The <see cref="ILogging"/>instance.</param>
        /// <param name="systemDiscovery">The <see cref="ISystemDiscovery"/> instance.</param>
        /// <param name="keyWrapper">The <see cref="IKeyWrapper"/> instance.</param>
        public void Initialize(ILogging logger, ISystemDiscovery systemDiscovery, IKeyWrapper keyWrapper)
        {
            // The arguments are checked in turn and each field is assigned as soon as its argument
            // passes. A null in a later argument therefore throws after the earlier fields have
            // already been stored.
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            m_discovery = systemDiscovery ?? throw new ArgumentNullException(nameof(systemDiscovery));
            m_keyWrapper = keyWrapper ?? throw new ArgumentNullException(nameof(keyWrapper));

            // hook up events
            //
            m_discovery.WSDeviceDiscovered += this.OnWebServicesDeviceDiscovered;
            // Discovery notifications start arriving as soon as these handlers are attached.
            // Shutdown removes both subscriptions again.
            m_discovery.WSDeviceLost += this.OnWebServicesDeviceLost;
        }

        /// <summary>
        /// Disconnects all.
        /// </summary>
        public void Shutdown()
        {
            // Stops discovery reporting first, then shuts down every camera and empties both maps.
            // All of this runs under the lock, so no Connect or discovery handler runs in between.
            lock (m_locker)
            {
                // The null check together with the null assignment means a repeated Shutdown, or
                // one before Initialize, skips the unsubscription.
                if (m_discovery != null)
                {
                    m_discovery.WSDeviceDiscovered -= this.OnWebServicesDeviceDiscovered;
                    m_discovery.WSDeviceLost -= this.OnWebServicesDeviceLost;
                    m_discovery = null;
                }

                foreach (OnvifCamera onvifCamera in m_devices.Values)
                {
                    onvifCamera.Shutdown();
                }

                // Clearing the discovery cache means a device seen again after a new Initialize is
                // reported as newly discovered.
                m_devices.Clear();
                m_discoveredDevices.Clear();
            }
        }

        /// <summary>
        /// Starts an action
        /// </summary>
        /// <param name="systemName">The name of the system on which the action must be executed</param>
        /// <param name="actionType">The type of action to be executed</param>
        /// <param name="actionName">The name of action to be executed</param>
        /// <param name="properties">The properties related to the action. The meaning depends on the individual S2SMessagePort interface implementation</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="properties"/> is <see langword="null"/>.</exception>
        public void StartAction(string systemName, string actionType, string actionName, ICollection<ConfigurationInterface.SystemProperties.SystemProperty> properties)
        {
            // sanity check
            //
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            // The action runs under the lock, so a concurrent Disconnect cannot dispose the camera
            // between the Connected check and the camera call.
            lock (m_locker)
            {
                // sanity check, (can happen due to race conditions elsewhere)
                if (!string.IsNullOrWhiteSpace(systemName) && !string.IsNullOrWhiteSpace(actionType) && m_devices.ContainsKey(systemName) && m_devices[systemName].Connected)
                {
                    // Read once for the whole call; only the two relay cases use it.
                    bool isActionStoppable = S2SOnvifCamera.IsActionStoppable(properties);

                    // Action types are matched by enum member name, case-sensitively. An unknown
                    // type is ignored without logging, as are an unknown or disconnected system
                    // and a blank name or type.
                    if (Enum.TryParse(actionType, out OnvifCameraActionTypes actionTypeAsEnum))
                    {
                        switch (actionTypeAsEnum)
                        {
                            // Home position needs no properties. Its result is not checked, and it
                            // is never recorded as stoppable.
                            case OnvifCameraActionTypes.GotoHomeposition:
                                m_devices[systemName].GotoHomePosition();
                                break;
                            case OnvifCameraActionTypes.GotoPredefinedPosition:
                                {
                                    // If several properties carry the preset name, the last one
                                    // wins. A missing or blank name skips the call without a
                                    // warning.
                                    string presetName = string.Empty;
                                    foreach (ConfigurationInterface.SystemProperties.SystemProperty actionProperty in properties)
                                    {
                                        if (actionProperty.Name.Equals(ActionGotoPredefinedPositionPropertyTypes.Presetname.ToString(), StringComparison.OrdinalIgnoreCase))
                                        {
                                            presetName = ConfigurationInterface.SystemProperties.SystemProperty.TranslateToExternal(actionProperty.Value);
                                        }
                                    }

                                    if (!string.IsNullOrWhiteSpace(presetName) && !m_devices[systemName].GotoPreset(presetName))
                                    {
                                        m_logger?.LogWarning("Onvif \"{0}\" Failed to goto preset \"{1}\"", systemName, presetName);
                                    }
                                }
                                break;
                            case OnvifCameraActionTypes.ActivateRelayOutput:
                                {
                                    // Starts as null rather than empty. IsNullOrWhiteSpace below
                                    // treats both the same, so a missing relay name skips the call
                                    // silently.
                                    string relayOutputName = null;
                                    foreach (ConfigurationInterface.SystemProperties.SystemProperty actionProperty in properties)
                                    {
                                        if (actionProperty.Name.Equals(ActionRelayOutputTypes.RelayOutputName.ToString(), StringComparison.OrdinalIgnoreCase))
                                        {
                                            relayOutputName = ConfigurationInterface.SystemProperties.SystemProperty.TranslateToExternal(actionProperty.Value);
                                        }
                                    }

                                    // A relay is remembered for StopAction only when the camera
                                    // reports success and the action was marked stoppable. A
                                    // failed activation is logged and leaves m_activeActions
                                    // unchanged.
                                    if (!string.IsNullOrWhiteSpace(relayOutputName))
                                    {
                                        if (!m_devices[systemName].ActivateRelayOutput(relayOutputName))
                                        {
                                            m_logger?.LogWarning("Onvif \"{0}\" Failed to activate relay output \"{1}\"", systemName, relayOutputName);
                                        }
                                        else if (isActionStoppable)
                                        {
                                            // Keyed by action name, so a StopAction for that name
                                            // deactivates this relay. For example, starting action
                                            // Door1 on relay R1 of system S stores Door1 with S
                                            // and R1.
                                            m_activeActions[actionName] = new OnvifRelayOutput(systemName, relayOutputName);
                                        }
                                    }
                                }
                                break;
                            case OnvifCameraActionTypes.DeactivateRelayOutput:
                                {
                                    // Mirror of the activate case. Success on a stoppable action
                                    // records the relay, so StopAction can switch it back on.
                                    string relayOutputName = null;
                                    foreach (ConfigurationInterface.SystemProperties.SystemProperty actionProperty in properties)
                                    {
                                        if (actionProperty.Name.Equals(ActionRelayOutputTypes.RelayOutputName.ToString(), StringComparison.OrdinalIgnoreCase))
                                        {
                                            relayOutputName = ConfigurationInterface.SystemProperties.SystemProperty.TranslateToExternal(actionProperty.Value);
                                        }
                                    }

                                    if (!string.IsNullOrWhiteSpace(relayOutputName))
                                    {
                                        if (!m_devices[systemName].DeactivateRelayOutput(relayOutputName))
                                        {
                                            m_logger?.LogWarning("Onvif \"{0}\" Failed to deactivate relay output \"{1}\"", systemName, relayOutputName);
                                        }
                                        else if (isActionStoppable)
                                        {
                                            m_activeActions[actionName] = new OnvifRelayOutput(systemName, relayOutputName);
                                        }
                                    }
                                }
                                break;
                            case OnvifCameraActionTypes.AuxiliaryCommand:
                                {
                                    // Auxiliary commands are sent once and never recorded in
                                    // m_activeActions, so a StopAction for them finds nothing to
                                    // undo under their name.
                                    string auxiliaryCommandText = null;
                                    foreach (ConfigurationInterface.SystemProperties.SystemProperty actionProperty in properties)
                                    {
                                        if (actionProperty.Name.Equals(ActionAuxiliaryCommandTypes.AuxiliaryCommandName.ToString(), StringComparison.OrdinalIgnoreCase))
                                        {
                                            auxiliaryCommandText = ConfigurationInterface.SystemProperties.SystemProperty.TranslateToExternal(actionProperty.Value);
                                        }
                                    }

                                    if (!string.IsNullOrWhiteSpace(auxiliaryCommandText) && !m_devices[systemName].SendAuxiliaryCommands(auxiliaryCommandText))
                                    {
                                        m_logger?.LogWarning("Onvif \"{0}\" Failed to send auxiliary command \"{1}\"", systemName, auxiliaryCommandText);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops an action
        /// </summary>
        /// <param name="systemName">The name of the system on which the action must be executed</param>
        /// <param name="actionType">The type of action to be executed</param>
        /// <param name="actionName">The name of action to be executed</param>
        public void StopAction(string systemName, string actionType, string actionName)
        {
            // Does nothing unless the system is still registered and this action name was recorded
            // by StartAction. Once inside, the recorded entry is removed at the end whether the
            // undo succeeded, failed or the type did not parse, so a failed stop is not retried.
            lock (m_locker)
            {
                // sanity check, (can happen due to race conditions elsewhere)
                if (m_devices.ContainsKey(systemName) && m_activeActions.ContainsKey(actionName) == true)
                {
                    // The action type passed here decides the undo, not what was recorded. The
                    // recorded entry must be an OnvifRelayOutput, or the undo is skipped without
                    // logging.
                    if (Enum.TryParse(actionType, out OnvifCameraActionTypes actionTypeAsEnum))
                    {
                        switch (actionTypeAsEnum)
                        {
                            // actions that support stoppable by duration
                            case OnvifCameraActionTypes.ActivateRelayOutput:
                            {
                                // Stopping an activation deactivates the same relay.
                                OnvifRelayOutput activateRelayOutputProperties = m_activeActions[actionName] as OnvifRelayOutput;
                                if (activateRelayOutputProperties != null && !m_devices[systemName].DeactivateRelayOutput(ConfigurationInterface.SystemProperties.SystemProperty.TranslateToExternal(activateRelayOutputProperties.RelayName)))
                                {
                                    m_logger?.LogError("StopAction {0} failed for relay output {1}", systemName, activateRelayOutputProperties.RelayName);
                                }
                            }
                            break;

                            case OnvifCameraActionTypes.DeactivateRelayOutput:
                            {
                                OnvifRelayOutput deactivateRelayOutputProperties = m_activeActions[actionName] as OnvifRelayOutput;
                                // Stopping a deactivation switches the relay back on.
                                if (deactivateRelayOutputProperties != null && !m_devices[systemName].ActivateRelayOutput(ConfigurationInterface.SystemProperties.SystemProperty.TranslateToExternal(deactivateRelayOutputProperties.RelayName)))
                                {
                                    m_logger?.LogError("StopAction {0} failed for relay output {1}", systemName, deactivateRelayOutputProperties.RelayName);
                                }
                            }
                            break;

                            default:
                                // Reached when a recorded entry exists under this name but the
                                // given type has no undo, for example GotoHomeposition. The entry
                                // is still removed afterwards.
                                m_logger?.LogError("Cannot stop actionType=\"{0}\" (not supported), actionName=\"{1}\"", actionTypeAsEnum, actionName);
                                break;
                        }
                    }

                    // remove any application
                    m_activeActions.Remove(actionName);
                }
            }
        }

        /// <summary>
        /// The System discovered event
        /// <see cref="ISystemDevice.OnSystemDiscovered"/>
        /// </summary>
        public event EventHandler<SystemDiscoveredEventArgs> OnSystemDiscovered;

        /// <summary>
        /// The System lost event
        /// <see cref="ISystemDevice.OnSystemLost"/>
        /// </summary>
        public event EventHandler<SystemDiscoveredEventArgs> OnSystemLost;

        /// <summary>
        /// The System connected event
        /// <see cref="ISystemDevice.OnSystemConnected"/>
        /// </summary>
        public event EventHandler<SystemConnectedEventArgs> OnSystemConnected;

        /// <summary>
        /// The System disconnected event
        /// <see cref="ISystemDevice.OnSystemDisconnected"/>
        /// </summary>
        public event EventHandler<SystemDisconnectedEventArgs> OnSystemDisconnected;

        /// <summary>
        /// The System events changed event
        /// <see cref="ISystemDevice.OnSystemEventChanged"/>
        /// </summary>
        public event EventHandler<EventChangedEventArgs> OnSystemEventChanged;

        /// <summary>
        /// The System single shot fired event
        /// <see cref="ISystemDevice.OnSystemSingleShotFired"/>
        /// </summary>
        public event EventHandler<EventChangedEventArgs> OnSystemSingleShotFired;

        #endregion ISystemDevice

        #region Device Event

        /// <summary>
        /// A configuration change re-announces the camera through OnSystemConnected, with actions
        /// and triggers rebuilt at that moment, so listeners get the camera's current presets,
        /// relays, commands and triggers. Senders that are not an OnvifCamera are ignored.
        /// </summary>
        private void OnOnvifConfigurationChanged(object sender, EventArgs e)
        {
            if (sender is OnvifCamera onvifCamera)
            {
                this.OnSystemConnected?.Invoke(this, new SystemConnectedEventArgs(m_systemTypeName, onvifCamera.Name, GetActions(onvifCamera.Name), GetTriggers(onvifCamera.Name)));
            }
        }

        private void OnOnvifLoggingChanged(object sender, OnvifLoggingEventArgs e)
        {
            // Maps the camera's four log levels onto the logger; any other level value is dropped.
            switch (e.Level)
            {
                case OnvifLoggingEventArgs.OnvifLoggingLevelEnum.Debug:
                    this.m_logger?.LogDebug(e.Logging);
                    break;
                case OnvifLoggingEventArgs.OnvifLoggingLevelEnum.Information:
                    this.m_logger?.LogInfo(e.Logging);
                    break;
                case OnvifLoggingEventArgs.OnvifLoggingLevelEnum.Warning:
                    this.m_logger?.LogWarning(e.Logging);
                    break;
                case OnvifLoggingEventArgs.OnvifLoggingLevelEnum.Error:
                    this.m_logger?.LogError(e.Logging);
                    break;
            }
        }

        /// <summary>
        /// Forwards a trigger change under this adapter's type name. Trigger type and name go
        /// through TranslateToInternal, in the same way as the trigger names GetTriggers publishes.
        /// </summary>
        private void OnOnvifTriggerChanged(object sender, OnvifTriggerChangedEventArgs e)
        {
            this.OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(
                m_systemTypeName,
                e.Name,
                e.ConnectionUrl.ToString(),
                ConfigurationInterface.SystemProperties.SystemProperty.TranslateToInternal(e.TriggerType),
                ConfigurationInterface.SystemProperties.SystemProperty.TranslateToInternal(e.TriggerName),
                e.TriggerValue));
        }

        /// <summary>
        /// Same payload as OnOnvifTriggerChanged, but raised as OnSystemSingleShotFired, so
        /// listeners receive the two kinds through separate events.
        /// </summary>
        private void OnOnvifSingleShotFired(object sender, OnvifTriggerChangedEventArgs e)
        {
            this.OnSystemSingleShotFired?.Invoke(this, new EventChangedEventArgs(
                m_systemTypeName,
                e.Name,
                e.ConnectionUrl.ToString(),
                ConfigurationInterface.SystemProperties.SystemProperty.TranslateToInternal(e.TriggerType),
                ConfigurationInterface.SystemProperties.SystemProperty.TranslateToInternal(e.TriggerName),
                e.TriggerValue));
        }

        private void OnCameraConnected(object sender, OnvifCameraConnectionChangedEventArgs e)
        {
            // A connect report carries the current actions and triggers. These come back empty if
            // the camera's Connected property is not yet true when GetActions and GetTriggers run.
            if (e.Connected == true)
            {
                this.OnSystemConnected?.Invoke(this, new SystemConnectedEventArgs(m_systemTypeName, e.Name, GetActions(e.Name), GetTriggers(e.Name)));
            }
            else
            {
                // A lost connection is reported without removing the camera from m_devices, so the
                // camera stays managed and its handlers stay attached for a later connect report.
                this.OnSystemDisconnected?.Invoke(this, new SystemDisconnectedEventArgs(m_systemTypeName, e.Name));
            }
        }

        #endregion

        #region WebService Device Event

        private void OnWebServicesDeviceDiscovered(object sender, WSDiscoveredDeviceEventArgs e)
        {
            bool bDiscoveredDevicesListChanged = false;

            lock (m_locker)
            {
                // A new UniqueId is stored. A known one is replaced only when the stored payload
                // is not Equal to the new one. Either path sets the flag that leads to one
                // OnSystemDiscovered, and an equal repeat raises nothing.
                if (m_discoveredDevices.ContainsKey(e.UniqueId) == false)
                {
                    m_discoveredDevices.Add(e.UniqueId, e);
                    bDiscoveredDevicesListChanged = true;
                }

                if (m_discoveredDevices[e.UniqueId].Equals(e) == false)
                {
                    m_discoveredDevices[e.UniqueId] = e;
                    bDiscoveredDevicesListChanged = true;
                }
            }

            // The event is raised after the lock is released, so listener code never runs while
            // m_locker is held. The properties sent carry empty credentials and Connect as False,
            // so passing the discovered set to Connect as is would disconnect rather than connect.
            if (bDiscoveredDevicesListChanged == true)
            {
                // build a name
                string displayName = string.Empty;
                // The display name is the host name followed by the MAC address, or by the
                // UniqueId when no MAC was reported. For example, host cam1 with UniqueId u1 and a
                // blank MAC gives cam1 u1.
                Uri connectionUri = null;
                try
                {
                    // new Uri throws UriFormatException for a malformed address. That is logged
                    // and leaves displayName empty for the fall-back below.
                    connectionUri = new Uri(e.Address);
                    string hn = OnvifCamera.GetHostname(connectionUri);
                    m_logger?.LogDebug("hm for {0} is {1}", connectionUri, hn);
                    // GetHostname is called again here; the earlier result was only logged.
                    displayName = $"{OnvifCamera.GetHostname(connectionUri)} {(string.IsNullOrWhiteSpace(e.MACAddress) == true ? e.UniqueId : e.MACAddress)}";
                }
                catch (UriFormatException)
                {
                    m_logger?.LogError("Uriformatexception for {0}", e.Address);
                }

                // fall back
                if (string.IsNullOrWhiteSpace(displayName) == true)
                {
                    // Without a usable address, the name is just the MAC address, or the UniqueId
                    // when the MAC is blank too.
                    displayName = (string.IsNullOrWhiteSpace(e.MACAddress) == true) ? e.UniqueId : e.MACAddress;
                }

                // send event
                this.OnSystemDiscovered?.Invoke(this, new SystemDiscoveredEventArgs(
                    m_systemTypeName,
                    e.UniqueId,
                    displayName,
                    e.Address,
                    new List<ConfigurationInterface.SystemProperties.SystemProperty>
                    {
                        new ConfigurationInterface.SystemProperties.SystemProperty(OnvifCameraConnectionPropertyTypes.Manufacturer.ToString(), e.Manufacturer, true),
                        new ConfigurationInterface.SystemProperties.SystemProperty(OnvifCameraConnectionPropertyTypes.Hardware.ToString(), e.Hardware, true),
                        new ConfigurationInterface.SystemProperties.SystemProperty(OnvifCameraConnectionPropertyTypes.MACAddress.ToString(), e.MACAddress, true),
                        new ConfigurationInterface.SystemProperties.SystemProperty(OnvifCameraConnectionPropertyTypes.ConnectionUrl.ToString(), e.Address, true),
                        new ConfigurationInterface.SystemProperties.SystemProperty(OnvifCameraConnectionPropertyTypes.UserName.ToString(), string.Empty, false),
                        new ConfigurationInterface.SystemProperties.SystemProperty(OnvifCameraConnectionPropertyTypes.Password.ToString(), string.Empty, false),
                        new ConfigurationInterface.SystemProperties.SystemProperty(OnvifCameraConnectionPropertyTypes.Connect.ToString(), false.ToString(), false),
                    }));
            }
        }

        private void OnWebServicesDeviceLost(object sender, LostDeviceEventArgs e)
        {
            // Forgets the cached payload, so a later discovery of the same id is reported as new.
            lock (m_locker)
            {
                if (m_discoveredDevices.ContainsKey(e.Identification))
                {
                    m_discoveredDevices.Remove(e.Identification);
                }
            }

            // OnSystemLost is raised even for ids that were never cached. It uses the
            // identification as the id, display name and address, and passes no properties.
            this.OnSystemLost?.Invoke(this, new SystemDiscoveredEventArgs(m_systemTypeName, e.Identification, e.Identification, e.Identification, null));
        }

        #endregion

        #region Support

        /// <summary>
        /// Determines whether the action can be stopped or not.
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <returns>true if the action can be stopped.</returns>
        private static bool IsActionStoppable(ICollection<ConfigurationInterface.SystemProperties.SystemProperty> properties)
        {
            // A missing collection, a missing ActionIsStoppable property or an unparsable value
            // all give false. bool.TryParse accepts True or False in any letter case, so the
            // description default written by false.ToString() parses back as false.
            bool isActionStoppable = false;

            if (properties != null)
            {
                ConfigurationInterface.SystemProperties.SystemProperty duration = ConfigurationInterface.SystemProperties.SystemProperty.GetProperty(properties, "ActionIsStoppable");
                if (duration != null && bool.TryParse(duration.Value, out isActionStoppable) == false)
                {
                    isActionStoppable = false;
                }
            }

            return isActionStoppable;
        }

        #endregion

        #region Private types

        /// <summary>
        /// The DeviceConnectionProperties class
        /// </summary>
        private class DeviceConnectionProperties
        {
            #region public

            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="DeviceConnectionProperties"/> has error.
            /// </summary>
            /// <value>
            /// <c>true</c> if has error; otherwise, <c>false</c>.
            /// </value>
            public bool Error
            {
                get { return m_bError; }
                set { m_bError = value; }
            }

            /// <summary>
            /// Gets or sets the connection URL.
            /// </summary>
            /// <value>
            /// The connection URL.
            /// </value>
            public Uri ConnectionUrl
            {
                get { return m_connectionUrl; }
                set { m_connectionUrl = value; }
            }

            /// <summary>
            /// Gets or sets the username.
            /// </summary>
            /// <value>
            /// The username.
            /// </value>
            public string Username
            {
                get { return m_username; }
                set { m_username = value; }
            }

            /// <summary>
            /// Gets or sets the password.
            /// </summary>
            /// <value>
            /// The password.
            /// </value>
            public string Password
            {
                get { return m_password; }
                set { m_password = value; }
            }

            /// <summary>
            /// Gets or sets the connect.
            /// </summary>
            /// <value>
            /// The connect.
            /// </value>
            public bool Connect
            {
                get { return m_bConnect; }
                set { m_bConnect = value; }
            }

            /// <summary>
            /// Parses the specified connection properties.
            /// </summary>
            /// <param name="connectionProperties">The connection properties.</param>
            /// <returns></returns>
            public static DeviceConnectionProperties Parse(ICollection<ConfigurationInterface.SystemProperties.SystemProperty> connectionProperties)
            {
                // Returns null only for a null collection. Otherwise it returns an instance whose
                // Error flag records any malformed entry, and property names it does not recognise
                // are skipped.
                DeviceConnectionProperties dcp = null;

                if (connectionProperties != null)
                {
                    dcp = new DeviceConnectionProperties();

                    foreach (ConfigurationInterface.SystemProperties.SystemProperty sp in connectionProperties)
                    {
                        // Names are matched case-sensitively against the connection enum.
                        // Manufacturer, Hardware and MACAddress parse but have no case, so only
                        // the URL, the credentials and Connect affect the result. A repeated
                        // property overwrites the earlier value, but an Error set earlier stays
                        // set.
                        if (Enum.TryParse(sp.Name, out OnvifCameraConnectionPropertyTypes onvifCameraConnectionPropertyTypeAsEnum))
                        {
                            switch (onvifCameraConnectionPropertyTypeAsEnum)
                            {
                                case OnvifCameraConnectionPropertyTypes.ConnectionUrl:
                                    {
                                        // Exactly one value is required, and new Uri must accept
                                        // it. Zero values, several values or a malformed one set
                                        // Error and leave ConnectionUrl null, so Connect ignores
                                        // the set.
                                        if (sp.Values.Count == 1)
                                        {
                                            try
                                            {
                                                dcp.ConnectionUrl = new Uri(sp.Values[0]);
                                            }
                                            catch (UriFormatException)
                                            {
                                                dcp.Error = true;
                                            }
                                        }
                                        else
                                        {
                                            dcp.Error = true;
                                        }
                                    }
                                    break;
                                case OnvifCameraConnectionPropertyTypes.UserName:
                                    // No value means an empty user name, and more than one value
                                    // is an error. Password below follows the same rule.
                                    if (sp.Values.Count == 0)
                                    {
                                        dcp.Username = string.Empty;
                                    }
                                    else if (sp.Values.Count == 1)
                                    {
                                        dcp.Username = sp.Values[0];
                                    }
                                    else
                                    {
                                        dcp.Error = true;
                                    }
                                    break;
                                case OnvifCameraConnectionPropertyTypes.Password:
                                    if (sp.Values.Count == 0)
                                    {
                                        dcp.Password = string.Empty;
                                    }
                                    else if (sp.Values.Count == 1)
                                    {
                                        dcp.Password = sp.Values[0];
                                    }
                                    else
                                    {
                                        dcp.Error = true;
                                    }
                                    break;
                                case OnvifCameraConnectionPropertyTypes.Connect:
                                    {
                                        // An entry with no value means do not connect, while a
                                        // missing Connect property keeps the default of true. A
                                        // value that bool.TryParse rejects sets Error.
                                        if (sp.Values.Count == 0)
                                        {
                                            dcp.Connect = false;
                                        }
                                        else if (sp.Values.Count == 1)
                                        {
                                            if (bool.TryParse(sp.Values[0], out bool b) == false)
                                            {
                                                dcp.Error = true;
                                            }
                                            else
                                            {
                                                dcp.Connect = b;
                                            }
                                        }
                                        else
                                        {
                                            dcp.Error = true;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }

                return dcp;
            }

            #endregion public

            #region private

            /// <summary>
            /// Private, so instances come only from Parse. The field initialisers give an empty
            /// user name and password, no URL, no error and Connect true.
            /// </summary>
            private DeviceConnectionProperties()
            {
            }

            /// <summary>
            /// The m b error
            /// </summary>
            private bool m_bError = false;

            /// <summary>
            /// The m connection URL
            /// </summary>
            private Uri m_connectionUrl = null;

            /// <summary>
            /// The username
            /// </summary>
            private string m_username = string.Empty;

            /// <summary>
            /// The password
            /// </summary>
            private string m_password = string.Empty;

            /// <summary>
            /// The connect
            /// </summary>
            private bool m_bConnect = true;

            #endregion private
        };

        /// <summary>
        /// Member names are the action type strings published by GetActions and parsed back in
        /// StartAction and StopAction, so renaming a member changes the strings callers must send.
        /// </summary>
        private enum OnvifCameraActionTypes
        {
            GotoHomeposition,
            GotoPredefinedPosition,
            ActivateRelayOutput,
            DeactivateRelayOutput,
            AuxiliaryCommand,
        }

        /// <summary>
        /// Names of the value lists referenced from property descriptions. Each dictionary key must
        /// match the string that a description names as its value source.
        /// </summary>
        private enum OnvifCameraValueTypes
        {
            ConnectedList,
            RelationalOperatorList,
            PresetNameList,
            RelayOutputList,
            AuxiliaryCommandList,
        }

        /// <summary>
        /// Connection property names, used both in descriptions and discovery payloads and when
        /// parsing. Manufacturer, Hardware and MACAddress are published but ignored by Parse.
        /// </summary>
        private enum OnvifCameraConnectionPropertyTypes
        {
            Manufacturer,
            Hardware,
            MACAddress,
            ConnectionUrl,
            UserName,
            Password,
            Connect,
        }

        /// <summary>
        /// Property name the preset action declares and StartAction looks up case-insensitively.
        /// </summary>
        private enum ActionGotoPredefinedPositionPropertyTypes
        {
            Presetname,
        }

        /// <summary>
        /// Property name shared by both relay actions, looked up case-insensitively in StartAction.
        /// </summary>
        private enum ActionRelayOutputTypes
        {
            RelayOutputName,
        }

        /// <summary>
        /// Property name the auxiliary command action declares and StartAction looks up
        /// case-insensitively.
        /// </summary>
        private enum ActionAuxiliaryCommandTypes
        {
            AuxiliaryCommandName,
        }

        #endregion
    };
}
