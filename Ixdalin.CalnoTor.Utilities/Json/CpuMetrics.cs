namespace Ixdalin.CalnoTor.Utilities.Json
{
    #region Using Directives

    using System;
    using System.Text.Json;

    #endregion

    /// <summary>
    /// CPU metrics class
    /// </summary>
    public class CpuMetrics
    {
        #region Public properties
        /// <summary>
        /// Gets or sets the current utilization in percent.
        /// </summary>
        public float utilization { get; set; }

        /// <summary>
        /// Gets or sets the current speed.
        /// </summary>
        public float speed { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CpuMetrics"/> class.
        /// </summary>
        public CpuMetrics()
        {
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Parses an JSON string and returns an instance of CpuMetrics
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>A CpuMetrics instance</returns>
        public static CpuMetrics Parse(string json, ILogging logger)
        {
            // Stays null for null or empty input, for the JSON literal null and for the caught
            // exceptions. Missing keys leave 0, which looks the same as a real zero reading.
            CpuMetrics metrics = null;

            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // With no options, keys must be exactly utilization and speed. Numbers sent as
                    // JSON strings throw JsonException. utilization is not range-checked.
                    metrics = JsonSerializer.Deserialize<CpuMetrics>(json);

                    if (metrics != null)
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("CpuMetrics.Parse");
                        }
                    }
                    else
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("CpuMetrics.Parse null == metrics");
                        }
                    }
                }
                catch (JsonException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CpuMetrics.Parse JsonException");
                    }
                }
                catch (ArgumentException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CpuMetrics.Parse ArgumentException");
                    }
                }
                catch (InvalidOperationException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CpuMetrics.Parse InvalidOperationException");
                    }
                }
            }

            return metrics;
        }
        #endregion
    }
}
