/*
 * Starts the driver handler process. It picks a logging configuration file and creates the UDP
 * logger, the device discovery, and a DriverHandler holding five system device drivers. It then
 * connects the handler to the MQTT broker. If Initialize succeeds, the main thread sleeps forever,
 * and cleanup happens in the ProcessExit handler, which reaches the objects through the static
 * fields. If it fails, the nested using blocks dispose the handler, the discovery and the logger
 * in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;
using Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceBGSeriesControlPanel;
using Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceGenericMqtt;
using Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceOnvifCamera;
using Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDevicePraesensa;
using Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceBrivavia;
using Ixdalin.System2SystemAdapter.S2SInterfaces;
using Ixdalin.Omneo.Helpers;

namespace Ixdalin.System2SystemAdapter.DriverHandling
{
    internal class Program
    {
        /// <summary>
        /// The handler and the generic MQTT device use separate user names and client ids. MQTT
        /// brokers disconnect an existing session when another client connects with the same client
        /// id, so two connections with one id would keep dropping each other.
        /// </summary>
        private const string DRIVER_HANDLER_MQTT_USER = "s2sdriverhandler";
        private const string DRIVER_HANDLER_GENERIC_MQTT_USER = "s2sgenericmqttuser";

        private const string DRIVER_HANDLER_MQTT_CLIENT_ID = "s2sdriverhandler-clientid";
        private const string DRIVER_HANDLER_GENERIC_MQTT_CLIENT_ID = "s2sgenericmqttuser-clientid";

        private const string Log4NETConfig = "log4netLin.config";

        // keep the instance alive in order to get the cleanup right!
        private static UdpLogger s_udpLogger = null;
        private static DriverHandler s_driverHandler = null;

        private static void Main(string[] args)
        {
            // Raises to 100 the per-host limit on concurrent connections for
            // ServicePointManager-based HTTP requests.
            ServicePointManager.DefaultConnectionLimit = 100;
            var configFile = Path.Combine(S2SEnvironment.DataDirectory, Log4NETConfig);
            // Prefers the copy in the data directory and otherwise falls back to the one beside
            // the binaries; the fallback path is not checked for existence.
            if (!File.Exists(configFile))
            {
                configFile = Path.Combine(S2SEnvironment.SnapBinaryDirectory, Log4NETConfig);
            }

            using (s_udpLogger = new UdpLogger(S2SEnvironment.ApplicationDriverHandlerName, configFile, S2SEnvironment.DataDirectory))
            {
                using (var discoveryInstance = new SystemDeviceDiscovery(s_udpLogger))
                {
                    // Only the generic MQTT device gets its own MqttCommunication, built from the
                    // same broker settings as the handler's own connection.
                    var driver = new DriverHandler(s_udpLogger,
                        new List<ISystemDevice>()
                        {
                            new S2SBGSeriesControlPanel("Intrusion"),
                            new S2SOnvifCamera("ONVIF Camera"),
                            new S2SBrivavia("Brivavia"),
                            new S2SPraesensa("PRAESENSA"),
                            new S2SGenericMqtt(
                                "Mqtt Device",
                                new MqttCommunication(s_udpLogger),
                                S2SSettings.MqttServer,
                                S2SSettings.MqttPort,
                                S2SSettings.MqttUseTls,
                                DRIVER_HANDLER_GENERIC_MQTT_USER,
                                DRIVER_HANDLER_GENERIC_MQTT_CLIENT_ID)
                        },
                        discoveryInstance,
                        new KeyWrapAlgorithm(s_udpLogger, KeyWrapAlgorithm.CreateEncryptionKey(s_udpLogger))
                        );
                
                    // Kept in the static field because, on success, Main never leaves the using
                    // blocks, so OnProcessExit must reach the handler itself.
                    s_driverHandler = driver;

                    using (driver)
                    {
                        if (s_driverHandler.Initialize(
                            new MqttCommunication(s_udpLogger),
                            S2SSettings.MqttServer,
                            S2SSettings.MqttPort,
                            S2SSettings.MqttUseTls,
                            DRIVER_HANDLER_MQTT_USER,
                            DRIVER_HANDLER_MQTT_CLIENT_ID))
                        {
                            // Registered only after a successful Initialize, so a failed start
                            // relies on the using blocks alone.
                            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;

                            // This loop has no exit. The process ends from outside, and
                            // OnProcessExit then does the cleanup that the using blocks would
                            // otherwise have done.
                            while (true)
                            {
                                Thread.Sleep(100);
                            }
                        }

                        // Reached only when Initialize returned false; the using block then
                        // disposes the handler.
                        s_udpLogger.LogError("Failed to initialize the drivers handler. Press <enter> to exit");
                    }

                    s_driverHandler = null;
                }

                s_udpLogger = null;
            }
        }

        /// <summary>
        /// Shuts down and disposes the driver handler before the logger it was built with. Each
        /// field is nulled, so a repeated call does nothing.
        /// </summary>
        private static void OnProcessExit(object sender, EventArgs e)
        {
            if (s_driverHandler != null)
            {
                s_driverHandler.Shutdown();
                s_driverHandler.Dispose();
                s_driverHandler = null;
            }

            if (s_udpLogger != null)
            {
                s_udpLogger.Dispose();
                s_udpLogger = null;
            }
        }
    }
}
