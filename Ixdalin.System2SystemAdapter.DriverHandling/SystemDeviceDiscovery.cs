/*
 * Adapts two discovery sources to the ISystemDiscovery events. ONVIF web-service discovery feeds
 * WSDeviceDiscovered and WSDeviceLost, and mDNS discovery feeds PraesensaDiscovered and
 * PraesensaLost. The private handlers translate each source's event arguments into the interface's
 * argument types. Log messages from both sources are mapped by level onto the ILogging given to
 * the constructor. Shutdown detaches the handlers and stops both sources, while Dispose only
 * releases them.
 */
using System;
using System.Linq;
using Ixdalin.DeviceDiscovery;
using Ixdalin.DeviceDiscovery.Mdns;
using Ixdalin.DeviceDiscovery.WebServices;
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.System2SystemAdapter.S2SInterfaces;

namespace Ixdalin.System2SystemAdapter.DriverHandling
{
    public class SystemDeviceDiscovery : ISystemDiscovery, IDisposable
    {
        /// <summary>
        /// Guards Shutdown and is cleared before the teardown starts, so a second call skips it.
        /// </summary>
        private bool m_bInitialized = false;
        private const string Praesensa_Service = "_praoip._tcp.local.";

        private OnvifWebServiceDiscovery m_onvifDiscovery = null;
        private MdnsDiscovery m_mdnsDiscovery = null;

        private ILogging m_logger;

        /// <summary>
        /// A null logger throws here, so the log forwarding below always starts with a logger set.
        /// </summary>
        public SystemDeviceDiscovery(ILogging logger)
        {
            if (logger == null)
                throw new ArgumentNullException("logger");

            m_logger = logger;
        }
        
        public event EventHandler<WSDiscoveredDeviceEventArgs> WSDeviceDiscovered;

        public event EventHandler<LostDeviceEventArgs> WSDeviceLost;

        public event EventHandler<PraesensaDiscoverdEventArgs> PraesensaDiscovered;

        public event EventHandler<LostDeviceEventArgs> PraesensaLost;

        public bool Initialize()
        {
            throw new NotImplementedException("Should not be used right now");
        }

        /// <summary>
        /// Handlers are removed before each source's Shutdown and Dispose, so no discovery or log
        /// event reaches this object during teardown. Both fields are nulled afterwards.
        /// </summary>
        public void Shutdown()
        {
            if (m_bInitialized)
            {
                m_bInitialized = false;
                if (m_onvifDiscovery != null)
                {
                    m_onvifDiscovery.LoggingChanged -= OnOnvifDiscoveryLoggingChanged;
                    m_onvifDiscovery.DeviceDiscovered -= OnOnvifDeviceDiscovered;
                    m_onvifDiscovery.DeviceLost -= OnOnvifDeviceLost;
                    m_onvifDiscovery.Shutdown();
                    m_onvifDiscovery.Dispose();
                }
                m_onvifDiscovery = null;

                if (m_mdnsDiscovery != null)
                {
                    // The mDNS source shares the ONVIF logging handler, so that same method is
                    // detached here.
                    m_mdnsDiscovery.LoggingChanged -= OnOnvifDiscoveryLoggingChanged;
                    m_mdnsDiscovery.ServiceFound -= OnPraesensaServiceFound;
                    m_mdnsDiscovery.ServiceLost -= OnPraesensaServiceLost;
                    m_mdnsDiscovery.Shutdown();
                    m_mdnsDiscovery.Dispose();
                }
                m_mdnsDiscovery = null;
            }
        }

        /// <summary>
        /// Releases both sources without detaching handlers or calling Shutdown, and without
        /// checking m_bInitialized. Nulling the fields makes a second call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_onvifDiscovery != null)
                {
                    m_onvifDiscovery.Dispose();
                    m_onvifDiscovery = null;
                }

                if (m_mdnsDiscovery != null)
                {
                    m_mdnsDiscovery.Dispose();
                    m_mdnsDiscovery = null;
                }
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put clean-up code in Dispose(bool disposing) above.
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #region eventhandling

        // DEVICE DISCOVERY ONVIF
        private void OnOnvifDeviceDiscovered(object sender, OnvifDeviceDiscoveredEventArgs e)
        {
            // A device reporting no addresses is not forwarded. When several are reported, only
            // the first is passed on, so addresses {A, B} are reported as A.
            if ((e.Addresses != null) && (e.Addresses.Count > 0))
            {
                WSDeviceDiscovered?.Invoke(this, new WSDiscoveredDeviceEventArgs(e.Hostname, e.UniqueId, e.Addresses.ElementAt(0), e.Manufacturer, e.Hardware, e.MACAddress));
            }
        }

        private void OnOnvifDeviceLost(object sender, OnvifDeviceLostEventArgs e)
        {
            // The lost notification carries only the identification, with no address or other
            // device details.
            WSDeviceLost?.Invoke(this, new LostDeviceEventArgs(e.Identification));
        }

        // Device discovery Praesensa
        private void OnPraesensaServiceFound(object sender, MdnsDeviceDiscoveredEventArgs e)
        {
            // Unlike the ONVIF path, this forwards without any check on the address or other
            // fields.
            PraesensaDiscovered?.Invoke(this, new PraesensaDiscoverdEventArgs(e.UniqueId, e.DisplayName, e.IpAddress));
        }

        private void OnPraesensaServiceLost(object sender, MdnsDeviceLostEventArgs e)
        {
            PraesensaLost?.Invoke(this, new LostDeviceEventArgs(e.Identification));
        }

        // Handling log events from discovery 
        private void OnOnvifDiscoveryLoggingChanged(object sender, DeviceDiscoveryLoggingEventArgs e)
        {
            // Maps the five discovery levels onto the matching ILogging methods; any other level
            // value is dropped without logging.
            switch (e.Level)
            {
                case DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Debug:
                    m_logger?.LogDebug(e.Logging);
                    break;
                case DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Info:
                    m_logger?.LogInfo(e.Logging);
                    break;
                case DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Warn:
                    m_logger?.LogWarning(e.Logging);
                    break;
                case DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Error:
                    m_logger?.LogError(e.Logging);
                    break;
                case DeviceDiscoveryLoggingEventArgs.LoggingLevelEnum.Fatal:
                    m_logger?.LogFatal(e.Logging);
                    break;
            }
        }

        #endregion
    }
}
