namespace Ixdalin.CalnoTor.Utilities.Json
{
    using System;
    using System.Text.Json;

    /// <summary>
    /// Memory metrics class structure
    /// </summary>
    public class MemoryMetrics
    {
        /// <summary>
        /// Gets or sets total memory.
        /// </summary>
        public ulong total { get; set; }

        /// <summary>
        /// Gets or sets free memory.
        /// </summary>
        public ulong free { get; set; }

        /// <summary>
        /// Gets or sets used memory.
        /// </summary>
        public ulong used { get; set; }

        /// <summary>
        /// Gets or sets used buffered memory.
        /// </summary>
        public ulong buffer { get; set; }

        /// <summary>
        /// Gets or sets used cached memory.
        /// </summary>
        public ulong cache { get; set; }

        /// <summary>
        /// Parse the json string and extract memory metrics
        /// </summary>
        /// <param name="json">Json string</param>
        /// <param name="logger">Logger</param>
        /// <returns>Memory metrics instance</returns>
        public static MemoryMetrics? Parse(string json, ILogging? logger)
        {
            MemoryMetrics? memoryMetrics = null;
            // Null or empty input returns null without parsing, since Deserialize throws
            // ArgumentNullException on null.
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // Values must be non-negative JSON integers within ulong range. A negative
                    // number, a fraction or a quoted number throws JsonException and the whole
                    // result is null. Missing keys stay 0.
                    memoryMetrics = JsonSerializer.Deserialize<MemoryMetrics?>(json);
                    if (null != memoryMetrics)
                    {
                        logger?.LogDebug("MemoryMetrics.Parse");
                    }
                    else
                    {
                        logger?.LogDebug("MemoryMetrics.Parse null == metrics");
                    }
                }
                catch (JsonException)
                {
                    logger?.LogDebug("MemoryMetrics.Parse JsonException");
                }
                catch (ArgumentException)
                {
                    logger?.LogDebug("MemoryMetrics.Parse ArgumentException");
                }
                catch (InvalidOperationException)
                {
                    logger?.LogDebug("MemoryMetrics.Parse InvalidOperationException");
                }
            }
            // Null means no metrics at all; a partially filled instance is never returned.
            return memoryMetrics;
        }
    }
}
