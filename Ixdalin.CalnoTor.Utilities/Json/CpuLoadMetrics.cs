namespace Ixdalin.CalnoTor.Utilities.Json
{
    #region Using Directives

    using System;
    using System.Text.Json;

    #endregion

    /// <summary>
    /// CPU load metrics class
    /// </summary>
    public class CpuLoadMetrics
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the load average over the last 1 minute
        /// </summary>
        public float load1 { get; set; }

        /// <summary>
        /// Gets or sets the load average over the last 5 minutes
        /// </summary>
        public float load5 { get; set; }

        /// <summary>
        /// Gets or sets the load average over the last 15 minutes
        /// </summary>
        public float load15 { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CpuLoadMetrics"/> class.
        /// </summary>
        public CpuLoadMetrics()
        {
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Parses an JSON string and returns an instance of CpuLoadMetrics
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>A CpuLoadMetrics instance</returns>
        public static CpuLoadMetrics Parse(string json, ILogging logger)
        {
            // Stays null for null or empty input, for the JSON literal null and for the caught
            // exceptions. A parsed object keeps 0 for missing keys, so a zero load cannot be told
            // from an absent one.
            CpuLoadMetrics metrics = null;

            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // With no options, keys must be exactly load1, load5 and load15. Numbers sent
                    // as JSON strings throw JsonException and give null.
                    metrics = JsonSerializer.Deserialize<CpuLoadMetrics>(json);

                    if (metrics != null)
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("CpuLoadMetrics.Parse");
                        }
                    }
                    else
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("CpuLoadMetrics.Parse null == metrics");
                        }
                    }
                }
                catch (JsonException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CpuLoadMetrics.Parse JsonException");
                    }
                }
                catch (ArgumentException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CpuLoadMetrics.Parse ArgumentException");
                    }
                }
                catch (InvalidOperationException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CpuLoadMetrics.Parse InvalidOperationException");
                    }
                }
            }

            return metrics;
        }
        #endregion
    }
}
