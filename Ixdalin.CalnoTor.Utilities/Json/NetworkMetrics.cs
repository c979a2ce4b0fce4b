namespace Ixdalin.CalnoTor.Utilities.Json
{
    using System;
    using System.Text.Json;

    /// <summary>
    /// Network metrics class structure
    /// </summary>
    public class NetworkMetrics
    {
        /// <summary>
        /// Gets or sets total received bytes.
        /// </summary>
        public ulong rxBytes { get; set; }

        /// <summary>
        /// Gets or sets total sent bytes.
        /// </summary>
        public ulong txBytes { get; set; }

        /// <summary>
        /// Gets or sets total receive errors.
        /// </summary>
        public ulong rxErrors { get; set; }

        /// <summary>
        /// Gets or sets total transmit errors.
        /// </summary>
        public ulong txErrors { get; set; }

        /// <summary>
        /// Parse the json string and extract network metrics
        /// </summary>
        /// <param name="json">Json string</param>
        /// <param name="logger">Logger</param>
        /// <returns>Network metrics instance</returns>
        public static NetworkMetrics? Parse(string json, ILogging? logger)
        {
            NetworkMetrics? networkMetrics = null;
            // Guards Deserialize, which throws ArgumentNullException on null input. Empty input
            // also returns null without parsing.
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // Counters must be JSON integers from 0 to ulong.MaxValue; a negative,
                    // fractional or quoted value throws JsonException and returns null. Keys match
                    // case-sensitively, so "RxBytes" is ignored and rxBytes stays 0.
                    networkMetrics = JsonSerializer.Deserialize<NetworkMetrics?>(json);
                    if (null != networkMetrics)
                    {
                        logger?.LogDebug("NetworkMetrics.Parse");
                    }
                    else
                    {
                        logger?.LogDebug("NetworkMetrics.Parse null == metrics");
                    }
                }
                catch (JsonException)
                {
                    logger?.LogDebug("NetworkMetrics.Parse JsonException");
                }
                catch (ArgumentException)
                {
                    logger?.LogDebug("NetworkMetrics.Parse ArgumentException");
                }
                catch (InvalidOperationException)
                {
                    logger?.LogDebug("NetworkMetrics.Parse InvalidOperationException");
                }
            }
            // Null means failure; no partially filled instance is returned.
            return networkMetrics;
        }
    }
}
