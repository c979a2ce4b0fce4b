namespace Ixdalin.CalnoTor.Utilities.Json
{
    using System;
    using System.Text.Json;

    /// <summary>
    /// System information class structure
    /// </summary>
    public class SystemInfo
    {
        /// <summary>
        /// Default constructor for automatic deserialization
        /// </summary>
        public SystemInfo() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hostname">The hostname of the controller</param>
        /// <param name="operatingSystem">The running operating system</param>
        /// <param name="osVersion">The version of the operating system</param>
        /// <param name="architecture">The architecture of the hardware</param>
        /// <param name="macAddress">The mac address of the network interface</param>
        public SystemInfo(string hostname, string operatingSystem, string osVersion, string architecture, string macAddress)
        {
            this.hostname = hostname;
            this.operatingSystem = operatingSystem;
            this.osVersion = osVersion;
            this.architecture = architecture;
            // macAddress is stored exactly as given, with no format check.
            this.macAddress = macAddress;
        }

        /// <summary>
        /// The hostname of the controller.
        /// </summary>
        public string? hostname { get; set; }

        /// <summary>
        /// The running operating system.
        /// </summary>
        public string? operatingSystem { get; set; }

        /// <summary>
        /// The version of the operating system.
        /// </summary>
        public string? osVersion { get; set; }

        /// <summary>
        /// The architecture of the hardware.
        /// </summary>
        public string? architecture { get; set; }

        /// <summary>
        /// The mac address of the network interface.
        /// </summary>
        public string? macAddress { get; set; }

        /// <summary>
        /// Parse the json string and extract system infos
        /// </summary>
        /// <param name="json">Json string</param>
        /// <param name="logger">Logger</param>
        /// <returns>System infos instance</returns>
        public static SystemInfo? Parse(string json, ILogging? logger)
        {
            SystemInfo? systemInfo = null;
            // Null or empty input returns null, because Deserialize would throw
            // ArgumentNullException on null.
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // Keys must match the property names exactly, e.g. "osVersion", not
                    // "OSVersion". Unmatched keys are ignored, so wrong casing gives an instance
                    // full of nulls rather than a failure.
                    systemInfo = JsonSerializer.Deserialize<SystemInfo?>(json);
                    if (null != systemInfo)
                    {
                        logger?.LogDebug("SystemInfo.Parse: {0} {1} {2} {3} {4}", systemInfo.hostname, systemInfo.operatingSystem, systemInfo.osVersion, systemInfo.architecture, systemInfo.macAddress);
                    }
                    else
                    {
                        logger?.LogDebug("SystemInfo.Parse null == systemInfo");
                    }
                }
                catch (JsonException)
                {
                    logger?.LogDebug("SystemInfo.Parse JsonException");
                }
                catch (ArgumentException)
                {
                    logger?.LogDebug("SystemInfo.Parse ArgumentException");
                }
                catch (InvalidOperationException)
                {
                    logger?.LogDebug("SystemInfo.Parse InvalidOperationException");
                }
            }
            // Null covers a JSON null literal and every caught parse error. Values that are not
            // JSON strings, such as a numeric osVersion, throw JsonException and end up here.
            return systemInfo;
        }
    }
}
