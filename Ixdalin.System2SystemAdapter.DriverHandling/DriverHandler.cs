/*
 * Connects a set of system device drivers to an MQTT broker, keyed by system type. Requests
 * arriving over MQTT (connect, disconnect, test connection, start and stop action) are routed to
 * the matching device, and device events (connected, disconnected, discovered, lost, event
 * changed, single shot) are published back. The MQTT client is wired up by Initialize, which must
 * run before the device handlers publish anything. Devices are initialized only when the broker
 * reports a connection and are shut down when it drops. Connection requests that arrive before
 * initialization are queued and replayed on the next broker connect, and the names of retained
 * events are remembered per system so a disconnect can clear them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;
using Ixdalin.System2SystemAdapter.ConfigurationInterface;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.System2SystemAdapter.S2SInterfaces;
using System.Collections.Concurrent;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;

namespace Ixdalin.System2SystemAdapter.DriverHandling
{
    /// <summary>
    /// Defines the <see cref="ConnectionRequestEventArgs" />.
    /// </summary>
    public class ConnectionRequestEventArgs : EventArgs
    {
        //====================
        //==members
        private readonly string m_systemType;
        /// <summary>
        /// Together with the system type, this is passed to the device as the name to connect or
        /// disconnect.
        /// </summary>
        private readonly string m_systemName;
        /// <summary>
        /// A null collection is read by the handler as a disconnect request, and a non-null one as
        /// a connect or test request with these properties.
        /// </summary>
        private readonly IReadOnlyCollection<SystemProperty> m_connectionProperties;

        //====================
        //==properties
        /// <summary>
        /// Gets the SystemType.
        /// </summary>
        public string SystemType => m_systemType;

        /// <summary>
        /// Gets the SystemName.
        /// </summary>
        public string SystemName => m_systemName;

        /// <summary>
        /// Gets the ConnectionProperties.
        /// </summary>
        public IReadOnlyCollection<SystemProperty> ConnectionProperties => m_connectionProperties;

        //====================
        //==ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionRequestEventArgs"/> class.
        /// </summary>
        /// <param name="systemType"><see cref="string"/>.</param>
        /// <param name="systemName"><see cref="string"/>.</param>
        /// <param name="connectionProperties"><see cref="IReadOnlyCollection{SystemProperty}"/>.</param>
        public ConnectionRequestEventArgs(string systemType, string systemName, IReadOnlyCollection<SystemProperty> connectionProperties)
        {
            // Values are stored as given, with no null checks, so the handler's null test on the
            // properties reaches the caller's value unchanged.
            m_systemType = systemType;
            m_systemName = systemName;
            m_connectionProperties = connectionProperties;
        }
    }

    /// <summary>
    /// Defines the <see cref="DriverHandler" />.
    /// </summary>
    public class DriverHandler: IDisposable
    {
        //====================
        //==members
        readonly object m_locker = new object();
        /// <summary>
        /// Set only from the result of the MQTT initialization and cleared first thing in Shutdown;
        /// every request and device handler tests it before acting.
        /// </summary>
        private bool m_bInitialized;
        /// <summary>
        /// Created in the constructor and set to null only by Dispose, after which Shutdown skips
        /// the MQTT teardown.
        /// </summary>
        private MqttDriverClient m_mqtt;
        /// <summary>
        /// One device per system type; every incoming request is routed by looking its type up
        /// here.
        /// </summary>
        private Dictionary<string, ISystemDevice> m_systemDevices = new Dictionary<string, ISystemDevice>();
        /// <summary>
        /// Handed to each device when it is initialized on broker connect, and shut down together
        /// with the devices.
        /// </summary>
        private ISystemDiscovery m_deviceDiscovery;
        private ILogging m_logger;
        /// <summary>
        /// Not used directly here; it is passed to each device's Initialize.
        /// </summary>
        private IKeyWrapper m_keyWrapper;

        // pending connection requests
        List<ConnectionRequestEventArgs> m_pendingConnectionRequests = new List<ConnectionRequestEventArgs>();

        // buffer containing a list of publish event changes which are published reatained
        Dictionary<Tuple<string, string>, List<Tuple<string, string>>> m_allPublishedRetainedEvents = new Dictionary<Tuple<string, string>, List<Tuple<string, string>>>();

        //====================
        //==ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="DriverHandler"/> class.
        /// </summary>
        /// <param name="logger">The logger<see cref="ILogging"/>.</param>
        /// <param name="devices">The devices <see cref="System.Collections.Generic.List{ISystemDevice}"/>.</param>
        /// <param name="systemDiscovery">The device discovery <see cref="ISystemDiscovery"/>.</param>
        /// <param name="keyWrapper">The user keystore helper as <see cref="IKeyWrapper"/>.</param>
        public DriverHandler(ILogging logger, System.Collections.Generic.List<ISystemDevice> devices, ISystemDiscovery systemDiscovery, IKeyWrapper keyWrapper)
        {
            // Null and empty device lists are both rejected, so the dictionary always holds at
            // least one entry after construction.
            if (devices == null)
                throw new ArgumentNullException(nameof(devices));

            if (devices.Count == 0)
                throw new ArgumentException("Need at least one device", nameof(devices));

            // The logger is checked after the device list, so a call with both missing reports the
            // devices argument first.
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));

            foreach (ISystemDevice device in devices)
            {
                // Dictionary.Add throws ArgumentException on a repeated key, so two devices with
                // the same SystemType make construction fail.
                m_systemDevices.Add(device.SystemType, device);
            }

            // The discovery and key wrapper are stored but not used until the broker connects and
            // devices are initialized.
            m_deviceDiscovery = systemDiscovery ?? throw new ArgumentNullException(nameof(systemDiscovery));

            m_keyWrapper = keyWrapper ?? throw new ArgumentNullException(nameof(keyWrapper));

            // The MQTT client exists from here on but has no handlers and no broker until
            // Initialize runs.
            m_mqtt = new MqttDriverClient();
        }

        /// <summary>
        /// see https://docs.microsoft.com/en-us/dotnet/standard/garbage-collection/implementing-dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the managed MQTT client is released; devices and discovery are stopped through
            // Shutdown instead.
            if (disposing)
            {
                if (m_mqtt != null)
                {
                    m_mqtt.Dispose();
                    // Clearing the field makes a second Dispose a no-op and lets Shutdown tell
                    // that the client is already gone.
                    m_mqtt = null;
                }
            }
        }

        /// <summary>
        /// see https://docs.microsoft.com/en-us/dotnet/standard/garbage-collection/implementing-dispose
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        //====================
        //==public methods
        /// <summary>
        /// The Initialize.
        /// </summary>
        /// <param name="mqttCommunication"><see cref="IMqttCommunication"/>.</param>
        /// <param name="mqttBroker"><see cref="string"/>.</param>
        /// <param name="mqttBrokerPort"><see cref="int"/>.</param>
        /// <param name="mqttUseTls"><see cref="bool"/>.</param>
        /// <param name="mqttUsername">The username to be used on mqtt broker authentication <see cref="string"/>.</param>
        /// <param name="mqttUsersClientid">The clientId the user want to set as <see cref="string"/>.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        public bool Initialize(IMqttCommunication mqttCommunication, string mqttBroker, int mqttBrokerPort, bool mqttUseTls, string mqttUsername, string mqttUsersClientid)
        {
            // The null check runs even when already initialized, so a null argument throws on
            // every call.
            if (mqttCommunication == null)
                throw new ArgumentNullException(nameof(mqttCommunication));

            // Stays false if the handler is already initialized, so a second call after a
            // successful one returns false without touching anything.
            bool result = false;

            // After a failed attempt the flag is still false, so a retry runs the whole wiring
            // again.
            if (!m_bInitialized)
            {
                foreach (var device in m_systemDevices.Values)
                {
                    // Removing a handler that is not attached does nothing, so each
                    // remove-then-add pair leaves exactly one subscription even when Initialize is
                    // retried.
                    device.OnSystemConnected -= SystemConnected;
                    device.OnSystemConnected  += SystemConnected;
                    device.OnSystemDisconnected -= SystemDisconnected;
                    device.OnSystemDisconnected += SystemDisconnected;
                    device.OnSystemDiscovered -= SystemDiscovered;
                    device.OnSystemDiscovered += SystemDiscovered;
                    device.OnSystemLost -= SystemLost;
                    device.OnSystemLost += SystemLost;
                    device.OnSystemEventChanged -= SystemEventChanged;
                    device.OnSystemEventChanged += SystemEventChanged;
                    device.OnSystemSingleShotFired -= SystemSingleShotFired;
                    device.OnSystemSingleShotFired += SystemSingleShotFired;
                }

                // Paired with MethodsDispatcher.Terminate in Shutdown.
                MethodsDispatcher.Initialize(m_logger);

                // prepare mqtt
                m_mqtt.OnUdpReceiver -= OnUdpReceiverChanged;
                // Wired before the client is initialized, so a broker connection raised during
                // initialization already reaches OnBrokerConnectionChanged.
                m_mqtt.OnUdpReceiver += OnUdpReceiverChanged;
                m_mqtt.BrokerConnectionChanged -= OnBrokerConnectionChanged;
                m_mqtt.BrokerConnectionChanged += OnBrokerConnectionChanged;
                m_mqtt.OnConnectionRequest -= OnMQTTConnectionRequest;
                m_mqtt.OnConnectionRequest += OnMQTTConnectionRequest;
                m_mqtt.OnTestConnectionRequest -= OnMQTTTestConnectionRequest;
                m_mqtt.OnTestConnectionRequest += OnMQTTTestConnectionRequest;
                m_mqtt.OnActionRequest -= OnMQTTActionRequest;
                m_mqtt.OnActionRequest += OnMQTTActionRequest;
                m_mqtt.OnRemoteClientAvailable -= OnRemoteClientPresent;
                m_mqtt.OnRemoteClientAvailable += OnRemoteClientPresent;

                // initialize mqtt
                result = m_mqtt.Initialize(
                    m_logger,
                    mqttCommunication,
                    mqttBroker,
                    S2SSettings.MqttRootTopic,
                    new List<string>
                    {
                        S2SSettings.MqttActionsTopic,
                        S2SSettings.MqttClientsTopic,
                        S2SSettings.MqttConnectionTopic,
                        S2SSettings.MqttDiagnosticsTopic,
                        S2SSettings.MqttTestConnectionTopic
                    },
                    mqttBrokerPort,
                    mqttUseTls,
                    mqttUsername,
                    null,
                    mqttUsersClientid);

                // Devices only start publishing once this is true; if the broker connects before
                // this line, connection requests in that window are queued rather than handled.
                m_bInitialized = result;
            }

            // True only when this call performed a successful MQTT initialization.
            return result;
        }

        /// <summary>
        /// The Shutdown.
        /// </summary>
        public void Shutdown()
        {
            // Cleared first so that device events raised during teardown return at their guard
            // without publishing to a client that is being shut down.
            m_bInitialized = false;

            // Paired with MethodsDispatcher.Initialize in Initialize.
            MethodsDispatcher.Terminate();

            // Taken so this teardown cannot interleave with OnBrokerConnectionChanged, which
            // initializes or shuts down the same devices under the same lock.
            lock (m_locker)
            {
                foreach (var device in m_systemDevices.Values)
                {
                    device.OnSystemConnected -= SystemConnected;
                    device.OnSystemDisconnected -= SystemDisconnected;
                    device.OnSystemDiscovered -= SystemDiscovered;
                    device.OnSystemLost -= SystemLost;
                    device.OnSystemEventChanged -= SystemEventChanged;
                    device.OnSystemSingleShotFired -= SystemSingleShotFired;
                    // Each device is shut down after its handlers are removed, so anything it
                    // raises while stopping is no longer received.
                    device.Shutdown();
                }
            }

            // Discovery is stopped after the devices that were given it.
            if (m_deviceDiscovery != null)
                m_deviceDiscovery.Shutdown();

            // Null here means Dispose already ran, and the MQTT teardown is skipped.
            if (m_mqtt != null)
            {
                m_mqtt.OnUdpReceiver -= OnUdpReceiverChanged;
                m_mqtt.BrokerConnectionChanged -= OnBrokerConnectionChanged;
                m_mqtt.OnConnectionRequest -= OnMQTTConnectionRequest;
                m_mqtt.OnTestConnectionRequest -= OnMQTTTestConnectionRequest;
                m_mqtt.OnActionRequest -= OnMQTTActionRequest;
                m_mqtt.OnRemoteClientAvailable -= OnRemoteClientPresent;

                // The client is shut down last, after devices and discovery have stopped producing
                // events.
                m_mqtt.Shutdown();
            }
        }

        /// <summary>
        /// The OnUdpReceiverChanged.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="UdpReceiverEventArgs"/>.</param>
        private void OnUdpReceiverChanged(object sender, UdpReceiverEventArgs e)
        {
            // Passes the endpoint reported by the MQTT client to the logger; nothing else here
            // reads it.
            m_logger?.SetHostAndPort(e.Hostname, e.Port);
        }

        /// <summary>
        /// The OnBrokerConnectionChanged.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="BrokerConnectionChangedEventArgs"/>.</param>
        private void OnBrokerConnectionChanged(object sender, BrokerConnectionChangedEventArgs e)
        {
            // Any exception is logged as fatal and then rethrown, so it still reaches the code
            // that raised the event.
            try
            {
                // Held across device initialization and the replay of pending requests so Shutdown
                // and queued requests cannot change the devices or the queue halfway.
                lock (m_locker)
                {
                    if (e.Connected)
                    {
                        // Becomes false only when the device dictionary is empty, and then neither
                        // the announcements nor the replay run.
                        bool something_initialized = true;

                        if (m_systemDevices.Count == 0)
                        {
                            m_logger?.LogError("No plugins found!!");
                            something_initialized = false;
                        }

                        // send device present messages
                        if (something_initialized)
                        {
                            foreach (var device in m_systemDevices.Values)
                            {
                                // Each device's connection property descriptions are published
                                // under its system type before the adapter announces itself.
                                m_mqtt.PublishConnectionProperties(device.SystemType, new JsonConnectionProperties(device.ConnectionProperties.Properties, device.ConnectionProperties.PropertyValues));
                            }

                            // send adapter present message
                            m_mqtt.PublishClientPresent();

                            foreach (var device in m_systemDevices.Values)
                            {
                                // Devices are initialized only after the announcements, and this
                                // runs again on every broker reconnect after the drop branch has
                                // shut them down.
                                device.Initialize(m_logger, m_deviceDiscovery, m_keyWrapper);
                            }
                        }

                        if (something_initialized)
                        {
                            // A snapshot is iterated because a replayed request that still finds
                            // the handler uninitialized is added to the live list again.
                            var pendingRequests = m_pendingConnectionRequests.ToList();
                            foreach (ConnectionRequestEventArgs args in pendingRequests)
                            {
                                m_logger?.LogDebug("Handle pending connection request for type \"{0}\" name \"{1}\"", args.SystemType, args.SystemName);

                                // Each replayed request takes the same path as a fresh one:
                                // disconnect on null properties, connect otherwise, or queue again
                                // if not yet initialized.
                                OnMQTTConnectionRequest(this, args);
                            }
                            // Only the snapshot's leading entries are removed; for example, with 2
                            // queued and 1 re-added during the replay, entries 0 and 1 go and the
                            // re-added one stays for the next connect.
                            m_pendingConnectionRequests.RemoveRange(0, pendingRequests.Count);
                        }
                    }
                    else
                    {
                        // A broker drop shuts down every device and discovery, and the next
                        // connect re-initializes them.
                        foreach (var device in m_systemDevices.Values)
                        {
                            device.Shutdown();
                        }

                        if (m_deviceDiscovery != null)
                            m_deviceDiscovery.Shutdown();
                    }
                }
            }
            catch (Exception excptn)
            {
                // The full exception text is logged before rethrowing.
                m_logger?.LogFatal("Driverhandler.OnBrokerConnectionChanged unhandled exception {0}", excptn.ToString());
                throw;
            }
        }

        /// <summary>
        /// The OnMQTTConnectionRequest.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="ConnectionRequestEventArgs"/>.</param>
        private void OnMQTTConnectionRequest(object sender, ConnectionRequestEventArgs e)
        {
            // Not locked here; before initialization the request is queued, otherwise it is
            // handled at once.
            if (m_bInitialized)
            {
                // Requests for a type with no device are logged and dropped, not queued.
                if (m_systemDevices.ContainsKey(e.SystemType))
                {
                    // A null property collection marks a disconnect for the named system.
                    if (e.ConnectionProperties == null)
                    {
                        // disconnect
                        m_logger?.LogDebug("DisconnectRequest: {0}/{1}", e.SystemType, e.SystemName);

                        // Only the system name is passed; the device decides what disconnecting
                        // that name means.
                        m_systemDevices[e.SystemType].Disconnect(e.SystemName);
                    }
                    else
                    {
                        // connect
                        m_logger?.LogDebug("ConnectionRequest: {0}/{1} Props: {2}", e.SystemType, e.SystemName, String.Join(",", e.ConnectionProperties));

                        // The properties are copied into a new list, so the device gets a List it
                        // can use apart from the caller's read-only collection.
                        m_systemDevices[e.SystemType].Connect(
                            e.SystemName,
                            new List<SystemProperty>(e.ConnectionProperties));
                    }
                }
                else
                {
                    // The request is discarded after logging.
                    m_logger?.LogError("Connection request for unkown device type \"{0}\". Race condition?", e.SystemType);
                }
            }
            else
            {
                m_logger?.LogDebug("Connection request for device type \"{0}\". But not yet initialized", e.SystemType);

                // The lock guards the queue against the replay and removal in
                // OnBrokerConnectionChanged; the same thread may already hold it during a replay,
                // which Monitor allows.
                lock (m_locker)
                {
                    // remember connection request for later (reconnection?)
                    m_pendingConnectionRequests.Add(e);
                }
            }
        }

        /// <summary>
        /// The OnMQTTTestConnectionRequest.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="ConnectionRequestEventArgs"/>.</param>
        private void OnMQTTTestConnectionRequest(object sender, ConnectionRequestEventArgs e)
        {
            // Stays false when not initialized, when the type is unknown or when no properties are
            // given, so every request still gets a reply.
            bool bTestResult = false;

            if (m_bInitialized)
            {
                if (m_systemDevices.ContainsKey(e.SystemType))
                {
                    // A test with null properties is not run and is answered with false.
                    if (e.ConnectionProperties != null)
                    {
                        // test connection
                        bTestResult = m_systemDevices[e.SystemType].TestConnection(
                            e.SystemName,
                            new List<SystemProperty>(e.ConnectionProperties));
                    }
                }
                else
                {
                    // The reply below is still published, with false.
                    m_logger?.LogError("TestConnection request for unkown device type \"{0}\". Race condition?", e.SystemType);
                }
            }

            // back channel to test connection request
            m_mqtt.PublishTestConnectionResult(e.SystemType, e.SystemName, new JsonEventValue(bTestResult.ToString()));
        }

        /// <summary>
        /// The OnMQTTActionRequest.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="ActionRequestEventArgs"/>.</param>
        private void OnMQTTActionRequest(object sender, ActionRequestEventArgs e)
        {
            // Action requests that arrive before initialization are dropped, unlike connection
            // requests, which are queued.
            if (m_bInitialized)
            {
                if (m_systemDevices.ContainsKey(e.DeviceType))
                {
                    // A null property collection marks a stop request for the named action.
                    if (e.ActionProperties == null)
                    {
                        // stop action
                        m_logger?.LogDebug("StopAction: {0}/{1}/{2}/{3}", e.DeviceType, e.DeviceName, e.ActionType, e.ActionName);

                        // Stopping does not consult EnableAction; only starts are filtered.
                        m_systemDevices[e.DeviceType].StopAction(
                            e.DeviceName,
                            e.ActionType,
                            e.ActionName);
                    }
                    else
                    {
                        // start action
                        m_logger?.LogDebug("StartAction: {0}/{1}/{2}/{3} Props={4}", e.DeviceType, e.DeviceName, e.ActionType, e.ActionName, string.Join(",", e.ActionProperties));

                        // A start whose EnableAction property is present but not parseable as true
                        // is skipped without a log entry.
                        if (IsActionEnabled(e.ActionProperties))
                        {
                            m_systemDevices[e.DeviceType].StartAction(
                                e.DeviceName,
                                e.ActionType,
                                e.ActionName,
                                e.ActionProperties);
                        }
                    }
                }
                else
                {
                    m_logger?.LogError("Action request for unkown device type {0}. Race condition?", e.DeviceType);
                }
            }
        }

        /// <summary>
        /// Only logs the remote presence change; no state here depends on it.
        /// </summary>
        private void OnRemoteClientPresent(object sender, RemoteClientAvailableEventArgs e)
        {
            // IsPresent true logs "Online", false logs "Offline".
            m_logger?.LogDebug("S2SServer is {0}", e.IsPresent ? "Online" : "Offline");
        }

        /// <summary>
        /// Checks if action should be executed<see cref="bool"/>.
        /// </summary>
        /// <param name="properties">The properties<see cref="ICollection{SystemProperty}"/>.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        private static bool IsActionEnabled (ICollection<SystemProperty> properties)
        {
            // Defaults to true, so a null collection or one without an EnableAction property
            // allows the action.
            bool result = true;

            // Check the required parameter
            if (properties != null)
            {
                // Get the system properties we need
                var actionEnabled = SystemProperty.GetProperty(properties, "EnableAction");

                // did we get them from the properties?
                if (actionEnabled != null &&
                    !bool.TryParse(actionEnabled.Value, out result))
                    result = false;
            }

            // Worked cases: no EnableAction gives true; "false" gives false; "True" gives true,
            // since bool.TryParse ignores case; "yes" fails to parse and gives false.
            return result;
        }


        /// <summary>
        /// Events that arrive before Initialize succeeds or after Shutdown starts are neither
        /// published nor remembered.
        /// </summary>
        private void SystemEventChanged(object sender, EventChangedEventArgs e)
        {
            if (m_bInitialized)
            {
                try
                {
                    // general state advance publish reatined buffer
                    var systemKey = new Tuple<string, string>(e.SystemType, e.SystemConfiguredName);
                    // Tuples compare by value, so the same event type and name always map to the
                    // same entry.
                    var eventKey = new Tuple<string, string>(e.EventType, e.EventName);

                    // The buffer is shared with SystemDisconnected, which reads and removes
                    // entries under the same lock.
                    lock (m_locker)
                    {
                        // Each system gets its list on its first event.
                        if (!m_allPublishedRetainedEvents.ContainsKey(systemKey))
                            m_allPublishedRetainedEvents.Add(systemKey, new List<Tuple<string, string>>());

                        // Each event type and name is kept once, however often it changes; for
                        // example, three changes of the same event leave one entry to clear on
                        // disconnect.
                        if (!m_allPublishedRetainedEvents[systemKey].Contains(eventKey))
                            m_allPublishedRetainedEvents[systemKey].Add(eventKey);
                    }

                    // The value is logged as given.
                    m_logger?.LogDebug("SystemEventChanged {0}/{1}/{2} {3}={4}", e.SystemType, e.SystemConfiguredName, e.EventType, e.EventName, e.EventValue);

                    // publish event change
                    m_mqtt.PublishEventChanged(e.SystemType, e.SystemConfiguredName, e.EventType, e.EventName, new JsonEventValue(e.EventValue));
                }
                catch (Exception excptn)
                {
                    m_logger?.LogFatal("Driverhandler.SystemEventChanged unhandled exception thrown: {0}", excptn.ToString());
                    // Rethrown after logging, so the exception also reaches the device that raised
                    // the event.
                    throw;
                }
            }
        }


        /// <summary>
        /// Single shots are published but not recorded in the retained buffer, so a disconnect does
        /// not clear them.
        /// </summary>
        private void SystemSingleShotFired(object sender, EventChangedEventArgs e)
        {
            // Ignored unless initialized.
            if (m_bInitialized)
            {
                try
                {
                    m_logger?.LogDebug("SystemSingleShotFired {0}/{1}/{2} {3}={4}", e.SystemType, e.SystemConfiguredName, e.EventType, e.EventName, e.EventValue);

                    // publish single shot fired
                    m_mqtt.PublishSingleShotFired(e.SystemType, e.SystemConfiguredName, e.EventType, e.EventName, new JsonEventValue(e.EventValue));
                }
                catch (Exception excptn)
                {
                    m_logger?.LogFatal("Driverhandler.SystemSingleShotFired unhandled exception thrown: {0}", excptn.ToString());
                    throw;
                }
            }
        }

        /// <summary>
        /// Ignored unless initialized.
        /// </summary>
        private void SystemDiscovered(object sender, SystemDiscoveredEventArgs e)
        {
            if (m_bInitialized)
            {
                try
                {
                    // publish new device discovered
                    m_mqtt.PublishDeviceDiscovered(e.SystemType, e.UniqueId, new JsonDiscoveryProperties(e.SystemConfiguredName, e.ConnectionProperties));
                }
                catch (Exception excptn)
                {
                    m_logger?.LogFatal("Driverhandler.SystemDiscovered unhandled exception thrown: {0}", excptn.ToString());
                    throw;
                }
            }
        }

        /// <summary>
        /// Ignored unless initialized.
        /// </summary>
        private void SystemLost(object sender, SystemDiscoveredEventArgs e)
        {
            if (m_bInitialized)
            {
                try
                {
                    // publish lost device discovered
                    m_mqtt.PublishDeviceDiscovered(e.SystemType, e.UniqueId, null);
                }
                catch (Exception excptn)
                {
                    m_logger?.LogFatal("Driverhandler.SystemLost unhandled exception thrown: {0}", excptn.ToString());
                    throw;
                }
            }
        }
        
        /// <summary>
        /// Undoes what SystemConnected and SystemEventChanged published for this system.
        /// </summary>
        private void SystemDisconnected(object sender, SystemDisconnectedEventArgs e)
        {
            // Ignored unless initialized.
            if (m_bInitialized)
            {
                try
                {
                    m_logger?.LogDebug("System {0} - {1} disconnected", e.SystemType, e.SystemConfiguredName);

                    // reset retained states
                    var key = new Tuple<string, string>(e.SystemType, e.SystemConfiguredName);

                    // Held while iterating the event list so SystemEventChanged cannot add to it
                    // at the same time.
                    lock (m_locker)
                    {
                        // Systems that never published an event have no entry, so only the
                        // descriptions and connection state below are reset.
                        if (m_allPublishedRetainedEvents.ContainsKey(key))
                        {
                            foreach (var p in m_allPublishedRetainedEvents[key])
                                m_mqtt.PublishEventChanged(e.SystemType, e.SystemConfiguredName, p.Item1, p.Item2, null);

                            // The entry is removed so a later reconnect starts with an empty
                            // record.
                            m_allPublishedRetainedEvents.Remove(key);
                        }
                    }

                    // Null descriptions are published for actions and triggers, replacing what
                    // SystemConnected published.
                    m_mqtt.PublishActionDescriptions(e.SystemType, e.SystemConfiguredName, null);
                    m_mqtt.PublishTriggerDescriptions(e.SystemType, e.SystemConfiguredName, null);
                    // The connection state is published directly rather than through
                    // SystemEventChanged, so it is never in the buffer and is set to "False" here
                    // instead.
                    m_mqtt.PublishEventChanged(e.SystemType, e.SystemConfiguredName, "Connection", "Connected", new JsonEventValue(false.ToString()));
                }
                catch (Exception excptn)
                {
                    m_logger?.LogFatal("Driverhandler.SystemDisconnected unhandled exception thrown: {0}", excptn.ToString());
                    // Rethrown after logging.
                    throw;
                }
            }
        }

        /// <summary>
        /// Ignored unless initialized.
        /// </summary>
        private void SystemConnected(object sender, SystemConnectedEventArgs e)
        {
            if (m_bInitialized)
            {
                try
                {
                    // The connect name is logged as the host IP.
                    m_logger?.LogDebug("Connected type={0}, name={1} hostip={2}", e.SystemType, e.SystemConfiguredName, e.SystemConnectName);

                    // Action and trigger descriptions are published before the connection state,
                    // so they are in place when the system is reported as connected.
                    m_mqtt.PublishActionDescriptions(e.SystemType, e.SystemConfiguredName, new JsonTypeDescriptions(e.Actions));
                    m_mqtt.PublishTriggerDescriptions(e.SystemType, e.SystemConfiguredName, new JsonTypeDescriptions(e.Triggers));
                    // The value is the text "True", mirroring the "False" published on disconnect.
                    m_mqtt.PublishEventChanged(e.SystemType, e.SystemConfiguredName, "Connection", "Connected", new JsonEventValue(true.ToString()));
                }
                catch (Exception excptn)
                {
                    m_logger?.LogFatal("Driverhandler.SystemConnected unhandled exception thrown: {0}", excptn.ToString());
                    // Rethrown after logging.
                    throw;
                }
            }
        }
    }
}
