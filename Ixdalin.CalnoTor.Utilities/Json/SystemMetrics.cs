namespace Ixdalin.CalnoTor.Utilities.Json
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;

    /// <summary>
    /// SystemMetrics class structure
    /// </summary>
    public class SystemMetrics
    {
        /// <summary>
        /// Gets or sets count of available cpu cores.
        /// </summary>
        public int cpuCount { get; set; }

        /// <summary>
        /// Gets or sets the cpu metrics (CPU + cpu0 + ... + cpu&lt;cpuCount-1&gt;).
        /// </summary>
        public IDictionary<string, CpuMetrics>? cpu { get; set; }

        /// <summary>
        /// Null when the JSON omits averageCpuLoad or sets it to null.
        /// </summary>
        public CpuLoadMetrics? averageCpuLoad { get; set; }

        /// <summary>
        /// Gets or sets the memory metrics.
        /// </summary>
        public MemoryMetrics? memory { get; set; }

        /// <summary>
        /// Gets or sets the diskspace metrics.
        /// </summary>
        public IDictionary<string, DiskSpaceMetrics>? diskSpace { get; set; }

        /// <summary>
        /// Gets or sets count of available network interfaces.
        /// </summary>
        public int ethCount { get; set; }

        /// <summary>
        /// Gets or sets the network interfaces metrics (network + eth0 + ... + eth&lt;ethCount-1&gt;).
        /// </summary>
        public IDictionary<string, NetworkMetrics>? network { get; set; }

        /// <summary>
        /// Gets or sets the system uptime.
        /// </summary>
        public ulong uptime { get; set; }

        /// <summary>
        /// Dictionary keys are taken verbatim from the JSON. cpuCount and ethCount are not checked
        /// against the number of cpu or network entries.
        /// </summary>
        public static SystemMetrics? Parse(string json, ILogging? logger)
        {
            SystemMetrics? systemMetrics = null;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // Nested metric objects are read in the same call, so one bad value anywhere,
                    // e.g. a negative byte count under memory, throws JsonException and the whole
                    // result is null.
                    systemMetrics = JsonSerializer.Deserialize<SystemMetrics?>(json);
                    if (null != systemMetrics)
                    {
                        logger?.LogDebug("SystemMetrics.Parse");
                    }
                    else
                    {
                        logger?.LogDebug("SystemMetrics.Parse null == metrics");
                    }
                }
                catch (JsonException)
                {
                    logger?.LogDebug("SystemMetrics.Parse JsonException");
                }
                catch (ArgumentException)
                {
                    logger?.LogDebug("SystemMetrics.Parse ArgumentException");
                }
                catch (InvalidOperationException)
                {
                    logger?.LogDebug("SystemMetrics.Parse InvalidOperationException");
                }
            }
            return systemMetrics;
        }
    }
}
