using System;
using System.IO;
using System.Linq;
using System.Threading;
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.CalnoTor.Utilities.Controllers;
using Ixdalin.CalnoTor.Utilities.PlatformProxies;

namespace Ixdalin.LicenseServer.LicenseServer
{
    /// <summary>
    /// Process host for the license server. It waits for the device serial number, starts the event
    /// server, initializes s_flexeraServer with that serial, and then serves web requests until the
    /// process is terminated.
    /// </summary>
    class Program
    {
        private const string DeviceName = "CALNOTOR Device";
        private const string NativeLibName = "libIxdalinSTFlexClient.so";

        private const string Log4NETConfig = "log4netLin.config";
        private static UdpLogger s_udpLogger;
        private static EventServer s_eventServer;
        private static WebServer s_webServer;
        private static NativeFlexeraServer s_flexeraServer;


        /// <summary>
        /// Can be used by other classes and for debugging
        /// </summary>
        internal static ILogging Logger => s_udpLogger;
        internal static NativeFlexeraServer FlexeraServer => s_flexeraServer;

        // Application entry point:
        // * Loads the configuration
        // * Initializes a webserver to services REST/WCF requests
        // * Then blocks until the process is terminated
        static void Main(string[] args)
        {
            // The flag counts wherever it appears among the arguments. It is passed only to the
            // EventServer constructor.
            var debugViaSsh = args.Contains("-d");

            // The log configuration in the data directory takes precedence. The copy in the snap
            // binary directory is the fallback, and nothing checks that the fallback exists.
            string logConfigFile = Path.Combine(LicenseServerEnvironment.DataDirectory, Log4NETConfig);
            if (!File.Exists(logConfigFile))
            {
                logConfigFile = Path.Combine(LicenseServerEnvironment.SnapBinaryDirectory, Log4NETConfig);
            }
            // create the logger
            using (var logger = new UdpLogger(LicenseServerEnvironment.ApplicationServiceName, logConfigFile, LicenseServerEnvironment.DataDirectory))
            {
                // Assigned before anything else so that Logger, the proxies and OnProcessExit all
                // use this instance.
                s_udpLogger = logger;
                MethodsDispatcher.Initialize(logger);

                // get the serial number
                // has to work, needs for native FlexeraServer (startup with Hostid)
                string serialNr = null;
                var systemHelper = new SystemServiceProxy(s_udpLogger);
                // Startup blocks here, retrying once per second with no limit, until a non-empty
                // serial number arrives. A null type plate and an empty serial are both retried,
                // because Initialize below needs the serial.
                do
                {
                    var tp = systemHelper.GetTypePlate();
                    if (tp != null)
                    {
                        serialNr = tp.serialNumber;
                    }
                    // keep trying if we haven't got a serial nr. Should work later...
                    if (string.IsNullOrEmpty(serialNr))
                    {
                        s_udpLogger.LogWarning($"LicenseServer startup. Could not get serialnumber from GetTypePlate. Sleep 1s to retry");
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        s_udpLogger.LogDebug($"LicenseServer serialnumber to use is \"{serialNr}\"");
                    }
                } while (string.IsNullOrEmpty(serialNr));

                // find out where our data files are/should be:
                var nativeLib = Path.Combine(LicenseServerEnvironment.SnapBinaryDirectory, NativeLibName);

                string licenseDir = LicenseServerEnvironment.SnapLicenseDirectory;
                if (!Directory.Exists(licenseDir))
                {
                    bool dirCreated = false;
                    try
                    {
                        Directory.CreateDirectory(licenseDir);
                        dirCreated = true;
                    }
                    catch (IOException) // e.g. write protected disk
                    { }
                    catch (UnauthorizedAccessException) // (no write permissions after ssh & sudo login via eap, but as root)
                    { }

                    // Failing to create the directory is logged but not fatal, and Initialize
                    // still receives the path. Exceptions other than IOException and
                    // UnauthorizedAccessException propagate out of Main.
                    if (!dirCreated)
                    {
                        s_udpLogger.LogError($"Failed to create license directory \"{licenseDir}\"");
                    }
                }

                // Create the event server
                s_eventServer = new EventServer(debugViaSsh, "sse", s_udpLogger);
                s_eventServer.Start();

                // Constructed after the event server is started, because it takes the event server
                // as a dependency.
                s_flexeraServer = new NativeFlexeraServer(s_udpLogger, s_eventServer);
                if (s_flexeraServer.Initialize(nativeLib, DeviceName, licenseDir, serialNr))
                {
                    s_udpLogger.LogDebug($"s_flexeraServer.Initialized");

                    // Create webserver, waiting for requests
                    using (s_webServer = new WebServer(s_udpLogger, "licenseserver/"))
                    {
                        // Run the webserver
                        var path = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "ConfigurationApplication");
                        s_webServer.Initialize(path, 9483, "wcf", typeof(LicenseServerServiceInstance),
                                       s_eventServer);
                        logger.LogDebug("Started !!");
                        System.Threading.Thread.Sleep(1000);

                        // Execute OnProcessExit when a termination has been detected
                        AppDomain.CurrentDomain.ProcessExit += OnProcessExit;

                        // Do nothing...wait for the process to be terminated.
                        while (true)
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                }
                else
                {
                    s_udpLogger.LogWarning($"NOT s_flexeraServer.Initialized");
                    Console.WriteLine($"Failed to start the NativeFlexeraServer. Press <enter> to exit");
                    if (!Console.IsInputRedirected) // no terminal to press <enter> on: don't wait
                    {
                        Console.ReadLine();
                    }

                    // On this path OnProcessExit was never registered, so the event server and
                    // dispatcher are stopped here.
                    s_eventServer.Stop();
                    s_eventServer = null;
                    logger.LogDebug("Stopped !!");
                    Thread.Sleep(1000);

                    MethodsDispatcher.Terminate();
                }
            }
        }


        /// <summary>
        /// Executes when clean termination has been signaled.
        /// </summary>
        private static void OnProcessExit(object sender, EventArgs e)
        {
            // Shutdown order is the native server, then the web server, the event server, and the
            // logger last so the earlier steps can still log. Each field is nulled so a repeated
            // call skips it. MethodsDispatcher.Terminate always runs.
            if (s_flexeraServer != null)
            {
                s_flexeraServer.Shutdown();
                s_flexeraServer = null;
            }

            if (s_webServer != null)
            {
                s_webServer.Shutdown();
                s_webServer.Dispose();
                s_webServer = null;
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

            MethodsDispatcher.Terminate();
        }
    }
}
