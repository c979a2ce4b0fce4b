using Ixdalin.CalnoTor.Utilities;
using Ixdalin.CalnoTor.Utilities.Json;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
using Ixdalin.Omneo.Helpers;
using Ixdalin.System2SystemAdapter.ConfigurationInterface;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;
using Ixdalin.System2SystemAdapter.S2SBusinessLogic.Data;
using Ixdalin.System2SystemAdapter.S2SInterfaces;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading;

namespace Ixdalin.System2SystemAdapter.S2SBusinessLogic
{
    /// <summary>
    /// Implements the server for the system to system adapter.
    /// </summary>
    public class S2SAdapterServer : BaseClass
    {
        /// <summary>
        /// The data collection.
        /// </summary>
        private readonly S2SDataCollection m_dataCollection;

        /// <summary>
        /// The MQTT server client.
        /// </summary>
        private MqttServerClient m_client;

        /// <summary>
        /// The logging instance.
        /// </summary>
        private readonly ILogging m_logger;

        /// <summary>
        /// The locker to protect the data collection.
        /// </summary>
        private readonly object m_locker = new object();

        /// <summary>
        /// The key wrapper.
        /// </summary>
        private IKeyWrapper m_keyWrapper;

        /// <summary>
        /// The event server.
        /// </summary>
        private IEventServer m_eventServer;

        /// <summary>
        /// Is a remote driver handler available.
        /// </summary>
        private bool m_bDriverHandlerAvailable;

        /// <summary>
        /// holds map with systemnames as key and list of system-ids as value
        /// </summary>
        private readonly Dictionary<string, List<int>> m_licensedSystems = S2SSettings.SupportedSystemTypes.ToDictionary(key => key, value => new List<int>());

        /// <summary>
        /// map of opened test connections
        /// </summary>
        private readonly Dictionary<int, Timer> m_testedConnections = new();

        /// <summary>
        /// The test connection timeout (in milliseconds)
        /// </summary>
        private const int TESTCONNECTION_TIMEOUT = 10000;

        /// <summary>
        /// flags mosquitto connected for startup errors
        /// </summary>
        private bool m_bMosquittoConnected;

        /// <summary>
        /// license helper for calnoTor licenses
        /// </summary>
        private IS2SLicenses m_licenseHelper;

        /// <summary>
        /// Create an instance of the adapter server
        /// </summary>
        /// <param name="logger">The logger instance to use (mandatory).</param>
        /// <param name="eventServer">The event server to use (mandatory)</param>
        /// <exception cref="ArgumentNullException">logger is null</exception>
        public S2SAdapterServer(ILogging logger, IEventServer eventServer)
        {
            // Both dependencies are required; a null for either throws here.
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            m_eventServer = eventServer ?? throw new ArgumentNullException(nameof(eventServer));
            m_dataCollection = new S2SDataCollection();
        }

        /// <summary>
        /// Initialize the server
        /// </summary>
        /// <param name="mqttCommunication">The mqtt communication instance to use.</param>
        /// <param name="ruleEngine">The rule engine instance to use.</param>
        /// <param name="keyWrapper">The key wrapper instance to use.</param>
        /// <param name="licenseHelper">helper for CalnoTor license server communication</param>
        /// <param name="fileName">MQTT topic for config storage</param>
        /// <param name="systemsDataFileName">directory for config, logfile, registration and db storage</param>
        /// <param name="mqttBroker">broker address (mandatory)</param>
        /// <param name="mqttBrokerPort">broker port (mandatory)</param>
        /// <param name="mqttUseTls">using TLS for broker (mandatory)</param>
        /// <param name="mqttUsername">username for broker (optional)</param>
        /// <param name="mqttUsersClientid">MQTT server clientid</param>
        /// <returns>true succeeded, false failed</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public bool Initialize(IMqttCommunication mqttCommunication, IRuleEngine ruleEngine,
            IKeyWrapper keyWrapper, IS2SLicenses licenseHelper, string fileName, string systemsDataFileName, 
            string mqttBroker, int mqttBrokerPort, bool mqttUseTls, string mqttUsername, string mqttUsersClientid)
        {
            m_keyWrapper = keyWrapper ?? throw new ArgumentNullException(nameof(keyWrapper));
            m_licenseHelper = licenseHelper ?? throw new ArgumentNullException(nameof(licenseHelper));
            // The handler is attached before Initialize, so a license change raised during
            // initialization is handled.
            m_licenseHelper.OnLicensesChanged += OnLicensesChanged;
            m_licenseHelper.Initialize();
            m_dataCollection.RuleEngineConnectionChanged += OnRuleEngineConnectionChanged;
            // The event server and MQTT client start only when the data collection initialized.
            // Otherwise false is returned and neither is started.
            bool success = m_dataCollection.Initialize(m_logger, ruleEngine, m_keyWrapper, fileName, systemsDataFileName);

            if (success)
            {
                m_eventServer.Start();

                // All handlers are attached before m_client.Initialize, so broker and discovery
                // events raised while connecting are handled.
                m_client = new MqttServerClient();
                m_client.BrokerConnectionChanged += OnBrokerConnectionChanged;
                m_client.OnUdpReceiver += OnUdpReceiverChanged;
                m_client.OnConnectionPropertyDescription += OnConnectionDescriptionReceived;
                m_client.OnActionDescriptions += OnActionDescriptionsReceived;
                m_client.OnTriggerDescriptions += OnTriggerDescriptionsReceived;
                m_client.OnTriggerTypeChanged += OnEventChangedReceived;
                m_client.OnActionRequest += OnActionRequestReceived;
                m_client.OnSystemDiscovered += OnSystemDiscoveredRecvd;
                m_client.OnSystemLost += OnSystemLost;
                m_client.OnRemoteClientAvailable += OnRemoteClientAvailable;
                m_client.OnTestConnectionResult += OnTestConnectionResult;
                // The password argument is passed as null.
                success = m_client.Initialize(m_logger, mqttCommunication, mqttBroker,
                    S2SSettings.MqttRootTopic, new List<string>() 
                        { S2SSettings.MqttActionsTopic,
                          S2SSettings.MqttClientsTopic,
                          S2SSettings.MqttConnectionTopic,
                          S2SSettings.MqttDiagnosticsTopic,
                          S2SSettings.MqttDiscoveredTopic,
                          S2SSettings.MqttTestConnectionTopic,
                          S2SSettings.MqttTriggersTopic,
                        }, mqttBrokerPort, mqttUseTls, mqttUsername, null, mqttUsersClientid);
            }

            return success;
        }

        /// <summary>
        /// Shutdown the server
        /// </summary>
        public void Shutdown()
        {
            // Pending test timers are disposed under m_locker, the same lock their callback takes
            // to remove its entry.
            if (m_testedConnections != null)
            {
                lock (m_locker)
                {
                    foreach (Timer timer in m_testedConnections.Values)
                    {
                        timer.Dispose();
                    }
                    m_testedConnections.Clear();
                }
            }

            if (m_eventServer != null)
            {
                m_eventServer.Stop();
            }

            // Handlers are detached before m_client.Shutdown, so events raised during teardown no
            // longer reach this instance.
            m_client.BrokerConnectionChanged -= OnBrokerConnectionChanged;
            m_client.OnUdpReceiver -= OnUdpReceiverChanged;
            m_client.OnRemoteClientAvailable -= OnRemoteClientAvailable;
            m_client.OnConnectionPropertyDescription -= OnConnectionDescriptionReceived;
            m_client.OnSystemDiscovered -= OnSystemDiscoveredRecvd;
            m_client.OnSystemLost -= OnSystemLost;
            m_client.OnActionDescriptions -= OnActionDescriptionsReceived;
            m_client.OnTriggerDescriptions -= OnTriggerDescriptionsReceived;
            m_client.OnTriggerTypeChanged -= OnEventChangedReceived;
            m_client.OnActionRequest -= OnActionRequestReceived;
            m_client.OnTestConnectionResult -= OnTestConnectionResult;
            m_client.Shutdown();
            if (m_dataCollection != null)
            {
                m_dataCollection.RuleEngineConnectionChanged -= OnRuleEngineConnectionChanged;
                m_dataCollection.Shutdown();
            }
            if (m_licenseHelper != null)
            {
                m_licenseHelper.OnLicensesChanged -= OnLicensesChanged;
                m_licenseHelper.Shutdown();
            }
        }

