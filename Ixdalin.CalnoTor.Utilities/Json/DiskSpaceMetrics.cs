namespace Ixdalin.CalnoTor.Utilities.Json
{
    #region Using Directives

    using System;
    using System.Text.Json;

    #endregion

    /// <summary>
    /// Disk space metrics class
    /// </summary>
    public class DiskSpaceMetrics
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the name of the disk.
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the type/description of the disk.
        /// </summary>
        public string diskType { get; set; }

        /// <summary>
        /// Gets or sets the total amount of space in MB.
        /// </summary>
        public ulong total { get; set; }

        /// <summary>
        /// Gets or sets the amount of empty space in MB.
        /// </summary>
        public ulong free { get; set; }

        /// <summary>
        /// Gets or sets the amount of used space in MB.
        /// </summary>
        public ulong used { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DiskSpaceMetrics"/> class.
        /// </summary>
        public DiskSpaceMetrics()
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Parses an JSON string and returns an instance of DiskSpaceMetrics
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>A DiskSpaceMetrics instance</returns>
        public static DiskSpaceMetrics Parse(string json, ILogging logger)
        {
            // Stays null for null or empty input, for the JSON literal null and for the caught
            // exceptions. Missing keys leave 0.
            DiskSpaceMetrics metrics = null;

            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // total, free and used are ulong, so a negative number or a fraction throws
                    // JsonException and gives null. The three values are not cross-checked, so
                    // used plus free need not equal total. Sizes are in MB, so 2048 means 2 GB.
                    metrics = JsonSerializer.Deserialize<DiskSpaceMetrics>(json);

                    if (metrics != null)
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("DiskSpaceMetrics.Parse");
                        }
                    }
                    else
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("DiskSpaceMetrics.Parse null == metrics");
                        }
                    }
                }
                catch (JsonException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("DiskSpaceMetrics.Parse JsonException");
                    }
                }
                catch (ArgumentException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("DiskSpaceMetrics.Parse ArgumentException");
                    }
                }
                catch (InvalidOperationException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("DiskSpaceMetrics.Parse InvalidOperationException");
                    }
                }
            }

            return metrics;
        }
        #endregion
    }
}
