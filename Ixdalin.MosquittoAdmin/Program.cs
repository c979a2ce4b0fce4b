/*
 * Runs the broker admin service: it finds a log4net config, opens a UDP logger, and starts an
 * event server and a web server that share it. Main then blocks forever, so the using blocks never
 * dispose anything on a normal run. Cleanup happens in the ProcessExit handler, which works on the
 * same static fields.
 */
using System;



using System.Linq;


using System.Reflection;


using System.Threading;


using System.IO;

using Ixdalin.CalnoTor.Utilities;

using Ixdalin.Omneo.Helpers;

using Ixdalin.MosquittoAdmin.ConfigurationInterface;

using Ixdalin.MosquittoAdmin.Dynsec;

using Ixdalin.MosquittoAdmin.MosquittoAdminLibrary;



namespace Ixdalin.MosquittoAdmin.MosquittoAdmin
{
    internal class Program
    {
        private const string Log4NETConfig = "log4netLin.config";

        private static UdpLogger s_udpLogger;

        private static EventServer s_eventServer;

        private static WebServer s_webServer;

        internal static ILogging Logger { get { return s_udpLogger;} }

        internal static IEventServer EventServer { get { return s_eventServer; } }


        private static void Main(string[] args)
        {
            bool debug = args.Contains("-d");

            MosquittoAdminServiceInstance.OnEventConnectionClosed(string.Empty);

            string log4NETConfigFile = Path.Combine(MosquittoAdminLibrary.MosquittoEnvironment.DataDirectory, Log4NETConfig);

            // If the data directory has no config file, the copy in the snap binary directory is
            // used.
            if (File.Exists(log4NETConfigFile) == false)
            {
                log4NETConfigFile = Path.Combine(MosquittoAdminLibrary.MosquittoEnvironment.SnapBinaryDirectory, Log4NETConfig);
            }

            using (s_udpLogger = new UdpLogger(MosquittoAdminLibrary.MosquittoEnvironment.ApplicationServiceName, 
                                               log4NETConfigFile,
                                               MosquittoAdminLibrary.MosquittoEnvironment.DataDirectory))
            {
                // The dispatcher gets the logger before either server starts.
                MethodsDispatcher.Initialize(s_udpLogger);

                s_eventServer = new EventServer(debug, "sse", s_udpLogger);

                // The callback is registered before Start, so connections that close early are
                // still reported.
                s_eventServer.RegisterConnectionClosedCallback(MosquittoAdminServiceInstance.OnEventConnectionClosed);

                s_eventServer.Start();

                using (s_webServer = new WebServer(s_udpLogger, "mqttbroker/"))
                {
                    // The UI folder is found next to the running assembly, not the working
                    // directory.
                    string uiDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ConfigurationApplication");

                    s_webServer.Initialize(uiDirectory, 9482, "wcf", typeof(MosquittoAdminServiceInstance), new IEventServer[] { s_eventServer });

                    AppDomain.CurrentDomain.ProcessExit += OnProcessExit;

                    // This loop never exits, so shutdown depends on OnProcessExit.
                    while (true)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
        }

        private static void OnProcessExit(object sender, EventArgs e)
        {
            // Null checks skip anything not yet created and stop a second run from stopping it
            // twice.
            if(s_webServer != null) 
            {
                s_webServer.Shutdown();

                ((BaseClass)s_webServer).Dispose();

                s_webServer = null;
            }

            if (s_eventServer != null)
            {
                s_eventServer.Stop();

                s_eventServer = null;
            }

            if (s_udpLogger != null) 
            {
                ((BaseClass)s_udpLogger).Dispose();

                s_udpLogger = null;
            }

            // The dispatcher is shut down last, after the logger is disposed.
            MethodsDispatcher.Terminate();
        }
    }
}