        /// <summary>
        /// Add diagnostic info to zip file.
        /// </summary>
        /// <param name="archive">The zip archive to add the file to.</param>
        public void AddDiagnosticsInfo(ZipArchive archive)
        {
            m_dataCollection.AddDiagnosticsInfo(archive);
        }

        /// <summary>
        /// Check if version changed with update.
        /// </summary>
        public bool DifferentApplicationVersion => m_dataCollection != null && m_dataCollection.DifferentApplicationVersion;

        /// <summary>
        /// handle number of licenses in relation to configured systems
        /// disconnect systems surplus of licenses, connect when more licenses available
        /// </summary>
        /// <param name="systemIds">ids from the configured systems (idexeces in the config)</param>
        /// <param name="nrLicenses">amount of licenses</param>
        /// <param name="systemType">S2S system type</param>
        /// <param name="bDriverAvailable">driver available if not disconnecting</param>
        /// <exception cref="ArgumentNullException"></exception>
        private void HandleSubsystemLicenses(List<int> systemIds, int nrLicenses, string systemType, bool bDriverAvailable)
        {
            // Adjusts the licensed id list for one system type in place. systemIds is the list
            // held in m_licensedSystems, so its count afterwards is the number of license slots in
            // use. Example: with 3 licenses, systemIds [101] and configured ids [101, 102, 103,
            // 104], the result is [101, 102, 103] and 104 is left out. With 1 license and [101,
            // 102, 103], 103 is removed, then 102.
            if (systemIds == null)
            {
                throw new ArgumentNullException(nameof(systemIds));
            }
            if (systemType == null)
            {
                throw new ArgumentNullException(nameof(systemType));
            }
            // A negative count is treated as zero, which disconnects every system of the type.
            if (nrLicenses < 0)
            {
                m_logger?.LogWarning("Nr of licenses for system {0} is negative: {1}. Reset it to 0", systemType, nrLicenses);
                nrLicenses = 0;
            }
            //is more current licenses than previous we connect while license available and system configured
            if (nrLicenses > systemIds.Count)
            {
                // ids from the new configuration
                List<int> systemIdsFromconfig = m_dataCollection.GetSystemDefinitionIds(systemType);
                //only continue if config has more systens than the current connected systems
                if (systemIdsFromconfig.Count > systemIds.Count)
                {
                    foreach (int systemId in systemIdsFromconfig)
                    {
                        // The count is checked again on every pass. Ids are therefore added in
                        // configuration order only until the list reaches the license count, and
                        // ids already present are skipped, never duplicated.
                        if (nrLicenses > systemIds.Count && !systemIds.Contains(systemId))
                        {
                            if (bDriverAvailable)
                            {
                                SystemDefinition systemDefinition = m_dataCollection.GetSystemDefinition(systemId);
                                if (systemDefinition != null)
                                {
                                    // Connect=true goes ahead of the stored values in the
                                    // connection request.
                                    List<SystemProperty> systemProperties = new()
                                    {
                                        new SystemProperty("Connect", true.ToString(), false),
                                    };
                                    if (systemDefinition.Values != null)
                                    {
                                        systemProperties.AddRange(systemDefinition.Values);
                                    }
                                    m_client.PublishConnectionRequest(systemDefinition.SystemTypeName, systemDefinition.entityName,
                                    new JsonSystemProperties(systemProperties));
                                }
                            }
                            // The id is recorded even when no driver handler is present, so the
                            // license slot is taken without sending a connection request. The next
                            // full pass from ConnectAllSystems clears the lists and sends the
                            // requests once the handler reports in.
                            systemIds.Add(systemId);
                        }
                    }
                }
            }
            //otherwise fewer licenses available we disconnect surplus systems
            else if (nrLicenses < systemIds.Count)
            {
                while (systemIds.Count > nrLicenses)
                {
                    //since the systemIds list is sorted, the last index has the highest systemId
                    int systemId = systemIds[systemIds.Count-1];
                    if (bDriverAvailable)
                    {
                        SystemDefinition systemDefinition = m_dataCollection.GetSystemDefinition(systemId);
                        if (systemDefinition != null)
                        {
                            // A null property set is the form this class uses to ask for a
                            // connection to be dropped, as in DeleteSystemDefinition.
                            m_client.PublishConnectionRequest(systemDefinition.SystemTypeName, systemDefinition.entityName, null);
                        }
                    }
                    // Without a driver handler the id is only dropped from the list, and no
                    // disconnect request is published.
                    systemIds.Remove(systemId);
                }
            }
            // After every adjustment the driver receives the full list of licensed names for this
            // type, even when nothing was added or removed. Definitions that can no longer be
            // found are left out.
            if (bDriverAvailable)
            {
                List<string> configuredSystems = new();
                foreach (int systemId in systemIds)
                {
                    SystemDefinition? systemDefinition = m_dataCollection.GetSystemDefinition(systemId);
                    if (systemDefinition != null)
                    {
                        configuredSystems.Add(systemDefinition.entityName);
                    }
                }
                m_client.PublishConfiguredSystems(systemType, new JsonList(configuredSystems));
            }
        }

        /// <summary>
        /// Callback for license changed
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">unused parms</param>
        private void OnLicensesChanged(object sender, EventArgs e)
        {
            m_logger?.LogWarning("S2SAdapterServer.OnLicensesChanged ICL={0}, INTR={1}, ONV={2} and PRA={3}", 
                m_licenseHelper.IntelligentControlLicensed, m_licenseHelper.BGSeriesPanelLicenses, m_licenseHelper.OnvifLicenses, m_licenseHelper.PraesensaLicenses); 
            // GUI clients are told before any system is connected or disconnected.
            m_eventServer?.SendMessage(new LicensesChangedEvent(), EventClientDestinations.All);
            // Dispatched with null parameters, so every supported system type is recomputed.
            MethodsDispatcher.ExecuteMethod(ExeOnLicensesChanged, null);
        }

        /// <summary>
        /// handles startup logic with licenses available. can be called per new license, per systemtype, per complete startup
        /// </summary>
        /// <param name="parms">optional list with the system types to handle, otherwise all system types are handled</param>
        private void ExeOnLicensesChanged(object[] parms)
        {
            // The whole pass runs under m_locker, the lock that also guards the licensed lists in
            // SetSystemDefinition, DeleteSystemDefinition and ConnectAllSystems.
            lock (m_locker)
            {
                IEnumerable<string> lstSystems = null;
                // Only a single List<string> argument limits the pass to those types. Null, an
                // empty array, more elements or another element type all fall back to every
                // supported type.
                if ((parms != null) && (parms.Length == 1) && parms[0] is List<string>)
                {
                    //changed only for given system types
                    lstSystems = parms[0] as List<string>;
                }
                else
                {
                    //complete startup: handle all systems
                    lstSystems = S2SSettings.SupportedSystemTypes;
                }
                foreach (string systemType in lstSystems)
                {
                    // Types outside this fixed set are never license-handled, and their list stays
                    // as it is.
                    if ((systemType == "Intrusion") || (systemType == "ONVIF Camera") || (systemType == "PRAESENSA") || (systemType == "Brivavia") || (systemType == "Mqtt Device"))
                    {
                        // Without the top-level license every type gets zero licenses, so all of
                        // its systems are disconnected. m_licensedSystems is indexed directly, so
                        // each name tested above must also be an entry of
                        // S2SSettings.SupportedSystemTypes.
                        HandleSubsystemLicenses(m_licensedSystems[systemType], m_licenseHelper.IntelligentControlLicensed ? m_licenseHelper.GetNumberOfLicenses(systemType) : 0, systemType, m_bDriverHandlerAvailable);
                    }
                    else
                    {
                        m_logger?.LogWarning("Cannot handle licenses for unknown type {0}", systemType);
                    }
                }
            }
        }

