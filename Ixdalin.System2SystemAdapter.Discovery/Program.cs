/*
 * Starts the discovery process. Main picks a log4net config file, then builds the UDP logger, the
 * system device discovery and DiscoverDevices in nested using blocks. It initializes MQTT with a
 * fixed user and client id, then sleeps in an endless loop. Once initialization succeeds, cleanup
 * happens only in OnProcessExit, which shuts down and disposes the discovery and the logger.
 */
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;
using Ixdalin.System2SystemAdapter.S2SInterfaces;

namespace Ixdalin.System2SystemAdapter.Discovery
{
    internal class Program
    {
        private const string DISCOVERY_MQTT_USER = "s2sdiscovery";
        private const string DISCOVERY_HANDLER_MQTT_CLIENT_ID = "s2sdiscovery-clientid";
        private const string Log4NETConfig = "log4netLin.config";

        static UdpLogger? s_udpLogger;
        static DiscoverDevices? s_discovery;

        static void Main(string[] args)
        {
            string loggingconfigfile = Path.Combine(S2SEnvironment.DataDirectory, Log4NETConfig);
            if (!File.Exists(loggingconfigfile))
            {
                // EDGE CASE: On a fresh install, file system calnoTor DataLayer creation tool didn't finish yet.
                loggingconfigfile = Path.Combine(S2SEnvironment.SnapBinaryDirectory, Log4NETConfig);
            }

            // The using blocks end only when Initialize fails, because the success path never
            // leaves its loop. They then dispose discovery, then sd, then the logger.
            using (s_udpLogger = new UdpLogger("S2SDiscovery", loggingconfigfile, S2SEnvironment.DataDirectory))
            {
                using (var sd = new SystemDeviceDiscovery(s_udpLogger))
                {
                    using (s_discovery = new DiscoverDevices(s_udpLogger, sd))
                    {
                        if (s_discovery.Initialize(new MqttCommunication(s_udpLogger),
                                                S2SSettings.MqttServer,
                                                S2SSettings.MqttPort,
                                                S2SSettings.MqttUseTls,
                                                DISCOVERY_MQTT_USER,
                                                DISCOVERY_HANDLER_MQTT_CLIENT_ID))
                        {
                            // The exit handler is registered only after a successful Initialize.
                            // It is the only cleanup on the success path.
                            AppDomain.CurrentDomain.ProcessExit += new EventHandler(OnProcessExit);

                            // Sit and spin on timer checking if done...
                            while (true)
                            {
                                Thread.Sleep(100);      // Timer here
                            }
                        }
                        s_udpLogger.LogError("Failed to initialize the discovery. Press <enter> to exit");
                    }
                }
            }
        }


        /// <summary>
        /// Shutdown runs before Dispose, so the MQTT client is shut down while it still exists.
        /// Setting the statics to null makes a repeated call skip both blocks.
        /// </summary>
        static private void OnProcessExit(object? sender, EventArgs e)
        {
            if (s_discovery != null)
            {
                s_discovery.Shutdown();
                s_discovery.Dispose();
                s_discovery = null;
            }
            if (s_udpLogger != null)
            {
                s_udpLogger.Dispose();
                s_udpLogger = null;
            }
        }
    }
}
