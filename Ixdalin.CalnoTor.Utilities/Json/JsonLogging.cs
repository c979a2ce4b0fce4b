namespace Ixdalin.CalnoTor.Utilities.Json
{
    /// <summary>
    /// Internal class for json related log entries
    /// </summary>
    public class JsonLogging
    {
        #region Private fields

        /// <summary>
        /// The DateTime string
        /// </summary>
        private string m_dateTime;

        /// <summary>
        /// The LoggingLevel string
        /// </summary>
        private string m_loggingLevel;

        /// <summary>
        /// The Source string
        /// </summary>
        private string m_source;

        /// <summary>
        /// The log Message string
        /// </summary>
        private string m_logMessage;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonLogging"/> class.
        /// </summary>
        public JsonLogging()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonLogging"/> class.
        /// </summary>
        /// <param name="dateTime">Datetime string</param>
        /// <param name="loggingLevel">Logging Level string</param>
        /// <param name="source">Source string</param>
        /// <param name="message">Message string</param>
        public JsonLogging(string dateTime, string loggingLevel, string source, string message)
        {
            // All four values are kept as strings exactly as given. Nothing here parses the time
            // or checks the level, so any text, including null, is accepted.
            m_dateTime = dateTime;
            m_loggingLevel = loggingLevel;
            m_source = source;
            m_logMessage = message;
        }
        #endregion

        #region Public properties

        /// <summary>
        ///  Gets or sets the logging time
        /// </summary>
        public string DateTime
        {
            // Inside this class the name DateTime in an expression resolves to this string
            // property. Code here that needs the system type has to write System.DateTime.
            get
            {
                return m_dateTime;
            }

            set
            {
                m_dateTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the logging level.
        /// </summary>
        public string LoggingLevel
        {
            get
            {
                return m_loggingLevel;
            }

            set
            {
                m_loggingLevel = value;
            }
        }

        /// <summary>
        /// Gets or sets the logging source
        /// </summary>
        public string Source
        {
            get
            {
                return m_source;
            }

            set
            {
                m_source = value;
            }
        }

        /// <summary>
        /// Gets or sets the logging message string
        /// </summary>
        public string Message
        {
            get
            {
                return m_logMessage;
            }

            set
            {
                m_logMessage = value;
            }
        }
        #endregion
    }
}