        /// <summary>
        /// Rule engine connection notification.
        /// </summary>
        /// <param name="sender">The sender of the notification.</param>
        /// <param name="e">The rule engine connection changed event arguments.</param>
        private void OnRuleEngineConnectionChanged(object sender, RuleEngineConnectionChangedEventArgs e)
        {
            if (e.Connected)
            {
                m_logger?.LogInfo("Rule engine connected");
            }
            else
            {
                m_logger?.LogError("Rule engine disconnected");
            }
        }

        /// <summary>
        /// Mqtt broker connection notification.
        /// </summary>
        /// <param name="sender">The sender of the notification.</param>
        /// <param name="e">The broker connection changed event arguments.</param>
        private void OnBrokerConnectionChanged(object sender, BrokerConnectionChangedEventArgs e)
        {
            m_bMosquittoConnected = e.Connected;
            if (m_bMosquittoConnected)
            {
                // On each broker connect, presence is announced and configured names are
                // republished for every type from all stored definitions. HandleSubsystemLicenses
                // publishes the licensed subset per type.
                m_client.PublishClientPresent();

                foreach (KeyValuePair<string, List<string>> configuredSystemType in m_dataCollection.GetSystemDefinitionNames())
                {
                    m_client.PublishConfiguredSystems(configuredSystemType.Key, new JsonList(configuredSystemType.Value));
                }
            }

            if (e.Connected)
            {
                m_logger?.LogInfo("MQTT broker connected");
            }
            else
            {
                m_logger?.LogError("MQTT broker disconnected");
            }
        }

        /// <summary>
        /// UDP receiver notification.
        /// </summary>
        /// <param name="sender">The sender of the notification.</param>
        /// <param name="e">The udp receiver connection changed event arguments.</param>
        private void OnUdpReceiverChanged(object sender, UdpReceiverEventArgs e)
        {
            m_logger.SetHostAndPort(e.Hostname, e.Port);
        }

        /// <summary>
        /// Event types received notification.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The notification event arguments.</param>
        private void OnTriggerDescriptionsReceived(object sender, TypeDescriptionsEventArgs e)
        {
            // The old names must be read before SetTriggerDescriptions replaces them, because the
            // events below are a diff against them. Example: old {A, B} and new {B, C} send Added
            // for C, Changed for B and Deleted for A.
            HashSet<string> previousTypes = new HashSet<string>();
            int systemId = m_dataCollection.FindSystemId(e.SystemType, e.SystemName);
            // An id of 0 means the system is not in the collection. The descriptions are still
            // stored, but no GUI events are sent. A null description list is also stored without
            // events.
            if (systemId != 0)
            {
                previousTypes = m_dataCollection.GetEventTypes(systemId).Select(td => td.Name).ToHashSet();
            }
                        
            m_dataCollection.SetTriggerDescriptions(e.SystemType, e.SystemName, e.TypeDescriptions);

            //Notification to GUI clients, ignore it when system id is null       
            if (systemId != 0 && e.TypeDescriptions != null)
            {
                //Send event for new or changed event types
                foreach (TypeDescription td in e.TypeDescriptions)
                {
                    if (!previousTypes.Contains(td.Name))
                    {
                        m_eventServer?.SendMessage(new EventTypeAddedEvent(systemId, td),
                            EventClientDestinations.All);
                    }
                    else
                    {
                        m_eventServer?.SendMessage(new EventTypeChangedEvent(systemId, td),
                            EventClientDestinations.All);
                    }
                }

                //Send event for removed event types
                HashSet<string> newTypes = e.TypeDescriptions.Select(td => td.Name).ToHashSet();
                foreach (string name in previousTypes)
                {
                    if (!newTypes.Contains(name))
                    {
                        m_eventServer?.SendMessage(new EventTypeDeletedEvent(systemId, name),
                            EventClientDestinations.All);
                    }
                }
            }
        }

        /// <summary>
        /// Action types received notification.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The notification event arguments.</param>
        private void OnActionDescriptionsReceived(object sender, TypeDescriptionsEventArgs e)
        {
            // Same order as for triggers: read the old action names, store the new ones, then send
            // Added, Changed and Deleted events for the difference.
            HashSet<string> previousTypes = new HashSet<string>();
            int systemId = m_dataCollection.FindSystemId(e.SystemType, e.SystemName);
            if (systemId != 0)
            {
                previousTypes = m_dataCollection.GetActionTypes(systemId).Select(td => td.Name).ToHashSet();
            }

            m_dataCollection.SetActionDescriptions(e.SystemType, e.SystemName, e.TypeDescriptions);

            //Notification to GUI clients, ignore it when system id is null
            if (systemId != 0 && e.TypeDescriptions != null)
            {
                //Send event for new or changed action types
                foreach (TypeDescription td in e.TypeDescriptions)
                {
                    if (!previousTypes.Contains(td.Name))
                    {
                        m_eventServer?.SendMessage(new ActionTypeAddedEvent(systemId, td),
                            EventClientDestinations.All);
                    }
                    else
                    {
                        m_eventServer?.SendMessage(new ActionTypeChangedEvent(systemId, td),
                            EventClientDestinations.All);
                    }
                }

                //Send event for removed action types
                HashSet<string> newTypes = e.TypeDescriptions.Select(td => td.Name).ToHashSet();
                foreach (string name in previousTypes)
                {
                    if (!newTypes.Contains(name))
                    {
                        m_eventServer?.SendMessage(new ActionTypeDeletedEvent(systemId, name),
                            EventClientDestinations.All);
                    }
                }
            }
        }

        /// <summary>
        /// Connection descriptions received notification.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The notification event arguments.</param>
        private void OnConnectionDescriptionReceived(object sender, ConnectionPropertyDescriptionEventArgs e)
        {
            m_logger.LogDebug("OnMQTTConnectionDescription TYPE={0} PROPS={1}", e.SystemType, string.Join("#", e.Properties));

            List<SystemPropertyDescription> properties = e.Properties;
            m_dataCollection.AddConnectionDescription(e.SystemType, true, properties, e.PropertyValues);

            // SystemTypeAdded is sent for every description received, matched by exact ordinal
            // name. No event is sent when the type is not in the list.
            TypeDescription systemType = m_dataCollection.GetSystemTypes().Where(td => string.Equals(td.Name, e.SystemType, StringComparison.Ordinal)).FirstOrDefault();
            if (systemType != null)
            {
                m_eventServer?.SendMessage(new SystemTypeAddedEvent(systemType), EventClientDestinations.All);
            }
        }

        /// <summary>
        /// Event received notification.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The notification event arguments.</param>
        private void OnEventChangedReceived(object sender, TriggerChangedEventArgs e)
        {
            // Only the Connection/Connected trigger with a value that parses as bool changes the
            // stored connection state. Every trigger, this one included, is written to the
            // activity log below.
            if (e.TriggerType == "Connection"
                && e.TriggerName == "Connected" 
                && bool.TryParse(e.EventValue, out bool connected))
            {
                if (connected)
                {
                    m_logger.LogDebug("ConnectionChanged {0}/{1}/{2}/{3} TRUE", e.SystemType,
                        e.SystemName, e.TriggerType, e.TriggerName);
                }
                else
                {
                    m_logger.LogWarning("ConnectionChanged {0}/{1}/{2}/{3} FALSE", e.SystemType,
                        e.SystemName, e.TriggerType, e.TriggerName);
                }

                int systemId = m_dataCollection.FindSystemId(e.SystemType, e.SystemName);
                if (systemId != 0)
                {
                    m_dataCollection.SetConnectionState(systemId, connected);
                    if (connected)
                    {
                        m_eventServer?.SendMessage(new SystemDefinitionConnectedEvent(systemId), EventClientDestinations.All);
                    }
                    else
                    {
                        m_eventServer?.SendMessage(new SystemDefinitionDisconnectedEvent(systemId), EventClientDestinations.All);
                    }
                }
            }
                
            m_logger.LogDebug("{0} / {1} / {2} / {3} / {4} / {5}", "Event", DateTime.Now, e.SystemName,
                e.TriggerType, e.TriggerName, e.EventValue);

            // Type, name and value are translated with SystemProperty.TranslateToExternal before
            // they are logged.
            SystemLogEntry logEntry = new SystemLogEntry(DateTime.Now, LogEntryType.Trigger, e.SystemName, e.SystemType,
                SystemProperty.TranslateToExternal(e.TriggerType), SystemProperty.TranslateToExternal(e.TriggerName),
                SystemProperty.TranslateToExternal(e.EventValue));
            m_dataCollection.AddActivityLogEntry(logEntry);
            m_eventServer?.SendMessage(new ActivityLogEntryAddedEvent(logEntry), EventClientDestinations.All);
        }

