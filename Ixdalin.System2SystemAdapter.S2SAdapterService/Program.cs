/*
 * Starts the adapter service and keeps it running. It picks a log4net config, then builds the UDP
 * logger, event server, adapter server, web server, Node-RED link, rule creator and license helper
 * in nested using blocks. It initializes the adapter server with all of these. On success it hooks
 * process exit and sleeps forever, so teardown then runs only in OnProcessExit. On failure it
 * reports the error, shuts down and unwinds the blocks in reverse order, then exits with code 0.
 */
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;
using Ixdalin.System2SystemAdapter.S2SBusinessLogic;
using Ixdalin.System2SystemAdapter.S2SRuleCreator;
using Ixdalin.System2SystemAdapter.S2SInterfaces;
using Ixdalin.CalnoTor.Utilities;
using System.Reflection;

namespace Ixdalin.System2SystemAdapter.S2SAdapterService
{
    internal class Program
    {
        /// <summary>
        /// The adapter server connects to MQTT with its own user and client id, while the rule
        /// creator is given the separate Node-RED user.
        /// </summary>
        private const string ADAPTER_SERVER_MQTT_USER = "s2sadapter";
        private const string ADAPTER_SERVER_MQTT_CLIENT_ID = "s2sadapter-clientid";
        private const string NODE_RED_MQTT_USER = "s2snodered";
        private const string Log4NETConfig = "log4netLin.config";

        /// <summary>
        /// These are set in Main and cleared during teardown, so the properties below return null
        /// before start-up and after shutdown.
        /// </summary>
        private static UdpLogger? s_udpLogger = null;
        private static EventServer? s_eventServer = null;
        private static WebServer? s_webServer = null;
        private static S2SAdapterServer? s_adapterServer = null;

        internal static ILogging? Logger
        { 
            get { return s_udpLogger; }
        }
        
        internal static IEventServer? EventServer
        {
            get { return s_eventServer; }
        }

        internal static S2SAdapterServer? AdapterServer
        {
            get { return s_adapterServer; }
        }

        /*
         * Entry point.
         */
        
