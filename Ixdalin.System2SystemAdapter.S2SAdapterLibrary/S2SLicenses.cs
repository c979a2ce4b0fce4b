namespace Ixdalin.System2SystemAdapter.S2SAdapterLibrary
{
    using Ixdalin.CalnoTor.Utilities;
    using Ixdalin.CalnoTor.Utilities.ApplicationProxies;
    using Ixdalin.CalnoTor.Utilities.Json;
    using Ixdalin.CalnoTor.Utilities.PlatformProxies;
    using Ixdalin.LicenseServer.ConfigurationInterface;
    using Ixdalin.LicenseServer.ConfigurationInterface.Proxies;
    using Ixdalin.System2SystemAdapter.S2SInterfaces;
    using Ixdalin.Omneo.Helpers;
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Provides license information for all S2S systems. This includes: ONVIF Camera, PRAESENSA and Intrusion control panel systems
    /// </summary>
    public class S2SLicenses : BaseClass, IS2SLicenses
    {
        const string Intelligent_Control_Licensename = "PXI-LICB";
        const string BG_Series_Control_Panel_Licensename = "PXI-LIBGS";
        const string Onvif_Licensename = "PXI-LOCAM";
        const string Praesensa_Licensename = "PXI-LPRA";
        const string Brivavia_Licensename = "PXI-LPRS";
        const string GenericMqtt_Licensename = "PXI-LMQTT";

        LicenseServerProxy m_proxy = null;
        /// <summary>
        /// These fields are written only under m_locker in OnRefreshLicenses, but the properties
        /// read them without the lock, so a reader can see old and new values mixed across fields.
        /// </summary>
        bool m_bICLicensed = false;
        int m_bgSeriesPanelLicenses = 0;
        int m_onvifLicenses = 0;
        int m_praesensaLicenses = 0;
        int m_brivaviaLicenses = 0;
        int m_mqttLicenses = 0;

        readonly object m_locker = new object();
        readonly ILogging m_logger = null;

        /// <summary>
        /// Initialize a new reference of the <see cref="S2SLicenses"/> class
        /// </summary>
        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "No logger messages")]
        public S2SLicenses(ILogging logger)
        {
            // A null logger is accepted; every log call below uses the null-conditional operator.
            m_logger = logger;

            // setup and initialize license server proxy
            m_proxy = new LicenseServerProxy(logger);
            // All three proxy notifications trigger the same full refresh, so the stored counts
            // are re-read whenever the event stream connects or is lost, not only when licenses
            // change.
            m_proxy.EventStreamConnectionEstablished += OnLicenseServerLicensesChanged;
            m_proxy.EventStreamConnectionLost += OnLicenseServerLicensesChanged;
            m_proxy.LicensesChanged += OnLicenseServerLicensesChanged;
        }

        /// <summary>
        /// Get the LicenseServer license name from the systemType
        /// </summary>
        /// <param name="systemType">One of the supported system types <see cref="S2SSettings.SupportedSystemTypes"/></param>
        /// <returns>The license name (e.g. PXI-LPRA)</returns>
        [SuppressMessage("Globalization", "CA1303:This is a non localized constant.", Justification = "Won't be localized")]
        public static string GetLicenseName(string systemType)
        {
            // An empty system type selects the intelligent control license; any other unlisted
            // type, including null, returns null.
            string licenseName = null;

            switch (systemType)
            {
                case "":
                    licenseName = Intelligent_Control_Licensename;
                    break;
                case S2SSettings.IntrusionSystemTypeName:
                    licenseName = BG_Series_Control_Panel_Licensename;
                    break;
                case S2SSettings.OnvifSystemTypeName:
                    licenseName = Onvif_Licensename;
                    break;
                case S2SSettings.PraesensaSystemTypeName:
                    licenseName = Praesensa_Licensename;
                    break;
                case S2SSettings.BrivaviaSystemTypeName:
                    licenseName = Brivavia_Licensename;
                    break;
                case S2SSettings.GenericMqttSystemTypeName:
                    licenseName = GenericMqtt_Licensename;
                    break;
            }

            return licenseName;
        }

        /// <summary>
        /// Refresh the licenses
        /// </summary>
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Catch all exceptions")]
        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "No logger messages")]
        void OnRefreshLicenses()
        {
            // This check sits outside the lock and stops a late proxy event from reaching m_proxy
            // after Dispose has set it to null.
            if (Disposed) return;

            lock (m_locker)
            {
                bool bNewICLicensed = false;
                int bodyNewIntrusionLicenses = 0;
                int bodyNewOnvifLicenses = 0;
                int bodyNewPraesensaLicenses = 0;
                int bodyNewBrivaviaLicenses = 0;
                int bodyNewMqttLicenses = 0;

                bool bLicenseServerCommunicationFailed = true;
                int count = 0;

                count = m_proxy.CheckFeature(Intelligent_Control_Licensename);
                // A negative count from CheckFeature is treated as a failed license server call,
                // while zero means the server answered but grants no license of that kind.
                bLicenseServerCommunicationFailed = (count < 0);
                bNewICLicensed = (count > 0);

                // After the first failed call the remaining features are not queried, so count
                // keeps its negative value and every later count is clamped to 0 below.
                if (!bLicenseServerCommunicationFailed)
                {
                    count = m_proxy.CheckFeature(BG_Series_Control_Panel_Licensename);
                    bLicenseServerCommunicationFailed = (count < 0);
                }
                // The clamp also covers the case where count is still left over from an earlier
                // failed call.
                bodyNewIntrusionLicenses = (count >= 0) ? count : 0;

                if (!bLicenseServerCommunicationFailed)
                {
                    count = m_proxy.CheckFeature(Onvif_Licensename);
                    bLicenseServerCommunicationFailed = (count < 0);
                }
                bodyNewOnvifLicenses = (count >= 0) ? count : 0;

                if (!bLicenseServerCommunicationFailed)
                {
                    count = m_proxy.CheckFeature(Praesensa_Licensename);
                    bLicenseServerCommunicationFailed = (count < 0);
                }
                bodyNewPraesensaLicenses = (count >= 0) ? count : 0;

                if (!bLicenseServerCommunicationFailed)
                {
                    count = m_proxy.CheckFeature(Brivavia_Licensename);
                    bLicenseServerCommunicationFailed = (count < 0);
                }
                bodyNewBrivaviaLicenses = (count >= 0) ? count : 0;

                if (!bLicenseServerCommunicationFailed)
                {
                    count = m_proxy.CheckFeature(GenericMqtt_Licensename);
                    bLicenseServerCommunicationFailed = (count < 0);
                }
                bodyNewMqttLicenses = (count >= 0) ? count : 0;

                // in case of communication error set to 0
                if (bLicenseServerCommunicationFailed)
                {
                    bNewICLicensed = false;
                    bodyNewIntrusionLicenses = 0;
                    bodyNewOnvifLicenses = 0;
                    bodyNewPraesensaLicenses = 0;
                    bodyNewBrivaviaLicenses = 0;
                    bodyNewMqttLicenses = 0;
                    m_logger?.LogWarning("S2SLicenses.OnRefreshLicenses LicenseServer communication error. Please make sure the LicenseServer app is installed and running");
                }
                else
                {
                    m_logger?.LogDebug("S2SLicenses.OnRefreshLicenses LicenseServer communication ok REAL licenses: IC Lisensed {0}, Intrusion: {1}, Onvif: {2}, PRAESENSA: {3}, Brivavia: {4}", bNewICLicensed, bodyNewIntrusionLicenses, bodyNewOnvifLicenses, bodyNewPraesensaLicenses, bodyNewBrivaviaLicenses);
                }

                // OnLicensesChanged is raised only when at least one value differs, so repeated
                // refreshes with the same result stay silent.
                if (m_bICLicensed != bNewICLicensed || 
                    m_bgSeriesPanelLicenses != bodyNewIntrusionLicenses || 
                    m_onvifLicenses != bodyNewOnvifLicenses || 
                    m_praesensaLicenses != bodyNewPraesensaLicenses || 
                    m_brivaviaLicenses != bodyNewBrivaviaLicenses || 
                    m_mqttLicenses != bodyNewMqttLicenses)
                {
                    m_bICLicensed = bNewICLicensed;
                    m_bgSeriesPanelLicenses = bodyNewIntrusionLicenses;
                    m_onvifLicenses = bodyNewOnvifLicenses;
                    m_praesensaLicenses = bodyNewPraesensaLicenses;
                    m_brivaviaLicenses = bodyNewBrivaviaLicenses;
                    m_mqttLicenses = bodyNewMqttLicenses;
                    // Handlers run while m_locker is held; a handler that waits for another thread
                    // which calls GenerateCapability, ProcessCapability or GetEmptyCapability
                    // would block.
                    OnLicensesChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Event handler for the license server license changed notification
        /// </summary>
        void OnLicenseServerLicensesChanged(object sender, EventArgs e)
        {
            OnRefreshLicenses();
        }

        /// <summary>
        /// Disposable pattern
        /// </summary>
        /// <param name="disposing"> Indicate if the call is from Dispose method (<see cref="IDisposable.Dispose"/>) or from destructor (<see cref="Object.Finalize"/>).</param>
        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    if (m_proxy != null)
                    {
                        // shutdown the proxy
                        m_proxy.Stop();
                        // Detaching the handlers drops the proxy's references to this instance
                        // before it is disposed.
                        m_proxy.LicensesChanged -= OnLicenseServerLicensesChanged;
                        m_proxy.EventStreamConnectionLost -= OnLicenseServerLicensesChanged;
                        m_proxy.EventStreamConnectionEstablished -= OnLicenseServerLicensesChanged;
                        m_proxy.Dispose();
                        // Setting the field to null makes this block run only once; Initialize and
                        // Shutdown dereference m_proxy directly and expect it to be set.
                        m_proxy = null;
                    }
                }

                // base.Dispose is called only on the first call, because this whole body is
                // guarded by the Disposed check.
                base.Dispose(disposing);
            }
        }

        #region IS2SLicenses Members and inherited members

        /// <summary>
        /// changed licenses event
        /// </summary>
        public event EventHandler<EventArgs> OnLicensesChanged;

        /// <summary>
        /// is intelligent control licensed
        /// </summary>
        public bool IntelligentControlLicensed { get { return m_bICLicensed; } }

        /// <summary>
        /// Count of remaining Intrusion control panel licenses
        /// </summary>
        public int BGSeriesPanelLicenses { get { return m_bgSeriesPanelLicenses; } }

        /// <summary>
        /// Count of remaining ONVIF camera licenses
        /// </summary>
        public int OnvifLicenses { get { return m_onvifLicenses; } }

        /// <summary>
        /// Count of remaining PRAESENSA published device licenses
        /// </summary>
        public int PraesensaLicenses { get { return m_praesensaLicenses; } }

        /// <summary>
        /// Count of remaining Brivavia published software licenses
        /// </summary>
        public int BrivaviaLicenses { get { return m_brivaviaLicenses; } }

        /// <summary>
        /// Count of remaining Generic MQTT device licenses
        /// </summary>
        public int MqttLicenses { get { return m_mqttLicenses; } }

        /// <summary>
        /// Intialize the license instance
        /// </summary>
        public void Initialize()
        {
            // Starting the proxy is what opens the event stream; until then no refresh runs and
            // all counts stay at their initial 0 and false.
            m_proxy.Start();
        }

        /// <summary>
        /// Shutdown the license instance
        /// </summary>
        public void Shutdown()
        {
            m_proxy.Stop();
        }
        /// <summary>
        /// Get the number of licenses of the specified system
        /// </summary>
        /// <param name="systemType">One of the supported system types <see cref="S2SSettings.SupportedSystemTypes"/></param>
        /// <returns>Remaining number of licenses of specified system</returns>
        public int GetNumberOfLicenses(string systemType)
        {
            // -1 marks a system type without a license count, including the empty intelligent
            // control type, so callers can tell it apart from 0 remaining licenses.
            int count = -1;

            switch (systemType)
            {
                case S2SSettings.OnvifSystemTypeName:
                    count = OnvifLicenses;
                    break;
                case S2SSettings.PraesensaSystemTypeName:
                    count = PraesensaLicenses;
                    break;
                case S2SSettings.IntrusionSystemTypeName:
                    count = BGSeriesPanelLicenses;
                    break;
                case S2SSettings.BrivaviaSystemTypeName:
                    count = BrivaviaLicenses;
                    break;
                case S2SSettings.GenericMqttSystemTypeName:
                    count = MqttLicenses;
                    break;
            }
            return count;
        }        

        /// <summary>
        /// Get an empty signed capability response to be handed over to the license server (e.g. on a shutdown notification)
        /// </summary>
        /// <returns>Empty capability response or null if an error occurred</returns>
        public byte[] GetEmptyCapability()
        {
            byte[] capabilityResponse;
            // The lock serializes proxy calls with the refresh in OnRefreshLicenses.
            lock (m_locker)
            {
                capabilityResponse = m_proxy.GetEmptyCapability();
            }
            return capabilityResponse;
        }

        /// <summary>
        /// Generate a capability request to be sent to the license server
        /// </summary>
        /// <param name="generateData"><see cref="GenerateCapabilityData"/>instance with the license codes and the license customer data</param>
        /// <returns>Capability request for the license server</returns>
        public byte[] GenerateCapability(GenerateCapabilityData generateData)
        {
            if (generateData == null)
            {
                throw new ArgumentNullException(nameof(generateData));
            }

            byte[] capabilityRequest;
            lock (m_locker)
            {
                capabilityRequest = m_proxy.GenerateCapability(generateData);
            }
            return capabilityRequest;
        }

        /// <summary>
        /// Process a signed capability response from the license server
        /// </summary>
        /// <param name="capabilityResponse"> Capability response</param>
        /// <returns>True if capability response has been successfully processed, otherwise false</returns>
        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "No logger messages")]
        public bool ProcessCapability(byte[] capabilityResponse)
        {
            if (capabilityResponse == null)
            {
                throw new ArgumentNullException(nameof(capabilityResponse));
            }

            bool result;
            lock (m_locker)
            {
                m_logger?.LogDebug("S2SLicenses.ProcessCapability filesize={0}", capabilityResponse.Length);
                // Any non-negative result from the proxy counts as success, so 0 is reported as
                // true.
                result = m_proxy.ProcessCapability(capabilityResponse) >= 0;
                m_logger?.LogDebug("S2SLicenses.ProcessCapability response={0}", result);
            }
            return result;
        }

        #endregion IS2SLicenses Members and inherited members

        /// <summary>
        /// Proxy to access the LicenseServer
        /// </summary>
        class LicenseServerProxy : ServerCommunicationProxy
        {
            const string LICENSE_SERVER_WEB_ADDRESS = "https://localhost/licenseserver/";
            const string LICENSE_SERVER_AUTHORIZATION_SCOPE = "calnotor-ixdalin-st-licenseserver.web.configuration.rw";
            const int LICENSE_SERVER_TOKEN_VALIDITY = 1;

            public LicenseServerProxy(ILogging logger)
                : base(logger, new Uri(LICENSE_SERVER_WEB_ADDRESS))
            {
            }

            /// <summary>
            /// Retrieves an authorization token for the LicenseServer from the TokenServer.
            /// </summary>
            protected override AuthorizationToken GetAuthorizationToken()
            {
                // A new token service proxy is created on every call, so nothing is cached between
                // token requests.
                var tokenServerProxy = new AuthorizationServiceProxy(null, S2SEnvironment.SnapSystemDataDirectory);
                return tokenServerProxy.GetAuthorizationToken(S2SEnvironment.ApplicationServiceName, LICENSE_SERVER_TOKEN_VALIDITY, new string[] { LICENSE_SERVER_AUTHORIZATION_SCOPE });
            }
        }
    }
}