        /// <summary>
        /// Action request received notification.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The notification event arguments.</param>
        private void OnActionRequestReceived(object sender, ActionRequestEventArgs e)
        {
            m_logger.LogDebug("{0} / {1} / {2} / {3} / {4} / {5}", e.ActionProperties == null ? "Action Stopped" : "Action Started", 
                DateTime.Now, e.DeviceName, e.ActionType,
                e.ActionName, e.ActionProperties);

            // Null action properties mark a stop, anything else a start. The properties themselves
            // are not kept in the entry.
            SystemLogEntry logEntry = new SystemLogEntry(DateTime.Now, e.ActionProperties == null ? LogEntryType.ActionStop : LogEntryType.ActionStart,
                e.DeviceName, e.DeviceType, e.ActionType, e.ActionName, string.Empty);
            m_dataCollection.AddActivityLogEntry(logEntry);
            m_eventServer?.SendMessage(new ActivityLogEntryAddedEvent(logEntry), EventClientDestinations.All);
        }

        /// <summary>
        /// System discovered notification.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The notification event arguments.</param>
        private void OnSystemDiscoveredRecvd(object sender, SystemDiscoveredEventArgs e)
        {
            m_logger.LogDebug("OnSystemDiscovered TYPE={0} DiscoId={1}", e.SystemType, e.DiscoveryId);

            lock (m_locker)
            {
                // Check if the system has already been discovered
                SystemDefinition discoveredSystemDefinition = m_dataCollection.GetDiscoveredSystemById(e.DiscoveryId);
                // A system seen again keeps its stored property list. Only read-only properties
                // take the value from the discovery, so user-edited values survive a rediscovery.
                // Properties that only the discovery carries are not added.
                if (discoveredSystemDefinition != null)
                {
                    List<SystemProperty> values = new List<SystemProperty>();

                    // Merge di properties of the new discovery with the properties of the defined systems.
                    if (discoveredSystemDefinition.Values != null)
                    {
                        foreach (SystemProperty value in discoveredSystemDefinition.Values)
                        {
                            // Only overwrite properties that come with the discovery.
                            if (value.IsReadOnly)
                            {                                
                                SystemProperty discoveredSystemProperty = SystemProperty.GetProperty(e.ConnectionProperties, value.Name);
                                if (discoveredSystemProperty != null)
                                {                                    
                                    if (value.Value != discoveredSystemProperty.Value)
                                    {
                                        m_logger.LogDebug("OnSystemDiscoveredRecvd for id \"{0}\", property \"{1}\", updated from \"{2}\" to \"{3}\"",
                                            e.DiscoveryId, value.Name, value.Value, discoveredSystemProperty.Value);
                                        value.Value = discoveredSystemProperty.Value;
                                    }

                                    // Read-only can only be lifted here, never set, so a property
                                    // once made editable stays editable.
                                    if (!discoveredSystemProperty.IsReadOnly)
                                    {
                                        value.IsReadOnly = discoveredSystemProperty.IsReadOnly;
                                    }
                                }

                                values.Add(value);
                            }
                            else
                            {
                                values.Add(value);
                            }
                        }
                    }

                    // Update discovery flags.
                    m_dataCollection.SetDiscoveredState(discoveredSystemDefinition.id.Value, true);

                    if (discoveredSystemDefinition.Connect)
                    {
                        // Connect the new configuration.
                        foreach (SystemProperty value in values)
                        {
                            // Secret values are unwrapped first because SetSystemDefinition wraps
                            // secret fields again before storing them.
                            if (m_dataCollection.IsSecretField(e.SystemType, value.Name))
                            {
                                value.Value = m_keyWrapper.Unwrap(value.Value);
                            }
                        }
                        // Goes through the public SetSystemDefinition so the values are stored,
                        // licenses are handled again and the connection request is resent. This
                        // nests m_locker, which Monitor allows.
                        SetSystemDefinition(discoveredSystemDefinition.id.Value, new SystemDefinition(discoveredSystemDefinition.id, discoveredSystemDefinition.entityName,
                            discoveredSystemDefinition.SystemTypeName, discoveredSystemDefinition.DiscoveredSystemId, true,
                            discoveredSystemDefinition.Connect, discoveredSystemDefinition.IsConnected, values));
                    }
                    else
                    {
                        // With Connect off, the definition is stored directly and no connection
                        // request is sent.
                        SystemDefinition changedDefinition = new SystemDefinition(discoveredSystemDefinition.id, discoveredSystemDefinition.entityName,
                            discoveredSystemDefinition.SystemTypeName, discoveredSystemDefinition.DiscoveredSystemId, true,
                            discoveredSystemDefinition.Connect, discoveredSystemDefinition.IsConnected, values);
                        m_dataCollection.SetSystemDefinition(discoveredSystemDefinition.id.Value, changedDefinition);
                        m_eventServer?.SendMessage(new SystemDefinitionChangedEvent(changedDefinition),
                            EventClientDestinations.All);
                    }
                    // Keeps a known system from also being added as a new definition below.
                    return;
                }

                // Add the newly discovered system to the collection.
                SystemDefinition systemDefinition = new SystemDefinition(null, e.SuggestedName,
                        e.SystemType, e.DiscoveryId, true, 
                        SystemProperty.GetPropertyBool(e.ConnectionProperties, "Connect", true), false,
                        SystemProperty.Filter(e.ConnectionProperties, new List<string>() { "Connect" }));
                if (m_dataCollection.AddSystemDefinition(systemDefinition, true, out int systemId) == ConfigurationResult.Ok)
                {
                    if (systemDefinition.Connect)
                    {
                        // Only a definition that is to be connected needs a license pass, and only
                        // for its own type.
                        MethodsDispatcher.ExecuteMethod(ExeOnLicensesChanged, new object[] { new List<string>() { e.SystemType } });
                    }
                    m_eventServer?.SendMessage(new SystemDefinitionAddedEvent(GetSystemDefinition(systemId)), EventClientDestinations.All);
                }
            }
        }

        /// <summary>
        /// System lost notification.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The notification event arguments.</param>
        private void OnSystemLost(object sender, SystemDiscoveredEventArgs e)
        {
            m_logger.LogDebug("S2SAdapterServer.OnSystemLost: {0} {1}", e.SystemType, e.DiscoveryId);

            lock (m_locker)
            {
                // Check if the system has already been discovered
                SystemDefinition discoveredSystemDefinition = m_dataCollection.GetDiscoveredSystemById(e.DiscoveryId);
                if (discoveredSystemDefinition != null)
                {
                    // Update the flag
                    m_dataCollection.SetDiscoveredState(discoveredSystemDefinition.id.Value, false);
                    // The local copy is updated too, so the event carries the new flag without
                    // reading the definition again.
                    discoveredSystemDefinition.IsStillDiscovered = false;
                    m_eventServer?.SendMessage(new SystemDefinitionChangedEvent(discoveredSystemDefinition),
                            EventClientDestinations.All);
                }
            }
        }

        /// <summary>
        /// Remote client notification.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The notification event arguments.</param>
        private void OnRemoteClientAvailable(object sender, RemoteClientAvailableEventArgs e)
        {
            lock(m_locker)
            {
                m_logger.LogDebug("Remote client available: {0}", e.IsPresent ? "YES" : "NO");
                // The flag must be set before ConnectAllSystems, which reads it both for the
                // license pass and for marking connections lost.
                m_bDriverHandlerAvailable = e.IsPresent;
                ConnectAllSystems();
            }
        }

