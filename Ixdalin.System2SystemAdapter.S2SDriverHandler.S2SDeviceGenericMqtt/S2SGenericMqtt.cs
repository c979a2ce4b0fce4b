/*
 * Exposes MQTT topics as a system device that a host can drive through ISystemDevice, using one
 * shared GenericMqttDriver for every configured instance. Connect parses the connection
 * properties, creates a GenericMqttDevice per instance name under its root topic and stores it in
 * m_devices. The device's message events are turned into OnSystemEventChanged, and broker
 * connection changes are reported per device. GetActions and GetTriggers build descriptions of
 * what each instance offers from the topics its device currently knows. Initialize must run first,
 * since it hooks and starts the shared client that devices and StartAction publish through;
 * m_locker serializes every change to m_devices.
 */
namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceGenericMqtt
{
    using Ixdalin.CalnoTor.Utilities;
    using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
    using Ixdalin.System2SystemAdapter.S2SInterfaces;
    using Ixdalin.Omneo.Helpers;

    using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;
    using Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceGenericMqtt.PayloadParser;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Implements the S2S GenericMqtt device.
    /// </summary>
    public class S2SGenericMqtt : BaseClass, ISystemDevice
    {
        //----------------------------------------------------------------------------------------------------------------
        #region Private ENUMS
        //----------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// GenericMqtt Action Types.
        /// </summary>
        private enum GenericMqttActionTypes
        {
            /// <summary>
            /// The only action type. GetActions advertises it through nameof, and StartAction maps
            /// the incoming actionType string back to it with Enum.TryParse.
            /// </summary>
            PublishMessage,
        }


        /// <summary>
        /// PublishMessage Property Types.
        /// </summary>
        private enum ActionPublishMessagePropertyTypes
        {
            /// <summary>
            /// Property names of the PublishMessage action. GetActions declares them, and
            /// StartAction reads them back from the caller's properties by the same nameof strings.
            /// </summary>
            Topic,
            Message,
            /// <summary>
            /// Read only for actions whose name doesn't start with "TEST_ACTION_"; for those,
            /// StartAction publishes with retained set to false.
            /// </summary>
            Retained
        }

        /// <summary>
        /// GenericMqtt Connection Property Types.
        /// </summary>
        private enum GenericMqttConnectionPropertyTypes
        {
            /// <summary>
            /// Matched by name in DeviceConnectionProperties.Parse and declared by
            /// ConnectionProperties as the single connection property; Connect ignores any instance
            /// whose value is empty or whitespace.
            /// </summary>
            RootTopic,
            /// <summary>
            /// Parsed by DeviceConnectionProperties.Parse but not listed in ConnectionProperties. A
            /// false value makes Connect remove the instance instead of creating it.
            /// </summary>
            Connect,
        }

        /// <summary>
        /// GenericMqtt Value Property Types.
        /// </summary>
        private enum GenericMqttValueTypes
        {
            ConnectedList,
            /// <summary>
            /// Key for the allowed relational operators in every trigger's value dictionary.
            /// Boolean triggers offer only Equal, string triggers Equal and NotEqual, and float
            /// triggers all six comparisons.
            /// </summary>
            RelationalOperatorList,
            /// <summary>
            /// Each of these three keys gets a copy of every topic key in the device's TopicEvents,
            /// so the Boolean, float and string triggers offer the same event names.
            /// </summary>
            MqttBooleanList,
            MqttFloatList,
            MqttStringList,
            /// <summary>
            /// These three keys get the names collected from the nested payload entries of
            /// TopicEvents, split by MqttPayloadValueType, rather than the topic keys.
            /// </summary>
            MqttPayloadBooleanList,
            MqttPayloadFloatList,
            MqttPayloadStringList
        }

        /// <summary>
        /// GenericMqtt Trigger Types.
        /// </summary>
        private enum GenericMqttTriggerTypes
        {
            /// <summary>
            /// Trigger type names. GetTriggers advertises them, and the message handlers pass the
            /// matching name in each EventChangedEventArgs so the host can tie an event to its
            /// trigger.
            /// </summary>
            BooleanValue,
            FloatValue,
            StringValue,
            /// <summary>
            /// The Payload triggers are raised by the device's Sub message events, while the first
            /// three come from its plain message events.
            /// </summary>
            PayloadBooleanValue,
            PayloadFloatValue,
            PayloadStringValue,
        }

        //----------------------------------------------------------------------------------------------------------------
        #endregion
        #region PRIVATE CLASS: DeviceConnectionProperties
        //----------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Device Connection Propertids helper class.
        /// </summary>
        private class DeviceConnectionProperties
        {
            //--
            private bool m_bError;
            //--
            private string m_rootTopic = string.Empty;
            /// <summary>
            /// Defaults to true, so a property set with no Connect entry still creates the instance
            /// as long as RootTopic is usable.
            /// </summary>
            private bool m_bConnect = true;
            //--

            //--
            private DeviceConnectionProperties()
            {
            }
            //--

            /// <summary>
            /// Gets/sets Error State.
            /// </summary>
            public bool Error
            {
                get
                {
                    return m_bError;
                }
                set
                {
                    // Only Parse sets this, and only to true; once an entry fails, later entries
                    // can't clear it.
                    m_bError = value;
                }
            }
            //--

            //--
            /// <summary>
            /// Gets/sets the RootTopic.
            /// </summary>
            public string RootTopic
            {
                get
                {
                    return m_rootTopic;
                }
                set
                {
                    m_rootTopic = value;
                }
            }
            //--

            //--
            /// <summary>
            /// Gets/sets the Connect option.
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
            //--


            public static DeviceConnectionProperties? Parse(ICollection<SystemProperty> connectionProperties)
            {
                // Stays null only when the collection is null; Connect treats a null result like a
                // failed parse and does nothing.
                DeviceConnectionProperties? retVal = null;
                if (connectionProperties != null)
                {
                    // The private constructor means instances come only from here, with RootTopic
                    // empty, Connect true and Error false before any entry is read.
                    retVal = new DeviceConnectionProperties();
                    // Entries are applied in collection order, so a repeated property name
                    // overwrites the value from an earlier entry, while an Error raised by any
                    // entry stays set.
                    foreach (SystemProperty systemProperty in connectionProperties)
                    {
                        // Entries whose name isn't a member of the enum are skipped without error.
                        // Enum.TryParse compares case-sensitively here and also accepts numeric
                        // strings, which then go through the switch like any other value.
                        if (Enum.TryParse(systemProperty.Name, out GenericMqttConnectionPropertyTypes propertyType))
                        {
                            switch (propertyType)
                            {
                                case GenericMqttConnectionPropertyTypes.RootTopic:
                                    // With no values the root topic becomes empty, which Connect
                                    // rejects through its IsNullOrWhiteSpace check, so the
                                    // instance isn't created.
                                    if (systemProperty.Values.Count == 0)
                                    {
                                        retVal.RootTopic = string.Empty;
                                    }
                                    else if (systemProperty.Values.Count == 1)
                                    {
                                        // Exactly one value is taken as the root topic. The
                                        // null-forgiving operator only silences the compiler; a
                                        // null value would still be stored and then rejected by
                                        // Connect's whitespace check.
                                        retVal.RootTopic = systemProperty.Values[0]!;
                                    }
                                    else
                                    {
                                        // More than one root topic is ambiguous and marks the
                                        // whole set as failed, so Connect ignores the request.
                                        retVal.Error = true;
                                    }
                                    break;
                                case GenericMqttConnectionPropertyTypes.Connect:
                                    // An empty Connect property counts as false, so Connect
                                    // removes the instance instead of creating it.
                                    if (systemProperty.Values.Count == 0)
                                    {
                                        retVal.Connect = false;
                                    }
                                    else if (systemProperty.Values.Count == 1)
                                    {
                                        // bool.TryParse ignores case and surrounding whitespace,
                                        // so "True" and " false " parse, while "1" or "yes" fail
                                        // and set Error.
                                        if (bool.TryParse(systemProperty.Values[0], out bool bVal))
                                        {
                                            retVal.Connect = bVal;
                                        }
                                        else
                                        {
                                            retVal.Error = true;
                                        }
                                    }
                                    else
                                    {
                                        // Two or more values for Connect also fail the whole set.
                                        retVal.Error = true;
                                    }
                                    break;
                            }
                        }
                    }
                }
                // A non-null result can still carry Error = true; Connect checks Error and
                // RootTopic before it acts.
                return retVal;
            }
        }
        //----------------------------------------------------------------------------------------------------------------
        #endregion
        //----------------------------------------------------------------------------------------------------------------


        //----------------------------------------------------------------------------------------------------------------
        //Mqtt client
        private readonly GenericMqttDriver m_client = new GenericMqttDriver();
        /// <summary>
        /// Guards m_devices and the writes to m_bConnected. C# lock is reentrant on the same
        /// thread, so Connect can call Disconnect, GetActions and GetTriggers while already holding
        /// it.
        /// </summary>
        private readonly object m_locker = new object();
        /// <summary>
        /// Keyed by the instance name given to Connect with the default ordinal, case-sensitive
        /// string comparer, so names differing only in case are separate devices.
        /// </summary>
        private readonly Dictionary<string, GenericMqttDevice> m_devices = new Dictionary<string, GenericMqttDevice>();

        //----------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Holds the system type name
        /// </summary>
        private readonly string m_systemTypeName;
        /// <summary>
        /// Holds the MQTT instance
        /// </summary>
        private readonly IMqttCommunication m_mqttCommunication;
        /// <summary>
        /// Holds the MQTT broker name
        /// </summary>
        private readonly string m_mqttBroker;
        /// <summary>
        /// Holds the MQTT broker port
        /// </summary>
        private readonly int m_mqttBrokerPort;
        /// <summary>
        /// Holds the MQTT TLS flag
        /// </summary>
        private readonly bool m_mqttUseTls;
        /// <summary>
        /// Holds the MQTT Username
        /// </summary>
        private readonly string m_mqttUsername;
        /// <summary>
        /// Holds the MQTT user's client id
        /// </summary>
        private readonly string m_mqttUsersClientid;
        /// <summary>
        /// Indicates the current broker connection state
        /// </summary>
        private bool m_bConnected;
        /// <summary>
        /// Logger
        /// </summary>
        private ILogging? m_logger;
        //----------------------------------------------------------------------------------------------------------------
        #region Constructors
        //----------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="systemTypeName">This driver's system type</param>
        /// <param name="mqttCommunication">The MQTT interface to be used for the common MQTT client</param>
        /// <param name="mqttBroker">The broker name to connect to</param>
        /// <param name="mqttBrokerPort">The broker port</param>
        /// <param name="mqttUseTls">Flag for TLS use (TLS ON=true)</param>
        /// <param name="mqttUsername">The broker username</param>
        /// <param name="mqttUsersClientid">The user's clientid</param>
        /// <exception cref="ArgumentNullException"></exception>
        public S2SGenericMqtt(string systemTypeName, IMqttCommunication mqttCommunication,
                              string mqttBroker, int mqttBrokerPort, bool mqttUseTls, string mqttUsername, string mqttUsersClientid)

        {
            //--
            if (string.IsNullOrWhiteSpace(systemTypeName))
            {
                // Thrown for an empty or whitespace name as well as for null, because the name is
                // sent in every event this class raises.
                throw new ArgumentNullException(nameof(systemTypeName));
            }
            // The broker, port, TLS flag, username and client id kept below are only handed to
            // m_client in Initialize. Username and client id aren't checked here and may be null.
            m_systemTypeName = systemTypeName;
            //--
            this.m_mqttCommunication = mqttCommunication ?? throw new ArgumentNullException(nameof(mqttCommunication));
            //--
            m_mqttBroker = mqttBroker ?? throw new ArgumentNullException(nameof(mqttBroker));
            //--
            m_mqttBrokerPort = mqttBrokerPort;
            //--
            m_mqttUseTls = mqttUseTls;
            //--
            m_mqttUsername = mqttUsername;
            //--
            m_mqttUsersClientid = mqttUsersClientid;
        }
        //----------------------------------------------------------------------------------------------------------------
        #endregion
        //----------------------------------------------------------------------------------------------------------------

        
        //----------------------------------------------------------------------------------------------------------------
        #region Events
        //----------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Event fired if the system is connected
        /// </summary>
        public event EventHandler<SystemConnectedEventArgs>? OnSystemConnected;
        //----------------------------------------------------------------------------------------------------------------

        //----------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Event fired if the system is disconnected
        /// </summary>
        public event EventHandler<SystemDisconnectedEventArgs>? OnSystemDisconnected;
        //----------------------------------------------------------------------------------------------------------------

        //----------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Event fired if an event for a connected system has occurred
        /// </summary>
        public event EventHandler<EventChangedEventArgs>? OnSystemEventChanged;
        //----------------------------------------------------------------------------------------------------------------

        //----------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Event fired if a new system has been discovered
        /// </summary>
        public event EventHandler<SystemDiscoveredEventArgs>? OnSystemDiscovered;
        //----------------------------------------------------------------------------------------------------------------

        //----------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Event fired if a discovered system is lost
        /// </summary>
        public event EventHandler<SystemDiscoveredEventArgs>? OnSystemLost;
        //----------------------------------------------------------------------------------------------------------------

        //----------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Event fired if a single shot event occurred
        /// </summary>
        public event EventHandler<EventChangedEventArgs>? OnSystemSingleShotFired;
        //----------------------------------------------------------------------------------------------------------------
        #endregion
        //----------------------------------------------------------------------------------------------------------------

        #region Event Handlers
        //----------------------------------------------------------------------------------------------------------------

        //----------------------------------------------------------------------------------------------------------------
        private void OnMqttBrokerConnectionChanged(object? sender, BrokerConnectionChangedEventArgs e)
        {
            // Holding the lock keeps m_devices unchanged while it is enumerated and while the
            // per-device events are raised; subscribers run on this thread with the lock held.
            lock (m_locker)
            {
                // Stored before the events so GetActions, GetTriggers, Connect and StartAction see
                // the new state at once.
                m_bConnected = e.Connected;

                //-----------------
                foreach (GenericMqttDevice deviceHandler in m_devices.Values)
                {
                    // Every registered device gets its own event: on connect with its current
                    // actions and triggers, on disconnect with only its name.
                    if (m_bConnected)
                    {
                        //--
                        OnSystemConnected?.Invoke(this, new SystemConnectedEventArgs(m_systemTypeName, deviceHandler.Name, this.GetActions(deviceHandler.Name), this.GetTriggers(deviceHandler.Name)));
                        //--
                    }
                    else
                    {
                        //--
                        OnSystemDisconnected?.Invoke(this, new SystemDisconnectedEventArgs(m_systemTypeName, deviceHandler.Name));
                        //--
                    }
                }

                //---------------------
                if (m_bConnected)
                {
                    // Runs after all the per-device connected events and only on a connection,
                    // never on a loss.
                    m_client.PublishClientPresent();
                }
            }
        }

        //---------------------
        private void OnMqttEventsChanged(object? sender, GenericMqttLayoutChangedEventArgs e)
        {
            //--
            if (sender is GenericMqttDevice gmqDev)
            {
                //--
                OnSystemConnected?.Invoke(this, new SystemConnectedEventArgs(m_systemTypeName, gmqDev.Name, this.GetActions(gmqDev.Name), this.GetTriggers(gmqDev.Name)));
            }
        }

        //---------------------
        private void OnMqttBooleanMessageReceived(object? sender, GenericMqttMessageEventArgs e)
        {
            //--
            OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.Name, e.Name, nameof(GenericMqttTriggerTypes.BooleanValue), SystemProperty.TranslateToInternal(e.SubTopic), e.Message ?? string.Empty));
        }

        //---------------------
        private void OnMqttFloatMessageReceived(object? sender, GenericMqttMessageEventArgs e)
        {
            //--
            OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.Name, e.Name, nameof(GenericMqttTriggerTypes.FloatValue), SystemProperty.TranslateToInternal(e.SubTopic), e.Message ?? string.Empty));
        }

        //---------------------
        private void OnMqttStringMessageReceived(object? sender, GenericMqttMessageEventArgs e)
        {
            //--
            OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.Name, e.Name, nameof(GenericMqttTriggerTypes.StringValue), SystemProperty.TranslateToInternal(e.SubTopic), e.Message ?? string.Empty));
        }
        //---------------------
        private void OnMqttSubBooleanMessageReceived(object? sender, GenericMqttMessageEventArgs e)
        {
            //--
            OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.Name, e.Name, nameof(GenericMqttTriggerTypes.PayloadBooleanValue), SystemProperty.TranslateToInternal(e.SubTopic), e.Message ?? string.Empty));
        }

        //---------------------
        private void OnMqttSubFloatMessageReceived(object? sender, GenericMqttMessageEventArgs e)
        {
            //--
            OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.Name, e.Name, nameof(GenericMqttTriggerTypes.PayloadFloatValue), SystemProperty.TranslateToInternal(e.SubTopic), e.Message ?? string.Empty));
        }

        //-----------------
        private void OnMqttSubStringMessageReceived(object? sender, GenericMqttMessageEventArgs e)
        {
            //--
            OnSystemEventChanged?.Invoke(this, new EventChangedEventArgs(m_systemTypeName, e.Name, e.Name, nameof(GenericMqttTriggerTypes.PayloadStringValue), SystemProperty.TranslateToInternal(e.SubTopic), e.Message ?? string.Empty));
        }
        //----------------------------------------------------------------------------------------------------------------
        #endregion
        //----------------------------------------------------------------------------------------------------------------

        #region ISystemDevice interface

        //----------------------------------------------------------------------------------------------------------------
        #region Public Attributes
        //----------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// The supported system type.
        /// </summary>
        public string SystemType
        {
            get
            {
                // The same name given to the constructor; every event this class raises carries it
                // as the system type.
                return m_systemTypeName;
            }
        }

        /// <summary>
        /// Gets the list of discovered system.
        /// </summary>
        public IReadOnlyCollection<string> SystemsDiscovered
        {
            get
            {
                // A new, empty read-only list on every call, since instances come only from
                // Connect and nothing is added here.
                return new List<string>().AsReadOnly();
            }
        }
        //----------------------------------------------------------------------------------------------------------------

        //----------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Gets the device connection properties like the root topic.
        /// </summary>
        public TypeDescription ConnectionProperties
        {
            get
            {
                // Declares RootTopic as the one connection property, typed as an absolute MQTT
                // topic, with an empty value dictionary because the topic is free text and not
                // picked from a list.
                return new TypeDescription(m_systemTypeName,
                                            true,
                                            new List<SystemPropertyDescription>()
                                            {
                                                new SystemPropertyDescription(nameof(GenericMqttConnectionPropertyTypes.RootTopic),
                                                                                false,
                                                                                SystemPropertyDescription.ValueTypeEnum.ValueAbsoluteMqttTopic,
                                                                                SystemPropertyDescription.SystemPropertyList.None),
                                            },
                                            new PropertyValueDictionary());
            }
        }
        //----------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Gets the list of supported actions the system can perform.
        /// </summary>
        /// <param name="systemName">The name of the system to connect.</param>
        /// <returns></returns>
        public IReadOnlyCollection<TypeDescription> GetActions(string systemName)
        {
            //--
            List<TypeDescription> actions = new List<TypeDescription>();
            //--
            lock (m_locker)
            {
                //--
                if (m_devices.ContainsKey(systemName))
                {
                    //--
                    actions.Add(new TypeDescription(nameof(GenericMqttActionTypes.PublishMessage),
                                                                        true,
                                                                        new List<SystemPropertyDescription>()
                                                                        {
                                                                            new SystemPropertyDescription(nameof(ActionPublishMessagePropertyTypes.Topic),
                                                                                                            false,
                                                                                                            SystemPropertyDescription.ValueTypeEnum.ValueAbsoluteMqttTopic,
                                                                                                            SystemPropertyDescription.SystemPropertyList.None),
                                                                            new SystemPropertyDescription(nameof(ActionPublishMessagePropertyTypes.Message),
                                                                                                            false,
                                                                                                            SystemPropertyDescription.ValueTypeEnum.ValueString,
                                                                                                            SystemPropertyDescription.SystemPropertyList.None),
                                                                            new SystemPropertyDescription(nameof(ActionPublishMessagePropertyTypes.Retained),
                                                                                                            false,
                                                                                                            SystemPropertyDescription.ValueTypeEnum.ValueBoolean,
                                                                                                            SystemPropertyDescription.SystemPropertyList.None),
                                                                        },
                                                                        new PropertyValueDictionary()));
                }
            }
            // Empty when systemName isn't registered. Otherwise it holds the single PublishMessage
            // description, even when the broker is disconnected.
            return actions;
        }

        /// <summary>
        /// Gets the list of supported triggers the system provides.
        /// </summary>
        /// <param name="systemName">The name of the system to connect.</param>
        /// <returns></returns>
        public IReadOnlyCollection<TypeDescription> GetTriggers(string systemName)
        {
            //--
            List<TypeDescription> triggers = new List<TypeDescription>();
            //--
            lock (m_locker)
            {
                //--
                if (m_devices.ContainsKey(systemName) && m_devices[systemName].TopicEvents.Keys.Count > 0)
                {
                    //--
                    triggers.Add(new TypeDescription(nameof(GenericMqttTriggerTypes.BooleanValue),
                                                                        true,
                                                                        new List<SystemPropertyDescription>()
                                                                        {
                                                                            new SystemPropertyDescription("EventName",
                                                                                                            false,
                                                                                                            nameof(GenericMqttValueTypes.MqttBooleanList),
                                                                                                            SystemPropertyDescription.SystemPropertyList.One),
                                                                            new SystemPropertyDescription("EventValue",
                                                                                                            false,
                                                                                                            "BooleanList",
                                                                                                            SystemPropertyDescription.SystemPropertyList.One),
                                                                            new SystemPropertyDescription("RelationalOperator",
                                                                                                            false,
                                                                                                            nameof(GenericMqttValueTypes.RelationalOperatorList),
                                                                                                            SystemPropertyDescription.SystemPropertyList.One),
                                                                        },
                                                                        new PropertyValueDictionary()
                                                                        {
                                                                                { nameof(GenericMqttValueTypes.MqttBooleanList), new List<string>(m_devices[systemName].TopicEvents.Keys) },
                                                                                { "BooleanList", ISystemDevice.EVENT_VALUE_BOOLEAN_VALUES_LIST },
                                                                                { nameof(GenericMqttValueTypes.RelationalOperatorList),  new List<string>() { nameof(RelationalOperator.Equal) }},
                                                                        }
                                                                        ));
                    //--
                    triggers.Add(new TypeDescription(nameof(GenericMqttTriggerTypes.FloatValue),
                                                                        true,
                                                                        new List<SystemPropertyDescription>()
                                                                        {
                                                                            new SystemPropertyDescription("EventName",
                                                                                                            false,
                                                                                                            nameof(GenericMqttValueTypes.MqttFloatList),
                                                                                                            SystemPropertyDescription.SystemPropertyList.None),
                                                                            new SystemPropertyDescription("EventValue",
                                                                                                            false,
                                                                                                            SystemPropertyDescription.ValueTypeEnum.ValueFloat,
                                                                                                            SystemPropertyDescription.SystemPropertyList.None),
                                                                            new SystemPropertyDescription("RelationalOperator",
                                                                                                            false,
                                                                                                            nameof(GenericMqttValueTypes.RelationalOperatorList),
                                                                                                            SystemPropertyDescription.SystemPropertyList.One),
                                                                        },
                                                                        new PropertyValueDictionary()
                                                                        {
                                                                                { nameof(GenericMqttValueTypes.MqttFloatList), new List<string>(m_devices[systemName].TopicEvents.Keys) },
                                                                                { nameof(GenericMqttValueTypes.RelationalOperatorList), new List<string>() { nameof(RelationalOperator.Equal),
                                                                                                                                                             nameof(RelationalOperator.NotEqual),
                                                                                                                                                             nameof(RelationalOperator.GreaterThan),
                                                                                                                                                             nameof(RelationalOperator.GreaterThanOrEqual),
                                                                                                                                                             nameof(RelationalOperator.LessThan),
                                                                                                                                                             nameof(RelationalOperator.LessThanOrEqual) }
                                                                                                                                                             },
                                                                        }
                                                                        ));
                    //--
                    triggers.Add(new TypeDescription(nameof(GenericMqttTriggerTypes.StringValue),
                                                                        true,
                                                                        new List<SystemPropertyDescription>()
                                                                        {
                                                                            new SystemPropertyDescription("EventName",
                                                                                                            false,
                                                                                                            nameof(GenericMqttValueTypes.MqttStringList),
                                                                                                            SystemPropertyDescription.SystemPropertyList.One),
                                                                            new SystemPropertyDescription("EventValue",
                                                                                                            false,
                                                                                                            SystemPropertyDescription.ValueTypeEnum.ValueString,
                                                                                                            SystemPropertyDescription.SystemPropertyList.None),
                                                                            new SystemPropertyDescription("RelationalOperator",
                                                                                                            false,
                                                                                                            nameof(GenericMqttValueTypes.RelationalOperatorList),
                                                                                                            SystemPropertyDescription.SystemPropertyList.One),
                                                                        },
                                                                        new PropertyValueDictionary()
                                                                        {
                                                                                { nameof(GenericMqttValueTypes.MqttStringList), new List<string>(m_devices[systemName].TopicEvents.Keys) },
                                                                                { nameof(GenericMqttValueTypes.RelationalOperatorList), new List<string>() { nameof(RelationalOperator.Equal),
                                                                                                                                                             nameof(RelationalOperator.NotEqual) }
                                                                                                                                                             },
                                                                        }
                                                                        ));

                    //-- Payload Boolean
                    List<string> listPayloadBoolean = new List<string>();
                    // These lists are filled only when the device is registered and has at least
                    // one key in TopicEvents; the same condition above also decides whether the
                    // BooleanValue, FloatValue and StringValue triggers appear at all.
                    List<string> listPayloadString = new List<string>();
                    List<string> listPayloadDouble = new List<string>();
                    // Walks every topic in TopicEvents and sorts the names held in its nested
                    // lists by payload value type, appending them without removing duplicates.
                    foreach (KeyValuePair<string, Dictionary<MqttPayloadValueType, List<string>>> pair in m_devices[systemName].TopicEvents)
                    {
                        // A topic with a null or empty payload dictionary adds nothing here,
                        // though it still counts among the topic keys used by the first three
                        // triggers.
                        if (pair.Value != null && pair.Value.Count > 0)
                        {
                            foreach (KeyValuePair<MqttPayloadValueType, List<string>> pair2 in pair.Value)
                            {
                                // MqttPayloadValueType values other than these three have no case
                                // and are skipped.
                                switch (pair2.Key)
                                {
                                    case MqttPayloadValueType.Boolean:
                                        listPayloadBoolean.AddRange(pair2.Value);
                                        break;
                                    // Numbers go into the float list, so they are offered through
                                    // the PayloadFloatValue trigger with all six comparisons.
                                    case MqttPayloadValueType.Number:
                                        listPayloadDouble.AddRange(pair2.Value);
                                        break;
                                    case MqttPayloadValueType.String:
                                        listPayloadString.AddRange(pair2.Value);
                                        break;
                                }
                            }
                        }
                    }

                    //-- payload Boolean Event
                    if (listPayloadBoolean.Count > 0)
                    {
                        // Added only when at least one Boolean payload name was found. Like
                        // BooleanValue, it takes its allowed values from
                        // ISystemDevice.EVENT_VALUE_BOOLEAN_VALUES_LIST and supports only Equal.
                        triggers.Add(new TypeDescription(nameof(GenericMqttTriggerTypes.PayloadBooleanValue),
                                                                        true,
                                                                        new List<SystemPropertyDescription>()
                                                                        {
                                                                            new SystemPropertyDescription("EventName",
                                                                                                            false,
                                                                                                            nameof(GenericMqttValueTypes.MqttPayloadBooleanList),
                                                                                                            SystemPropertyDescription.SystemPropertyList.One),
                                                                            new SystemPropertyDescription("EventValue",
                                                                                                            false,
                                                                                                            "BooleanList",
                                                                                                            SystemPropertyDescription.SystemPropertyList.One),
                                                                            new SystemPropertyDescription("RelationalOperator",
                                                                                                            false,
                                                                                                            nameof(GenericMqttValueTypes.RelationalOperatorList),
                                                                                                            SystemPropertyDescription.SystemPropertyList.One),
                                                                        },
                                                                        new PropertyValueDictionary()
                                                                        {
                                                                                { nameof(GenericMqttValueTypes.MqttPayloadBooleanList), listPayloadBoolean },
                                                                                { "BooleanList", ISystemDevice.EVENT_VALUE_BOOLEAN_VALUES_LIST },
                                                                                { nameof(GenericMqttValueTypes.RelationalOperatorList),  new List<string>() { nameof(RelationalOperator.Equal) }},
                                                                        }
                                                                        ));
                    }

                    //-- payload float Event
                    if (listPayloadDouble.Count > 0)
                    {
                        // Added only when a Number payload entry exists. It takes a free float
                        // value and all six relational operators, the same as FloatValue.
                        triggers.Add(new TypeDescription(nameof(GenericMqttTriggerTypes.PayloadFloatValue),
                                                                        true,
                                                                        new List<SystemPropertyDescription>()
                                                                        {
                                                                            new SystemPropertyDescription("EventName",
                                                                                                            false,
                                                                                                            nameof(GenericMqttValueTypes.MqttPayloadFloatList),
                                                                                                            SystemPropertyDescription.SystemPropertyList.One),
                                                                            new SystemPropertyDescription("EventValue",
                                                                                                            false,
                                                                                                            SystemPropertyDescription.ValueTypeEnum.ValueFloat,
                                                                                                            SystemPropertyDescription.SystemPropertyList.None),
                                                                            new SystemPropertyDescription("RelationalOperator",
                                                                                                            false,
                                                                                                            nameof(GenericMqttValueTypes.RelationalOperatorList),
                                                                                                            SystemPropertyDescription.SystemPropertyList.One),
                                                                        },
                                                                        new PropertyValueDictionary()
                                                                        {
                                                                                { nameof(GenericMqttValueTypes.MqttPayloadFloatList), listPayloadDouble },
                                                                                { nameof(GenericMqttValueTypes.RelationalOperatorList), new List<string>() { nameof(RelationalOperator.Equal),
                                                                                                                                                             nameof(RelationalOperator.NotEqual),
                                                                                                                                                             nameof(RelationalOperator.GreaterThan),
                                                                                                                                                             nameof(RelationalOperator.GreaterThanOrEqual),
                                                                                                                                                             nameof(RelationalOperator.LessThan),
                                                                                                                                                             nameof(RelationalOperator.LessThanOrEqual) }
                                                                                                                                                             },
                                                                        }
                                                                        ));
                    }

                    //-- payload string Event
                    if (listPayloadString.Count > 0)
                    {
                        // Added only when a String payload entry exists; it compares a free string
                        // value by Equal or NotEqual.
                        triggers.Add(new TypeDescription(nameof(GenericMqttTriggerTypes.PayloadStringValue),
                                                                        true,
                                                                        new List<SystemPropertyDescription>()
                                                                        {
                                                                            new SystemPropertyDescription("EventName",
                                                                                                            false,
                                                                                                            nameof(GenericMqttValueTypes.MqttPayloadStringList),
                                                                                                            SystemPropertyDescription.SystemPropertyList.One),
                                                                            new SystemPropertyDescription("EventValue",
                                                                                                            false,
                                                                                                            SystemPropertyDescription.ValueTypeEnum.ValueString,
                                                                                                            SystemPropertyDescription.SystemPropertyList.None),
                                                                            new SystemPropertyDescription("RelationalOperator",
                                                                                                            false,
                                                                                                            nameof(GenericMqttValueTypes.RelationalOperatorList),
                                                                                                            SystemPropertyDescription.SystemPropertyList.One),
                                                                        },
                                                                        new PropertyValueDictionary()
                                                                        {
                                                                                { nameof(GenericMqttValueTypes.MqttPayloadStringList), listPayloadString },
                                                                                { nameof(GenericMqttValueTypes.RelationalOperatorList), new List<string>() { nameof(RelationalOperator.Equal),
                                                                                                                                                             nameof(RelationalOperator.NotEqual) }
                                                                                                                                                             },
                                                                        }
                                                                        ));
                    }
                }
            }
            // For a device whose TopicEvents holds keys k1 and k2, where k1 maps Boolean to one
            // name and Number to another and k2 maps to null, the result has five entries:
            // BooleanValue, FloatValue, StringValue, PayloadBooleanValue and PayloadFloatValue. An
            // unknown name or an empty TopicEvents gives an empty list.
            return triggers;
        }

        /// <summary>
        /// Initialize the system device.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="systemDiscovery">An instance to discover systems</param>
        /// <param name="keyWrapper">An instance to decrypt the credentials.</param>
        public void Initialize(ILogging logger, ISystemDiscovery systemDiscovery, IKeyWrapper keyWrapper)
        {
            //--
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            //--

            //--
            m_client.BrokerConnectionChanged += OnMqttBrokerConnectionChanged;
            // The handler is hooked before m_client.Initialize so that a connection change raised
            // during initialization still updates m_bConnected. The broker settings from the
            // constructor are passed on with an empty string, a list holding one empty string and
            // null in the remaining positions.
            if (!m_client.Initialize(m_logger, this.m_mqttCommunication, this.m_mqttBroker, string.Empty, new List<string>() { string.Empty }, this.m_mqttBrokerPort, this.m_mqttUseTls, this.m_mqttUsername, null, this.m_mqttUsersClientid))
            {
                // A failed start is only logged, with no exception. m_bConnected stays false until
                // BrokerConnectionChanged reports a connection, so StartAction keeps logging "Not
                // connected" and skips publishing.
                this.m_logger?.LogWarning("S2SGenericMqtt.Initialize failed to initialize");
            }
        }

        /// <summary>
        /// Shuting down the device.
        /// </summary>
        public void Shutdown()
        {
            // Under the lock so no Connect or Disconnect can add or remove a device while the set
            // is shut down and cleared.
            lock (m_locker)
            {
                foreach (GenericMqttDevice device in m_devices.Values)
                {
                    // Each device is shut down in turn before the dictionary is cleared, so none
                    // stays registered once this returns.
                    device.Shutdown();
                }
                // No OnSystemDisconnected events are raised here, unlike Disconnect.
                this.m_devices.Clear();
                //--
                if (this.m_client is not null)
                {
                    // Unhooked before m_client.Shutdown so a connection change raised while the
                    // client closes doesn't raise device events for the emptied set.
                    m_client.BrokerConnectionChanged -= OnMqttBrokerConnectionChanged;
                    m_client.Shutdown();
                }
            }
        }
        //----------------------------------------------------------------------------------------------------------------

        #region System management
        //----------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Connects the defined system.
        /// </summary>
        /// <param name="name">Instance name of the system instance.</param>
        /// <param name="connectionProperties">List of connection properties.</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public void Connect(string name, ICollection<SystemProperty> connectionProperties)
        {
            //--
            if (connectionProperties is null)
            {
                // Checked before parsing and before taking the lock, because Parse treats a null
                // collection as a failed request.
                throw new ArgumentNullException(nameof(connectionProperties));
            }

            //--
            lock (m_locker)
            {
                //--
                DeviceConnectionProperties? devProperties = DeviceConnectionProperties.Parse(connectionProperties);

                //--
                if (devProperties is not null && devProperties.Error == false && !string.IsNullOrWhiteSpace(devProperties.RootTopic))
                {
                    //--
                    if (devProperties.Connect)
                    {
                        //-- A new system will be configurated.
                        if (m_devices.ContainsKey(name) && !m_devices[name].RootTopic.Equals(devProperties.RootTopic, StringComparison.InvariantCulture))
                        {
                            //manage the disconnection if the device is connected
                            Disconnect(name);
                        }
                        // Reached with an entry already present only when its root topic matches
                        // the new one, so calling Connect again with the same RootTopic changes
                        // nothing. Example: "D" registered under r1 and connected with r2 is first
                        // removed by Disconnect (raising a disconnected event), then rebuilt here
                        // under r2.
                        if (!m_devices.ContainsKey(name))
                        {
                            //--
                            GenericMqttDevice deviceHandler = new GenericMqttDevice(name, m_client, devProperties.RootTopic);
                            //-
                            deviceHandler.GenericMqttLayoutChanged += OnMqttEventsChanged;
                            // All six device events are hooked before deviceHandler.Initialize, so
                            // messages the device raises while initializing already reach this
                            // class; Disconnect removes the same six handlers.
                            deviceHandler.BooleanMessageReceived += OnMqttBooleanMessageReceived;
                            deviceHandler.FloatMessageReceived += OnMqttFloatMessageReceived;
                            deviceHandler.StringMessageReceived += OnMqttStringMessageReceived;
                            // The Sub events feed the Payload trigger types, while the three plain
                            // events above feed BooleanValue, FloatValue and StringValue.
                            deviceHandler.SubBooleanMessageReceived += OnMqttSubBooleanMessageReceived;
                            deviceHandler.SubFloatMessageReceived += OnMqttSubFloatMessageReceived;
                            deviceHandler.SubStringMessageReceived += OnMqttSubStringMessageReceived;
                            // The device is added to m_devices only after it is initialized. Right
                            // after that, a connected event with its actions and triggers or a
                            // disconnected event is raised, depending on m_bConnected, so the host
                            // learns the new instance's state at once.
                            deviceHandler.Initialize();

                            //--
                            m_devices.Add(name, deviceHandler);

                            //--
                            if (m_bConnected)
                            {
                                //--
                                OnSystemConnected?.Invoke(this, new SystemConnectedEventArgs(m_systemTypeName, name, this.GetActions(name), this.GetTriggers(name)));
                            }
                            else
                            {
                                //--
                                OnSystemDisconnected?.Invoke(this, new SystemDisconnectedEventArgs(m_systemTypeName, name));
                            }
                        }
                    }
                    else
                    {
                        // Connect=false takes this path, removing an existing instance and raising
                        // a disconnected event even if no device by that name exists. Nothing
                        // happens when the properties failed to parse or RootTopic is blank.
                        Disconnect(name);
                    }
                }
            }
        }

        /// <summary>
        /// Testing connection
        /// </summary>
        /// <param name="name"> </param>
        /// <param name="connectionProperties">List of connection properties.</param>
        /// <returns></returns>
        public bool TestConnection(string name, ICollection<SystemProperty> connectionProperties)
        {
            // Returns the shared broker state no matter which name or properties are passed, and
            // reads it without taking m_locker.
            return m_bConnected;
        }

        /// <summary>
        /// Disconnects a system.
        /// </summary>
        /// <param name="name">Instance name of the system instance to disconnect.</param>
        public void Disconnect(string name)
        {
            // The lock makes removal atomic with respect to Connect, StartAction and the broker
            // handler. Because it is reentrant, Connect can call this while already holding it.
            lock (m_locker)
            {
                //--
                OnSystemDisconnected?.Invoke(this, new SystemDisconnectedEventArgs(m_systemTypeName, name));

                // The disconnected event above is raised even when the name is unknown; only the
                // teardown depends on the device being registered.
                if (m_devices.ContainsKey(name))
                {
                    //--
                    m_devices[name].GenericMqttLayoutChanged -= OnMqttEventsChanged;
                    // Each handler removed here matches one added in Connect, so a later Connect
                    // under the same name doesn't forward events twice.
                    m_devices[name].BooleanMessageReceived -= OnMqttBooleanMessageReceived;
                    m_devices[name].FloatMessageReceived -= OnMqttFloatMessageReceived;
                    m_devices[name].StringMessageReceived -= OnMqttStringMessageReceived;
                    m_devices[name].SubBooleanMessageReceived -= OnMqttSubBooleanMessageReceived;
                    m_devices[name].SubFloatMessageReceived -= OnMqttSubFloatMessageReceived;
                    // The handlers are removed before the device is shut down, so anything the
                    // device raises during its shutdown no longer reaches the host.
                    m_devices[name].SubStringMessageReceived -= OnMqttSubStringMessageReceived;
                    //--
                    m_devices[name].Shutdown();
                    //---
                    m_devices.Remove(name);
                }
            }
        }
        #endregion
        //----------------------------------------------------------------------------------------------------------------

        #region Execution control
        //----------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Starts the specified action on the given system.
        /// </summary>
        /// <param name="systemName">Instance name of the system instance to execute the action.</param>
        /// <param name="actionType">Type of action.</param>
        /// <param name="actionName"></param>
        /// <param name="properties">List of action properties to request the action.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void StartAction(string systemName, string actionType, string actionName, ICollection<SystemProperty> properties)
        {
            //--
            if (properties is null)
            {
                // Thrown before any other check, even for an unknown system or action type; every
                // later mismatch returns silently.
                throw new ArgumentNullException(nameof(properties));
            }

            //--
            lock (m_locker)
            {
                //--
                if (!string.IsNullOrWhiteSpace(systemName) && !string.IsNullOrWhiteSpace(actionType) && m_devices.ContainsKey(systemName) && Enum.TryParse(actionType, out GenericMqttActionTypes at))
                {
                    //--
                    switch (at)
                    {
                        // Reached only for a registered, non-blank systemName and an actionType
                        // that parses to a member of GenericMqttActionTypes; any other request is
                        // dropped without a log entry.
                        case GenericMqttActionTypes.PublishMessage:
                            // Publishing needs the shared broker connection; when it is down the
                            // request is only logged and not queued.
                            if (m_bConnected)
                            {
                                // A missing Topic or Message property falls back to an empty
                                // string, which is still passed to PublishMessage.
                                string sTopic = SystemProperty.GetPropertyString(properties, nameof(ActionPublishMessagePropertyTypes.Topic), string.Empty);
                                string sMessage = SystemProperty.GetPropertyString(properties, nameof(ActionPublishMessagePropertyTypes.Message), string.Empty);
                                //--
                                bool bRetained = false;
                                // A null actionName counts as a normal action. Names starting with
                                // "TEST_ACTION_" (ordinal, case-sensitive) never publish retained,
                                // so a test leaves no retained message on the broker.
                                if (actionName == null || !actionName.StartsWith("TEST_ACTION_", StringComparison.Ordinal))
                                {
                                    // Defaults to false when the Retained property is missing.
                                    bRetained = SystemProperty.GetPropertyBool(properties, nameof(ActionPublishMessagePropertyTypes.Retained), false);
                                }

                                //--
                                m_devices[systemName].PublishMessage(SystemProperty.TranslateToExternal(sTopic), sMessage, bRetained);
                            }
                            else
                            {
                                // Logs the system, action type and action name so a dropped
                                // publish can be traced; nothing is retried.
                                this.m_logger?.LogWarning("S2SGenericMqtt.StartAction failed for system {0} at={1} an={2}. Not connected", systemName, actionType, actionName);
                            }
                            // actionType values that parse to an undefined enum number fall
                            // through the switch without effect.
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the specified action on the given system.
        /// </summary>
        /// <param name="systemName">Instance name of the system instance to stop the action.</param>
        /// <param name="actionType">Type of action.</param>
        /// <param name="actionName"></param>
        public void StopAction(string systemName, string actionType, string actionName)
        {
        }

        #endregion
        //----------------------------------------------------------------------------------------------------------------
        #endregion
        #endregion

    }
}