        static void Main(string[] args)
        {
            // The "-d" flag may appear anywhere in args, and only the event server receives it.
            bool debug = args.Contains("-d");
            string logFileName = Path.Combine(S2SEnvironment.DataDirectory, Log4NETConfig);
            // A config in the data directory takes precedence, otherwise the copy beside the snap
            // binaries is used.
            if (!File.Exists(logFileName))
            {
                logFileName = Path.Combine(S2SEnvironment.SnapBinaryDirectory, Log4NETConfig);
            }
            // The logger is disposed when this block ends, and the static reference is nulled
            // afterwards.
            using (s_udpLogger = new UdpLogger(S2SEnvironment.ApplicationServiceName, logFileName, S2SEnvironment.DataDirectory))
            {
                MethodsDispatcher.Initialize(s_udpLogger);
                s_eventServer = new EventServer(debug, "sse", s_udpLogger);
                // The callback is attached before Start and removed before Stop during teardown.
                s_eventServer.RegisterConnectionClosedCallback(S2SAdapterServiceInstance.OnEventConnectionClosed);
                s_eventServer.Start();
                // Only constructed here; it is initialized below once the rule engine and license
                // helper exist.
                s_adapterServer = new S2SAdapterServer(s_udpLogger, s_eventServer);
                using (s_webServer = new WebServer(s_udpLogger, "intelligentcontrol/"))
                {
                    // Web content is served from a ConfigurationApplication folder next to the
                    // entry assembly, on port 9481.
                    string webServicePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ConfigurationApplication");
                    s_webServer.Initialize(webServicePath, 9481, "wcf", typeof(S2SAdapterServiceInstance), new IEventServer[] { s_eventServer });

                    using (NodeRedCommunication nodeRedCommunication = new NodeRedCommunication(
                        s_udpLogger,
                        S2SSettings.NodeRedServer,
                        S2SSettings.NodeRedSecurity))
                    {
                        // The rule creator gets its own MqttCommunication instance, distinct from
                        // the one later handed to the adapter server.
                        using (RuleCreator s2SRuleCreator = new RuleCreator(
                            s_udpLogger,
                            (INodeRedCommunication)nodeRedCommunication,
                            new MqttCommunication(s_udpLogger),
                            null,
                            null,
                            S2SSettings.MqttServer,
                            S2SSettings.MqttPort,
                            S2SSettings.MqttUseTls,
                            NODE_RED_MQTT_USER))
                        {
                            using (S2SLicenses s2SLicenses = new S2SLicenses(s_udpLogger))
                            {
                                // A true result leads into an endless loop, so the cleanup code
                                // after this if/else runs only when initialization fails.
                                if (s_adapterServer.Initialize(
                                    mqttCommunication: new MqttCommunication(s_udpLogger),
                                    ruleEngine: (IRuleEngine)s2SRuleCreator,
                                    keyWrapper: new KeyWrapAlgorithm(s_udpLogger, KeyWrapAlgorithm.CreateEncryptionKey(s_udpLogger)),
                                    licenseHelper: (IS2SLicenses)s2SLicenses,
                                    fileName: S2SSettings.ConfigurationFileName,
                                    systemsDataFileName: S2SSettings.SystemDataFileName,
                                    mqttBroker: S2SSettings.MqttServer,
                                    mqttBrokerPort: S2SSettings.MqttPort,
                                    mqttUseTls: S2SSettings.MqttUseTls,
                                    mqttUsername: ADAPTER_SERVER_MQTT_USER,
                                    mqttUsersClientid: ADAPTER_SERVER_MQTT_CLIENT_ID))
                                {
                                    // The exit handler is attached only on success, because this
                                    // path never reaches the teardown at the end of Main.
                                    AppDomain.CurrentDomain.ProcessExit += new EventHandler(OnProcessExit);
                                    while (true)
                                    {
                                        Thread.Sleep(100);
                                    }
                                }
                                else
                                {
                                    Console.WriteLine("Failed to initialize the adapter server");
                                    // The prompt is skipped when input is redirected, so a
                                    // non-interactive run does not block on ReadLine.
                                    if (!Console.IsInputRedirected)
                                    {
                                        Console.WriteLine("Press enter to quit...");
                                        Console.ReadLine();
                                    }
                                    s_adapterServer.Shutdown();
                                }
                            }
                        }
                    }
                    // Shutdown is called explicitly before the using block disposes the web
                    // server.
                    s_webServer.Shutdown();
                }
                s_eventServer.UnregisterConnectionClosedCallback(S2SAdapterServiceInstance.OnEventConnectionClosed);
                s_eventServer.Stop();
                // Clearing the fields makes the static properties report null once the servers are
                // stopped.
                s_webServer = null;
                s_adapterServer = null;
                MethodsDispatcher.Terminate();
                s_eventServer = null;
            }
            s_udpLogger = null;
            Environment.Exit(0);
        }

        /// <summary>
        /// Tears down on process exit in the order web server, adapter server, event server,
        /// logger. Each null check skips a component that was never created or was already cleared.
        /// </summary>
        private static void OnProcessExit(object? sender, EventArgs? e)
        {
            if (s_webServer != null)
            {
                s_webServer.Shutdown();
                s_webServer.Dispose();
                s_webServer = null;
            }
            if (s_adapterServer != null)
            {
                s_adapterServer.Shutdown();
            }
            if (s_eventServer != null)
            {
                s_eventServer.Stop();
                s_eventServer = null;
            }
            if (s_udpLogger != null)
            {
                s_udpLogger.Dispose();
                s_udpLogger = null;
            }
            // This runs even when all the fields are already null.
            MethodsDispatcher.Terminate();
        }
    }
}