        /// <summary>
        /// The test connection result notification.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The notification event arguments.</param>
        private void OnTestConnectionResult(object sender, TestConnectionResultEventArgs e)
        {
            // SystemName carries the test id that TestSystemDefinition published as invariant
            // text. Results with a non-numeric name are ignored.
            if (int.TryParse(e.SystemName, out int systemdefinitionId))
            {
                lock(m_locker)
                {
                    if (m_testedConnections != null)
                    {
                        // The pending timer is disposed and removed under m_locker, the same lock
                        // the timeout callback takes, so only one of the two removes the entry.
                        // The result event below is sent whether or not an entry was found.
                        if (m_testedConnections.ContainsKey(systemdefinitionId))
                        {
                            m_testedConnections[systemdefinitionId].Dispose();
                            m_testedConnections.Remove(systemdefinitionId);
                        }
                    }
                }
                m_logger.LogDebug("Test connection result id={0} result={1}", e.SystemName, e.TestSuccess);
                if (!e.TestSuccess)
                {
                    m_eventServer?.SendMessage(new SystemDefinitionConnectionFailedEvent(systemdefinitionId),
                        EventClientDestinations.All);
                }
                else
                {
                    m_eventServer?.SendMessage(new SystemDefinitionConnectedEvent(systemdefinitionId),
                        EventClientDestinations.All);
                }
            }
        }

        /// <summary>
        /// Get the list of required applications.
        /// </summary>
        /// <returns>The list of required applications.</returns>
        public static IList<RequiredApplicationInformation> GetRequiredApplications()
        {
            return new List<RequiredApplicationInformation>()
            {
                new RequiredApplicationInformation("calnotor-node-red", "1.20.0+3.0.2-calnotor"),
                new RequiredApplicationInformation("calnotor-ixdalin-st-licenseserver", "1.30.43935"),
                new RequiredApplicationInformation("calnotor-ixdalin-st-mqttbroker", "2.30.43935+2.0.15")
            };
        }

        /// <summary>
        /// Get the supported system types.
        /// </summary>
        /// <returns>The list of supported system types.</returns>
        public IList<TypeDescription> GetSystemTypes()
        {
            return m_dataCollection.GetSystemTypes();
        }

        /// <summary>
        /// Get all currently available system definition ids.
        /// </summary>
        /// <returns>The list of system definition ids.</returns>
        public IList<int> GetSystemDefinitions()
        {
            return m_dataCollection.GetSystemDefinitions();
        }

        /// <summary>
        /// Get basic information about the system.
        /// </summary>
        /// <param name="systemId">The id of the system-definition to get the information from.</param>
        /// <returns>The definition or null when the id is no longer valid.</returns>
        public SystemDefinition GetSystemDefinition(int systemId)
        {
            // A definition with no type name or no values is returned as stored, without
            // unwrapping.
            SystemDefinition systemDefinition = m_dataCollection.GetSystemDefinition(systemId);

            // The definition could be null when the system is deleted.
            if (systemDefinition != null && systemDefinition.SystemTypeName != null && systemDefinition.Values != null)
            {
                List<SystemProperty> values = new List<SystemProperty>();
                foreach (SystemProperty systemProperty in systemDefinition.Values)
                {
                    // Properties are cloned so that unwrapping secrets leaves the stored
                    // definition untouched. An unwrap result of null becomes an empty string.
                    SystemProperty value = (SystemProperty)systemProperty.Clone();
                    if (m_dataCollection.IsSecretField(systemDefinition.SystemTypeName, value.Name))
                    {
                        string unwrappedValue = m_keyWrapper.Unwrap(value.Value);
                        value.Value = unwrappedValue ?? string.Empty;
                    }
                    values.Add(value);
                }

                systemDefinition = new SystemDefinition(systemDefinition.id, 
                    systemDefinition.entityName, systemDefinition.SystemTypeName, 
                    systemDefinition.DiscoveredSystemId, systemDefinition.IsStillDiscovered,
                    systemDefinition.Connect, systemDefinition.IsConnected, values);
            }

            return systemDefinition;
        }

