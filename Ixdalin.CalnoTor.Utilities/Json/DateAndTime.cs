namespace Ixdalin.CalnoTor.Utilities.Json
{
    #region Using Directives

    using System;
    using System.Text.Json;

    #endregion

    /// <summary>
    /// The date and time class.
    /// </summary>
    public class DateAndTime
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the time stamp.
        /// </summary>
        /// <value>
        /// The time stamp.
        /// </value>
        public DateTime timestamp { get; set; }

        /// <summary>
        /// Gets or sets the time zone.
        /// </summary>
        /// <value>
        /// The time zone.
        /// </value>
        public string timezone { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the RTC clock is running.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the RTC clock is running; otherwise, <c>false</c>.
        /// </value>
        public bool rtcOk { get; set; }

        #endregion

        #region Contructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DateAndTime"/> class.
        /// </summary>
        public DateAndTime()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateAndTime"/> class.
        /// </summary>
        /// <param name="timestamp">The time stamp.</param>
        /// <param name="timezone">The time zone.</param>
        /// <param name="rtcOk">if set to <c>true</c> if the RTC clock is running.</param>
        public DateAndTime(DateTime timestamp, string timezone, bool rtcOk)
        {
            // Values are stored as given. timezone is free text and is not checked against the
            // timestamp.
            this.timestamp = timestamp;
            this.timezone = timezone;
            this.rtcOk = rtcOk;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Parses an JSON string and returns an instance of DateAndTime
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>A DateAndTime instance</returns>
        public static DateAndTime Parse(string json, ILogging logger)
        {
            // Stays null for null or empty input, for the JSON literal null and for any of the
            // three caught exceptions.
            DateAndTime dateAndTime = null;

            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // No options are given, so keys must be timestamp, timezone and rtcOk in exact
                    // case. timestamp must be an ISO 8601 string, and other formats throw
                    // JsonException and give null. A trailing Z yields a Utc value, and text
                    // without an offset yields Unspecified.
                    dateAndTime = JsonSerializer.Deserialize<DateAndTime>(json);

                    if (dateAndTime != null)
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("DateAndTime.Parse: {0} {1} {2} ", dateAndTime.timestamp, dateAndTime.timezone, dateAndTime.rtcOk);
                        }
                    }
                    else
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("DateAndTime.Parse null == DateAndTime");
                        }
                    }
                }
                catch (JsonException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("DateAndTime.Parse JsonException");
                    }
                }
                catch (ArgumentException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("DateAndTime.Parse ArgumentException");
                    }
                }
                catch (InvalidOperationException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("DateAndTime.Parse InvalidOperationException");
                    }
                }
            }

            return dateAndTime;
        }
    }
    #endregion
}
