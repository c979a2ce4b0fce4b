namespace Ixdalin.CalnoTor.Utilities.Json
{
    #region Using Directives

    using System;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    #endregion

    /// <summary>
    /// The certificate task result.
    /// </summary>
    public class CertificateTaskResult
    {
        #region Public properties
        /// <summary>
        /// Gets or sets the id of the task
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Gets or sets the task's state
        /// </summary>
        public CertificateTaskState state { get; set; }

        /// <summary>
        /// Gets or sets the progress of the task (0 - 100)
        /// </summary>
        public int progress { get; set; }

        /// <summary>
        /// Gets or sets the ETA (estimated time of arrival; countdown)
        /// </summary>
        public DateTime eta { get; set; }

        /// <summary>
        /// Gets or sets the task's type
        /// </summary>
        public CertificateTaskType action { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateTaskResult"/> class.
        /// </summary>
        public CertificateTaskResult()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateTaskResult"/> class.
        /// </summary>
        /// <param name="id">The id of the task.</param>
        /// <param name="state">The task's state.</param>
        /// <param name="progress">The task's progress.</param>
        /// <param name="eta">The ETA.</param>
        /// <param name="action">The task's type.</param>
        public CertificateTaskResult(string id, CertificateTaskState state, int progress, DateTime eta, CertificateTaskType action)
        {
            // progress is kept as given. Values outside 0 to 100 are not rejected.
            this.id = id;
            this.state = state;
            this.progress = progress;
            this.eta = eta;
            this.action = action;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Parses a JSON string and returns an instance of a task result.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>A certificate task result instance</returns>
        public static CertificateTaskResult Parse(string json, ILogging logger)
        {
            // Stays null for null or empty input, for the JSON literal null and for any of the
            // three caught exceptions, so every failure looks the same to the caller.
            CertificateTaskResult taskResult = null;

            if (!string.IsNullOrEmpty(json))
            {

                try
                {
                    // The string-enum options let action arrive as a camelCase name such as
                    // "keyGen" or as an integer. An unknown name throws JsonException. eta must be
                    // an ISO 8601 date-time string, and any other form also ends in null.
                    taskResult = JsonSerializer.Deserialize<CertificateTaskResult>(json, JSON_SERIALIZATER_OPTIONS);

                    if (taskResult != null)
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("CertificateTaskResult.Parse");
                        }
                    }
                    else
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("CertificateTaskResult.Parse null == taskResult");
                        }
                    }
                }
                catch (JsonException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CertificateTaskResult.Parse JsonException");
                    }
                }
                catch (ArgumentException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CertificateTaskResult.Parse ArgumentException");
                    }
                }
                catch (InvalidOperationException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CertificateTaskResult.Parse InvalidOperationException");
                    }
                }
            }

            return taskResult;
        }
        #endregion

        #region Private fields

        /// <summary>
        /// The parser options (to allow string enums)
        /// </summary>
        private static readonly JsonSerializerOptions JSON_SERIALIZATER_OPTIONS = new JsonSerializerOptions
        {
            Converters =
                {
                    new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true),
                },
        };
        #endregion
    }
}
