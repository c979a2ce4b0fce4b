using Ixdalin.CalnoTor.Utilities;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;
using Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary;
using Ixdalin.System2SystemAdapter.S2SInterfaces;

namespace Ixdalin.System2SystemAdapter.Discovery
{
    /// <summary>
    /// Publishes ONVIF and PRAESENSA discoveries over MQTT. It keeps the last arguments seen per
    /// unique id, so repeated identical announcements are not published again.
    /// </summary>
    internal class DiscoverDevices : IDisposable
    {
        #region Private Data

        bool m_bInitialized = false;
        private readonly object m_locker = new object();
        MqttDiscoveryClient? m_mqtt;

        private readonly ISystemDiscovery? m_deviceDiscovery;
        private readonly Dictionary<string, WSDiscoveredDeviceEventArgs> m_discoveredOnvifDevices = new();
        private readonly Dictionary<string, PraesensaDiscoverdEventArgs> m_discoveredPRADevices = new();
        private readonly ILogging? m_logger;

        #endregion

        #region Constructors

        public DiscoverDevices(ILogging? logger, ISystemDiscovery? systemDiscovery)
        {
            // Both parameters are nullable in the signature, yet a null for either one throws
            // here.
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            m_deviceDiscovery = systemDiscovery ?? throw new ArgumentNullException(nameof(systemDiscovery));

            m_mqtt = new MqttDiscoveryClient();
        }

        #endregion


        #region Public methods

        public bool Initialize(IMqttCommunication mqttCommunication,
                                string mqttBroker,
                                int mqttBrokerPort,
                                bool mqttUseTls,
                                string mqttUsername,
                                string mqttUsersClientid)
        {
            if (mqttCommunication == null)
            {
                throw new ArgumentNullException(nameof(mqttCommunication));
            }

            bool bRetval = false;

            // After a successful Initialize, further calls do nothing and return false.
            if (false == m_bInitialized)
            {
                MethodsDispatcher.Initialize(m_logger);

                // The handler is attached before the MQTT client initializes, so a connection
                // change raised during initialization still reaches it.
                m_mqtt!.BrokerConnectionChanged += this.OnBrokerConnectionChanged;

                bRetval = m_mqtt.Initialize(m_logger,
                                            mqttCommunication,
                                            mqttBroker,
                                            S2SSettings.MqttRootTopic,
                                            new List<string>() { S2SSettings.MqttDiscoveredTopic },
                                            mqttBrokerPort,
                                            mqttUseTls,
                                            mqttUsername,
                                            null,
                                            mqttUsersClientid);

                m_bInitialized = bRetval;
            }

            return bRetval;
        }