        /// <summary>
        /// Set a new full system system-definition for an id.
        /// </summary>
        /// <param name="systemId">The id of the definition to update.</param>
        /// <param name="definition">The new definition.</param>
        /// <returns>The result.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public ConfigurationResult SetSystemDefinition(int systemId, SystemDefinition definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            // Stays UnknownEntity when no definition exists for the id. It becomes
            // IncompletePropertyValueList below when any type or entity name is empty.
            ConfigurationResult result = ConfigurationResult.UnknownEntity;
            if (m_client != null)
            {
                List<SystemProperty> values = new List<SystemProperty>();
                SystemDefinition previousDefinition = null;
                lock (m_locker)
                {
                    previousDefinition = m_dataCollection.GetSystemDefinition(systemId);
                    if (previousDefinition != null)
                    {
                        result = ConfigurationResult.IncompletePropertyValueList;

                        // Copy only the system definition properties that are defined in the database.
                        SystemDefinition newDefinition = new SystemDefinition(definition.id, definition.entityName,
                            definition.SystemTypeName, previousDefinition.DiscoveredSystemId,
                            previousDefinition.IsStillDiscovered, definition.Connect, definition.IsConnected, new List<SystemProperty>());

                        // Always pass all the definition values.
                        if (previousDefinition.Values != null)
                        {
                            foreach (SystemProperty systemProperty in previousDefinition.Values)
                            {
                                // Do not save or overwrite states.
                                if (systemProperty.Name != "Connected"
                                    && systemProperty.Name != "StillDiscovered"
                                    && systemProperty.Name != "DiscoveredSystemId"
                                    && SystemProperty.GetProperty(definition.Values, systemProperty.Name) == null)
                                {
                                    newDefinition.Values.Add(systemProperty);
                                    values.Add(systemProperty);
                                }
                            }
                        }
                        if (definition.Values != null)
                        {
                            foreach (SystemProperty systemProperty in definition.Values)
                            {
                                if (m_dataCollection.IsSecretField(definition.SystemTypeName, systemProperty.Name))
                                {
                                    // Wrapping changes the caller's property objects. The same
                                    // objects are then appended to the stored definition, so
                                    // secrets are stored only in wrapped form.
                                    systemProperty.Value = m_keyWrapper.Wrap(systemProperty.Value);
                                }
                                
                                values.Add(systemProperty);
                            }
                            // Overwrite the state.
                            values.Add(new SystemProperty("Connect", definition.Connect.ToString(), false));

                            // Overwrite them complete object with the new settings.
                            newDefinition.Values.AddRange(definition.Values);
                        }

                        if (!string.IsNullOrEmpty(previousDefinition.SystemTypeName)
                            && !string.IsNullOrEmpty(previousDefinition.entityName)
                            && !string.IsNullOrEmpty(definition.SystemTypeName)
                            && !string.IsNullOrEmpty(definition.entityName))
                        {
                            // Changing the system type of an existing definition is rejected.
                            if (previousDefinition.SystemTypeName == definition.SystemTypeName)
                            {
                                // Overwrite the old config.
                                result = m_dataCollection.SetSystemDefinition(systemId, newDefinition);
                            }
                            else
                            {
                                result = ConfigurationResult.UnknownProcessingError;
                            }
                        }
                    }
                }

                if (result == ConfigurationResult.Ok)
                {
                    // After a rename, the old name is disconnected and its stored data removed,
                    // because the request and the data are keyed by entity name.
                    if (previousDefinition.entityName != definition.entityName)
                    {
                        m_client.PublishConnectionRequest(definition.SystemTypeName, previousDefinition.entityName, null);
                        m_dataCollection.RemoveSystemData(previousDefinition.SystemTypeName, previousDefinition.entityName);
                    }
                    else if (!definition.Connect)
                    {
                        // With Connect off, the connection under this name is dropped.
                        m_client.PublishConnectionRequest(definition.SystemTypeName, previousDefinition.entityName, null);
                    }

                    lock (m_locker)
                    {
                        if (m_licensedSystems.ContainsKey(definition.SystemTypeName))
                        {
                            // Removing the id frees its license slot. The following pass can then
                            // add it again and send a new connection request with the updated
                            // values.
                            m_licensedSystems[definition.SystemTypeName].Remove(systemId);
                        }
                        MethodsDispatcher.ExecuteMethod(ExeOnLicensesChanged, new object[] { new List<string>() { definition.SystemTypeName } });
                    }

                    m_eventServer?.SendMessage(new SystemDefinitionChangedEvent(GetSystemDefinition(systemId)),
                            EventClientDestinations.All);
                }
            }
            else
            {
                m_logger?.LogError("MqttClient not available");
                result = ConfigurationResult.UnknownProcessingError;
            }
            return result;
        }

        /// <summary>
        /// test a new full system system-definition for an id.
        /// </summary>
        /// <param name="definition">The new definition.</param>
        /// <returns>The id of the started connection test, -1 when no test was started.</returns>
        public int TestSystemDefinition(SystemDefinition definition)
        {
            // Stays -1 when the definition is null, no MQTT client exists or the type name is
            // empty.
            int result = -1;
            if (definition != null)
            {
                if (m_client != null)
                {
                    List<SystemProperty> values = new List<SystemProperty>();
                    if (definition.Values != null)
                    {
                        foreach (SystemProperty systemProperty in definition.Values)
                        {
                            // Secret values are wrapped inside the caller's own property objects,
                            // so the passed definition holds wrapped values afterwards.
                            if (m_dataCollection.IsSecretField(definition.SystemTypeName, systemProperty.Name))
                            {
                                systemProperty.Value = m_keyWrapper.Wrap(systemProperty.Value);
                            }
                            values.Add(systemProperty);
                        }
                    }
                    if (!string.IsNullOrEmpty(definition.SystemTypeName))
                    {
                        // The test gets a fresh id from S2SDataCollection.GetNextId rather than
                        // the definition's own id, so a definition that is not yet stored can be
                        // tested. This id is what the result and the timeout report.
                        result = Data.S2SDataCollection.GetNextId();
                        lock (m_locker)
                        {                            
                            // One-shot timer: it fires once after TESTCONNECTION_TIMEOUT (10 s),
                            // and a period of -1 disables repeats. It is registered before the
                            // test is published, so an early result finds its entry.
                            m_testedConnections[result] = new Timer(TestConnectionTimeout, result, TESTCONNECTION_TIMEOUT, -1);
                        }

                        m_client.PublishTestConnection(definition.SystemTypeName,
                        result.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        new JsonSystemProperties(values));
                        m_logger.LogDebug("TestConnection started {0} id={1}", definition.SystemTypeName, result);
                    }
                }
                else
                {
                    m_logger?.LogError("MqttClient not available");
                }
            }
            return result;
        }

        /// <summary>
        /// Add a new system-definitions.
        /// </summary>
        /// <param name="definition">The new system-definitions.</param>
        /// <returns>The result.</returns>
        public ConfigurationResult AddSystemDefinition(SystemDefinition definition)
        {
            // Returned unchanged for a null definition or an empty type or entity name.
            ConfigurationResult result = ConfigurationResult.IncompletePropertyValueList;
            if (definition != null)
            {
                List<SystemProperty> values = new List<SystemProperty>();
                int id = 0;
                // Check if the system is already available.
                if (!string.IsNullOrEmpty(definition.SystemTypeName) && !string.IsNullOrEmpty(definition.entityName))
                {
                    lock (m_locker)
                    {
                        // Copy all the system definition properties that are defined.
                        
                        if (definition.Values != null)
                        {
                            foreach (SystemProperty systemProperty in definition.Values)
                            {
                                // Secret values are wrapped in place in the caller's definition
                                // before it is stored.
                                if (m_dataCollection.IsSecretField(definition.SystemTypeName, systemProperty.Name))
                                {
                                    systemProperty.Value = m_keyWrapper.Wrap(systemProperty.Value);
                                }
                                values.Add(systemProperty);
                            }
                        }
                        //check if system of type and name already exists - definition is modified in-function when association is found 
                        result = m_dataCollection.AddSystemDefinition(definition, false, out id);
                    }
                }

                if (result == ConfigurationResult.Ok)
                {
                    // Only a definition that is to be connected triggers a license pass for its
                    // type.
                    if(definition.Connect)
                    {
                        MethodsDispatcher.ExecuteMethod(ExeOnLicensesChanged, new object[] { new List<string>() { definition.SystemTypeName } });
                    }
                    m_eventServer?.SendMessage(new SystemDefinitionAddedEvent(GetSystemDefinition(id)),
                        EventClientDestinations.All);
                }
            }
            return result;
        }

        /// <summary>
        /// Delete a system-definition for an id.
        /// </summary>
        /// <param name="systemId">The id of the definition to delete.</param>
        /// <returns>The result.</returns>
        public ConfigurationResult DeleteSystemDefinition(int systemId)
        {
            ConfigurationResult result = ConfigurationResult.UnknownEntity;
            if (m_client != null)
            {
                lock (m_locker)
                {
                    SystemDefinition definition = m_dataCollection.GetSystemDefinition(systemId);
                    if (definition != null)
                    {
                        if (!string.IsNullOrEmpty(definition.SystemTypeName) && !string.IsNullOrEmpty(definition.entityName))
                        {
                            // The disconnect request goes out before the definition is deleted. A
                            // definition with an empty type or entity name is kept, and the result
                            // stays UnknownEntity.
                            result = ConfigurationResult.Ok;
                            m_client.PublishConnectionRequest(definition.SystemTypeName, definition.entityName, null);
                        }

                        if (result == ConfigurationResult.Ok)
                        {
                            result = m_dataCollection.DeleteSystemDefinition(systemId);
                        }

                        if (result == ConfigurationResult.Ok)
                        {
                            m_dataCollection.RemoveSystemData(definition.SystemTypeName, definition.entityName);

                            // Dropping the id frees a license slot, which the following pass may
                            // give to another configured system of the same type.
                            if (m_licensedSystems.ContainsKey(definition.SystemTypeName))
                            {
                                m_licensedSystems[definition.SystemTypeName].Remove(systemId);
                            }

                            MethodsDispatcher.ExecuteMethod(ExeOnLicensesChanged, new object[] { new List<string>() { definition.SystemTypeName } });
                            m_eventServer?.SendMessage(new SystemDefinitionDeletedEvent(systemId),
                                EventClientDestinations.All);
                        }
                    }
                }
            }
            else
            {
                m_logger?.LogError("MqttClient not available");
                result = ConfigurationResult.UnknownProcessingError;
            }

            return result;
        }

        /// <summary>
        /// Get the list of currently available event types for a definition id.
        /// </summary>
        /// <param name="systemDefinitionId">The system definition id.</param>
        /// <returns>The list of event types.</returns>
        public IList<TypeDescription> GetEventTypes(int systemDefinitionId)
        {
            return m_dataCollection.GetEventTypes(systemDefinitionId);
        }

        /// <summary>
        /// Get all currently available event definition ids.
        /// </summary>
        /// <returns>The list of definition ids.</returns>
        public IList<int> GetEventDefinitions()
        {
            return m_dataCollection.GetEventDefinitions();
        }

        /// <summary>
        /// Get basic information about the event.
        /// </summary>
        /// <param name="eventId">The event id to get the information from.</param>
        /// <returns>The event definition.</returns>
        public EventDefinition GetEventDefinition(int eventId)
        {
            return m_dataCollection.GetEventDefinition(eventId);
        }

        /// <summary>
        /// Set a new full event definition for an id.
        /// </summary>
        /// <param name="eventId">The id of the definition to update.</param>
        /// <param name="definition">The new event definition.</param>
        /// <returns>The result.</returns>
        public ConfigurationResult SetEventDefinition(int eventId, EventDefinition definition)
        {
            ConfigurationResult result = m_dataCollection.SetEventDefinition(eventId, definition);
            if (result == ConfigurationResult.Ok)
            {
                m_eventServer?.SendMessage(new EventDefinitionChangedEvent(GetEventDefinition(eventId)),
                    EventClientDestinations.All);
            }
            return result;
        }

        /// <summary>
        /// Add a new event definition.
        /// </summary>
        /// <param name="definition">The new event definition.</param>
        /// <returns>The result.</returns>
        public ConfigurationResult AddEventDefinition(EventDefinition definition)
        {
            int id = 0;
            ConfigurationResult result = m_dataCollection.AddEventDefinition(definition, out id);
            if (result == ConfigurationResult.Ok)
            {
                m_eventServer?.SendMessage(new EventDefinitionAddedEvent(GetEventDefinition(id)),
                    EventClientDestinations.All);
            }
            return result;
        }

        /// <summary>
        /// Delete an event definition for an id.
        /// </summary>
        /// <param name="eventId">The id of the definition to delete.</param>
        /// <returns>The result.</returns>
        public ConfigurationResult DeleteEventDefinition(int eventId)
        {
            ConfigurationResult result = m_dataCollection.DeleteEventDefinition(eventId);
            if (result == ConfigurationResult.Ok)
            {
                m_eventServer?.SendMessage(new EventDefinitionDeletedEvent(eventId),
                    EventClientDestinations.All);
            }
            return result;
        }

        /// <summary>
        /// Get the list of currently available action types for a definition id.
        /// </summary>
        /// <param name="systemDefinitionId">The system definition id.</param>
        /// <returns>The list of action types.</returns>
        public IList<TypeDescription> GetActionTypes(int systemDefinitionId)
        {
            return m_dataCollection.GetActionTypes(systemDefinitionId);
        }

        /// <summary>
        /// Get all currently available action definition ids.
        /// </summary>
        /// <returns>The list of definition ids.</returns>
        public IList<int> GetActionDefinitions()
        {
            return m_dataCollection.GetActionDefinitions();
        }

        /// <summary>
        /// Get basic information about the action.
        /// </summary>
        /// <param name="actionId">The event id to get the information from.</param>
        /// <returns>The action definition.</returns>
        public ActionDefinition GetActionDefinition(int actionId)
        {
            return m_dataCollection.GetActionDefinition(actionId);
        }

        /// <summary>
        /// Set a new full action definition for an id.
        /// </summary>
        /// <param name="actionId">The id of the definition to update.</param>
        /// <param name="definition">The new action definition.</param>
        /// <returns>The result.</returns>
        public ConfigurationResult SetActionDefinition(int actionId, ActionDefinition definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            ConfigurationResult result = ConfigurationResult.UnknownEntity;
            if (m_client != null)
            {
                string systemType, systemName, actionType, actionName, eventId;
                // Names are read from the incoming definition before it is stored. The request
                // below is sent only when all four names resolve.
                GetActionProperties(definition, out systemType, out systemName, out actionType, out actionName, out eventId);

                result = m_dataCollection.SetActionDefinition(actionId, definition);
                if (result == ConfigurationResult.Ok)
                {
                    if (!string.IsNullOrEmpty(systemType) && !string.IsNullOrEmpty(systemName) &&
                        !string.IsNullOrEmpty(actionType) && !string.IsNullOrEmpty(actionName))
                    {
                        // As in OnActionRequestReceived, null properties mean a stop.
                        m_client.PublishActionRequest(systemType, systemName, actionType, actionName, null);
                    }
                    m_eventServer?.SendMessage(new ActionDefinitionChangedEvent(GetActionDefinition(actionId)),
                        EventClientDestinations.All);
                }
            }
            else
            {
                m_logger?.LogError("MqttClient not available");
                result = ConfigurationResult.UnknownProcessingError;
            }
            return result;
        }

        /// <summary>
        ///  test a action definition for an id.
        /// </summary>
        /// <param name="definition">The action definition.</param>
        public void TestActionDefinition(ActionDefinition definition)
        {
            if (definition != null)
            {
                if (m_client != null)
                {                 
                    List<SystemProperty> values = GetActionProperties(definition, out string systemType, out string systemName, out string actionType, out string actionName, out string eventId);

                    // IsEnabled is set on the caller's object.
                    definition.IsEnabled = true;
                    // Finally, disable the stop setting since we no longer need it and it is altered by the driver.
                    SystemProperty systemProperty = SystemProperty.GetProperty(values, "ActionIsStoppable");
                    if (systemProperty != null)
                    {
                        // The list is new but holds the definition's own property objects, so this
                        // also changes ActionIsStoppable in the caller's definition.
                        systemProperty.Value = false.ToString();
                    }

                    if (!string.IsNullOrEmpty(systemType) && !string.IsNullOrEmpty(systemName) &&
                        !string.IsNullOrEmpty(actionType) && !string.IsNullOrEmpty(actionName))
                    {
                        m_client.PublishActionRequest(systemType, systemName, actionType, actionName,
                            new JsonSystemProperties(values));
                    }
                }
                else
                {
                    m_logger?.LogError("MqttClient not available");
                }
            }
        }

        /// <summary>
        /// Add a new action definition.
        /// </summary>
        /// <param name="definition">The new action definition.</param>
        /// <returns>The result.</returns>
        public ConfigurationResult AddActionDefinition(ActionDefinition definition)
        {
            int id = 0;
            ConfigurationResult result = m_dataCollection.AddActionDefinition(definition, out id);
            if (result == ConfigurationResult.Ok)
            {
                m_eventServer?.SendMessage(new ActionDefinitionAddedEvent(GetActionDefinition(id)),
                    EventClientDestinations.All);
            }
            return result;
        }

        /// <summary>
        /// Delete an action definition for an id.
        /// </summary>
        /// <param name="actionId">The id of the definition to delete.</param>
        /// <returns>The result.</returns>
        public ConfigurationResult DeleteActionDefinition(int actionId)
        {
            ConfigurationResult result = ConfigurationResult.UnknownEntity;
            if (m_client != null)
            {
                // Read before deleting so the system and action names can still be resolved for
                // the stop request.
                ActionDefinition actionDefinition = m_dataCollection.GetActionDefinition(actionId);
                result = m_dataCollection.DeleteActionDefinition(actionId);
                if (result == ConfigurationResult.Ok)
                {
                    string systemType, systemName, actionType, actionName, eventId;
                    GetActionProperties(actionDefinition, out systemType, out systemName, out actionType, out actionName, out eventId);

                    if (!string.IsNullOrEmpty(systemType) && !string.IsNullOrEmpty(systemName) &&
                        !string.IsNullOrEmpty(actionType) && !string.IsNullOrEmpty(actionName))
                    {
                        m_client.PublishActionRequest(systemType, systemName, actionType, actionName, null);
                    }
                    m_eventServer?.SendMessage(new ActionDefinitionDeletedEvent(actionId),
                        EventClientDestinations.All);
                }
            }
            else
            {
                m_logger?.LogError("MqttClient not available");
                result = ConfigurationResult.UnknownProcessingError;
            }

            return result;
        }
        /// <summary>
        /// Gets the system activity log.
        /// </summary>
        /// <param name="filter">The log filter to apply.</param>
        /// <returns>The log entries in chronological order.</returns>
        public IList<SystemLogEntry> GetActivityLog(ActivityLogFilter filter)
        {
            return m_dataCollection.GetAllActivityLogging(filter);
        }

        /// <summary>
        /// Gets the system activity log file.
        /// </summary>
        /// <returns>The log entries as file content in chronological order as bytearray</returns>
        public byte[] GetActivityLogFile()
        {
            return m_dataCollection.GetAllActivityLoggingFile();
        }

        /// <summary>
        /// Gets the list of all action types available in the activity log.
        /// </summary>
        /// <returns>The list of all action types available in the activity log.</returns>
        public IList<SystemTypeProperty> GetActivityLogActionTypes()
        {
            return m_dataCollection.GetActivityLogActionTypes();
        }

        /// <summary>
        /// Gets the list of all event types available in the activity log.
        /// </summary>
        /// <returns>The list of all event types available in the activity log.</returns>
        public IList<SystemTypeProperty> GetActivityLogEventTypes()
        {
            return m_dataCollection.GetActivityLogEventTypes();
        }

        /// <summary>
        /// Gets the full configuration file in binary format as tar file.
        /// </summary>
        /// <returns>The full configuration file in binary format.</returns>
        public byte[] GetConfigurationFile()
        {
            return m_dataCollection.GetConfigurationFile();
        }

        /// <summary>
        /// Sets the full configuration file from a tar file in binary format.
        /// </summary>
        /// <param name="configFile">The full configuration file in binary format.</param>
        /// <returns>The result.</returns>
        public ConfigurationResult SetConfigurationFile(byte[] configFile)
        {
            ConfigurationResult result = ConfigurationResult.CorruptConfigurationFile;
            if (m_client != null)
            {
                lock (m_locker)
                {
                    // Get a list of all currently defined systems to remove them.
                    List<Tuple<string, string>> reconnectSystems = new List<Tuple<string, string>>();
                    // Old names are collected before loading, because afterwards the collection
                    // holds only the new configuration. They are gathered only when a driver
                    // handler is present, and only for ids above 100, the same filter
                    // ConnectAllSystems uses.
                    if (m_bDriverHandlerAvailable)
                    {
                        foreach (int systemId in m_dataCollection.GetSystemDefinitions())
                        {
                            if (systemId > 100)
                            {
                                SystemDefinition? systemDefinition = m_dataCollection.GetSystemDefinition(systemId);
                                if (systemDefinition != null && !string.IsNullOrEmpty(systemDefinition.SystemTypeName) &&
                                    !string.IsNullOrEmpty(systemDefinition.entityName))
                                {
                                    reconnectSystems.Add(new Tuple<string, string>(systemDefinition.SystemTypeName, systemDefinition.entityName));
                                }
                            }
                        }
                    }

                    // Load the new configuration
                    result = m_dataCollection.SetConfigurationFile(configFile);

                    // Old systems are disconnected only when the new file loaded; on failure
                    // nothing is published.
                    if (result == ConfigurationResult.Ok)
                    {
                        // Delete the previous systems that are connected.
                        if (m_bDriverHandlerAvailable)
                        {
                            foreach (Tuple<string, string> system in reconnectSystems)
                            {
                                // ConnectAllSystems then clears the licensed lists and connects
                                // the new systems within the license counts.
                                m_client.PublishConnectionRequest(system.Item1, system.Item2, null);
                            }
                        }

                        // Connect all the systems.
                        ConnectAllSystems();
                        m_eventServer?.SendMessage(new ConfigurationFileChangedEvent(),
                            EventClientDestinations.All);
                    }
                }

            }
            else
            {
                m_logger?.LogError("MqttClient not available");
                result = ConfigurationResult.UnknownProcessingError;
            }
            return result;
        }

        /// <summary>
        /// Check if application is licensed
        /// </summary>
        /// <returns>true: is licensed, false: license state is not G (:green)</returns>
        public bool ApplicationLicensed()
        {
            return m_licenseHelper.IntelligentControlLicensed;
        }

        /// <summary>
        /// Get license information
        /// </summary>
        /// <returns>list with license information (e.g. nr of available licenses)</returns>
        public IList<LicenseInformation> GetLicenses()
        {
            IList<LicenseInformation> licenses = new List<LicenseInformation>();
            // first add top-level S2S license information
            licenses.Add(new LicenseInformation(S2SLicenses.GetLicenseName(string.Empty), null, 
                m_licenseHelper.IntelligentControlLicensed ? 1 : 0, 
                m_licenseHelper.IntelligentControlLicensed ? 1 : 0));
            // then subsystems licenses
            foreach (string systemType in S2SSettings.SupportedSystemTypes)
            {
                licenses.Add(new LicenseInformation(S2SLicenses.GetLicenseName(systemType), systemType,
                    m_licenseHelper.GetNumberOfLicenses(systemType), m_licensedSystems[systemType].Count));
            }
            return licenses;
        }

        /// <summary>
        /// Get empty capability
        /// </summary>
        /// <returns>Serialized JSON-structure</returns>
        public byte[] GetEmptyCapability()
        {
            return m_licenseHelper.GetEmptyCapability();
        }

        /// <summary>
        /// Get full capability
        /// </summary>
        /// <returns>Serialized JSON-structure</returns>
        public byte[] GenerateCapability(GenerateCapabilityData generateData)
        {
            return m_licenseHelper.GenerateCapability(generateData);
        }

        /// <summary>
        /// process capability of license server
        /// </summary>
        /// <param name="capabilityResponse">capability response serialized to bytearray</param>
        /// <returns>true: bytearray contained license and has been installed, false: errors occured</returns>
        public bool ProcessCapability(byte[] capabilityResponse)
        {
            return m_licenseHelper.ProcessCapability(capabilityResponse);
        }

        /// <summary>
        /// Dispose of the service
        /// </summary>
        /// <param name="disposing">true when disposing.</param>
        protected override void Dispose(bool disposing)
        {
            // m_client is set to null, so afterwards the methods that check it log "MqttClient not
            // available" and return their error result.
            if (disposing && m_client != null)
            {
                m_client.Dispose();
                m_client = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// try to connect all configured systems, licences and remote handler check
        /// </summary>
        private void ConnectAllSystems()
        {
            // Monitor locks are re-entrant, so this method also runs from callers that already
            // hold m_locker, such as OnRemoteClientAvailable and SetConfigurationFile.
            lock (m_locker)
            {
                // Check if licensed or remote handler are available
                foreach(KeyValuePair<string, List<int>> system in m_licensedSystems)
                {
                    // Emptying every list makes the following pass rebuild the licensed sets from
                    // the configuration. When a driver handler is present, every licensed system
                    // therefore gets a new connection request.
                    system.Value.Clear();
                }
                MethodsDispatcher.ExecuteMethod(ExeOnLicensesChanged, null);
            }
            // Without a driver handler, every definition with an id above 100 is marked
            // disconnected and announced, after the license pass has run.
            if (!m_bDriverHandlerAvailable)
            {
                // Mark all connections as lost.
                foreach (int systemId in m_dataCollection.GetSystemDefinitions())
                {
                    if (systemId > 100)
                    {
                        m_dataCollection.SetConnectionState(systemId, false);
                        m_eventServer?.SendMessage(new SystemDefinitionDisconnectedEvent(systemId),
                            EventClientDestinations.All);
                    }
                }
            }
        }

        /// <summary>
        /// callback for timer of connection test
        /// </summary>
        /// <param name="state">opened connection (unique per test by systemdefinition id)</param>
        private void TestConnectionTimeout(object state)
        {
            // The state is the boxed test id handed to the timer in TestSystemDefinition.
            int systemdefinitionId = (int)state;
            lock(m_locker)
            {
                if (m_testedConnections != null)
                {
                    if (m_testedConnections.ContainsKey(systemdefinitionId))
                    {
                        m_testedConnections[systemdefinitionId].Dispose();
                        m_testedConnections.Remove(systemdefinitionId);
                        m_logger.LogDebug("Test connection timeout id={0}", systemdefinitionId);
                    }
                }
            }
            m_eventServer?.SendMessage(new SystemDefinitionConnectionFailedEvent(systemdefinitionId),
                EventClientDestinations.All);
        }

        /// <summary>
        /// extracts relevant information of action definition
        /// </summary>
        /// <param name="definition">action definition</param>
        /// <param name="systemType">system type</param>
        /// <param name="systemName">system instance name</param>
        /// <param name="actionType">action type name</param>
        /// <param name="actionName">action instance name</param>
        /// <param name="eventId">id of connected trigger</param>
        /// <returns>list of action properties</returns>
        private List<SystemProperty> GetActionProperties(ActionDefinition definition, out string systemType, out string systemName, out string actionType, out string actionName, out string eventId)
        {
            // systemType and systemName stay null when the definition has no system id or the
            // system no longer exists. Callers then publish nothing. The returned list is new but
            // shares its property objects with definition.Values.
            systemType = null;
            systemName = null;
            actionType = definition.ActionTypeName;
            actionName = definition.entityName;
            eventId = definition.EventDefinitionId.HasValue ? definition.EventDefinitionId.ToString() : null;

            List<SystemProperty> values = null;
            if (definition.SystemDefinitionId.HasValue)
            {
                SystemDefinition systemDefinition = m_dataCollection.GetSystemDefinition(definition.SystemDefinitionId.Value);
                if (systemDefinition != null)
                {
                    systemName = systemDefinition.entityName;
                    systemType = systemDefinition.SystemTypeName;
                }
            }
            if (definition.Values != null)
            {
                values = new List<SystemProperty>(definition.Values);
            }
            else
            {
                // Create an empty list when not handling an edit.
                values = new List<SystemProperty>();
            }

            return values;
        }
    }
}