        public void Shutdown()
        {
            // The flag is cleared first so that teardown proceeds as not initialized. The device
            // caches are cleared last, under the lock, to avoid racing a discovery handler.
            m_bInitialized = false;

            MethodsDispatcher.Terminate();

            if (m_deviceDiscovery != null)
                m_deviceDiscovery.Shutdown();

            if (m_mqtt != null)
            {
                m_mqtt.BrokerConnectionChanged -= this.OnBrokerConnectionChanged;
                m_mqtt.Shutdown();
            }

            lock (m_locker)
            {
                m_discoveredOnvifDevices.Clear();
                m_discoveredPRADevices.Clear();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // get rid of managed resources
                if (m_mqtt != null)
                {
                    m_mqtt.Dispose();
                    m_mqtt = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Interface Callback methods

        /// <summary>
        /// On connect, presence is published before discovery starts, so announcements follow it.
        /// On disconnect, the caches are cleared so that after a reconnect every device counts as
        /// new and is published again.
        /// </summary>
        private void OnBrokerConnectionChanged(object? sender, BrokerConnectionChangedEventArgs e)
        {
            try
            {
                lock (m_locker)
                {
                    if (e.Connected)
                    {
                        m_mqtt!.PublishClientPresent();

                        m_deviceDiscovery!.WSDeviceDiscovered += this.OnWebServicesDeviceDiscovered;
                        m_deviceDiscovery.WSDeviceLost += this.OnWebServicesDeviceLost;
                        m_deviceDiscovery.PraesensaDiscovered += this.OnPraesensaDiscovered;
                        m_deviceDiscovery.PraesensaLost += this.OnPraesensaLost;

                        m_deviceDiscovery.Initialize();
                    }
                    else
                    {
                        if (m_deviceDiscovery != null)
                        {
                            m_deviceDiscovery.WSDeviceDiscovered -= this.OnWebServicesDeviceDiscovered;
                            m_deviceDiscovery.WSDeviceLost -= this.OnWebServicesDeviceLost;
                            m_deviceDiscovery.PraesensaDiscovered -= this.OnPraesensaDiscovered;
                            m_deviceDiscovery.PraesensaLost -= this.OnPraesensaLost;
                            m_deviceDiscovery.Shutdown();
                        }

                        m_discoveredOnvifDevices.Clear();
                        m_discoveredPRADevices.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger?.LogFatal("Discovery.OnBrokerConnectionChanged unhandled exception {0}", ex.ToString());
                throw;
            }
        }

        private void OnWebServicesDeviceDiscovered(object? sender, WSDiscoveredDeviceEventArgs e)
        {
            bool isNew = false;

            lock (m_locker)
            {
                // For an id not yet known, the stored entry is e itself, so the Equals check below
                // is true and nothing is replaced. A known id is replaced only when its arguments
                // differ.
                if (false == m_discoveredOnvifDevices.ContainsKey(e.UniqueId))
                {
                    m_discoveredOnvifDevices.Add(e.UniqueId, e);
                    isNew = true;
                }
                if (false == m_discoveredOnvifDevices[e.UniqueId].Equals(e))
                {
                    m_discoveredOnvifDevices[e.UniqueId] = e;
                    isNew = true;
                }
            }

            // Publishing happens outside the lock. isNew is true for both a first sighting and a
            // changed device.
            if (isNew)
            {
                // For the camera the unique ID of the camera will be used. For the header
                // the host name of the camera will be used. The best option then would be
                // to publish as host Name the name given by the user, which is not possible,
                // therefore we append the host name as serial number behiond the given Hostname.
                string header = string.Empty;
                Uri? address = null;

               
                try
                {
                    // Only a malformed address is caught. In that case header stays empty and the
                    // fallback below is used.
                    address = new Uri(e.Address);
                    string hostname = OnvifCamera.GetHostname(address);
                    m_logger?.LogDebug("hm for {0} is {1}", address, hostname);
                    // The header is the host name followed by the MAC address, or by the unique id
                    // when the MAC is blank. For example, host "cam01" with MAC "AB12" gives
                    // "cam01 AB12".
                    header = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", OnvifCamera.GetHostname(address), string.IsNullOrWhiteSpace(e.MACAddress) ? e.UniqueId : e.MACAddress);
                }
                catch (UriFormatException)
                {
                    m_logger?.LogError("Uriformatexception for {0}", e.Address);
                }

                //Just a backup..
                if (string.IsNullOrWhiteSpace(header))
                {
                    // our calnoTor world is inconsistent... no UUID for devices, only for apps. and neither META in UUID nor Hardware
                    header = string.IsNullOrWhiteSpace(e.MACAddress) ? e.UniqueId : e.MACAddress;
                }

                // Values reported by discovery are read-only. UserName, Password and Connect are
                // writable so they can be filled in or toggled later.
                m_mqtt!.PublishDeviceDiscovered("ONVIF Camera", e.UniqueId, new JsonDiscoveryProperties(
                       header,
                       new List<SystemProperty>
                       {
                           new SystemProperty("Manufacturer", e.Manufacturer, true),
                           new SystemProperty("Hardware", e.Hardware, true),
                           new SystemProperty("MACAddress", e.MACAddress, true),
                           new SystemProperty("ConnectionUrl", e.Address, true),
                           //User and Password can then be set in the UI on demand, when needed as additional info 
                           //as they are required for all functions but event subscription.
                           new SystemProperty("UserName", string.Empty, false),
                           new SystemProperty("Password", string.Empty, false),
                           //Dummy handling to trigger the MQTT callback. It does two things:
                           //1. it enables the combobox in the UI and allows to select the discovery and
                           //2. it issues on MQTT callback when changed, which can be used to trigger the instantiation as a the result
                           new SystemProperty("Connect", false.ToString() ,false),
                       }));
            }
        }

        private void OnWebServicesDeviceLost(object? sender, LostDeviceEventArgs e)
        {
            lock (m_locker)
            {
                if (m_discoveredOnvifDevices.ContainsKey(e.Identification))
                {
                    m_discoveredOnvifDevices.Remove(e.Identification);
                }
            }
            // A null payload is published even when the id was never cached. It marks the device
            // as gone.
            m_mqtt!.PublishDeviceDiscovered("ONVIF Camera", e.Identification, null);
        }

        private void OnPraesensaDiscovered(object? sender, PraesensaDiscoverdEventArgs e)
        {
            bool isNew = false;
            lock (m_locker)
            {
                if (!m_discoveredPRADevices.ContainsKey(e.UniqueId))
                {
                    m_discoveredPRADevices.Add(e.UniqueId, e);
                    isNew = true;
                    m_logger?.LogInfo("OnPraesensaDiscovered new device id=\"{0}\" ip=\"{1}\" dn=\"{2}\"", e.UniqueId, e.IpAddress, e.DisplayName);
                }
                if (!m_discoveredPRADevices[e.UniqueId].Equals(e))
                {
                    m_discoveredPRADevices[e.UniqueId] = e;
                    isNew = true;
                    m_logger?.LogInfo("OnPraesensaDiscovered changed device id=\"{0}\" ip=\"{1}\" dn=\"{2}\"", e.UniqueId, e.IpAddress, e.DisplayName);
                }
            }

            if (isNew)
            {
                // Unlike ONVIF, the display name is used unchanged as the header.
                m_mqtt!.PublishDeviceDiscovered("PRAESENSA", e.UniqueId, new JsonDiscoveryProperties(
                       e.DisplayName,
                       new List<SystemProperty>
                       {
                           new SystemProperty("HostOrIp", e.IpAddress, true),
                           //User and Password can then be set in the UI on demand, when needed as additional info 
                           //as they are required for all functions but event subscription.
                           new SystemProperty("UserName", string.Empty, false),
                           new SystemProperty("Password", string.Empty, false),
                           //Secure equals alcap card secret
                           new SystemProperty("Secure", string.Empty, false),
                           //Dummy handling to trigger the MQTT callback. It does two things:
                           //1. it enables the combobox in the UI and allows to select the discovery and
                           //2. it issues on MQTT callback when changed, which can be used to trigger the instantiation as a the result
                           new SystemProperty("Connect", false.ToString() ,false),
                       }));
            }
        }

        private void OnPraesensaLost(object? sender, LostDeviceEventArgs e)
        {
            lock (m_locker)
            {
                if (m_discoveredPRADevices.ContainsKey(e.Identification))
                {
                    m_discoveredPRADevices.Remove(e.Identification);
                }
            }
            m_mqtt!.PublishDeviceDiscovered("PRAESENSA", e.Identification, null);
        }

        #endregion
    }
}
