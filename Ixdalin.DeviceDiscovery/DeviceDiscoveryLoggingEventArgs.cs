namespace Ixdalin.DeviceDiscovery
{
    /// <summary>
    /// A log line of a discovery (WS-Discovery or mDNS), handed to the owner through the LoggingChanged event
    /// so that the owner writes it to its own logger.
    /// </summary>
    public class DeviceDiscoveryLoggingEventArgs : EventArgs
    {
        /// <summary>
        /// The level a log line is written at.
        /// </summary>
        public enum LoggingLevelEnum
        {
            /// <summary>
            /// The values rise with severity, from Debug = 0 to Fatal = 4.
            /// </summary>
            Debug,
            Info,
            Warn,
            Error,
            Fatal
        }

        private readonly LoggingLevelEnum m_level;
        private readonly string m_logging;

        /// <summary>The level to log at.</summary>
        public LoggingLevelEnum Level { get { return m_level; } }

        /// <summary>The text to log (no format placeholders).</summary>
        public string Logging { get { return m_logging; } }

        /// <summary>
        /// A null text is stored as an empty string, so Logging is never null.
        /// </summary>
        public DeviceDiscoveryLoggingEventArgs(LoggingLevelEnum level, string logging)
        {
            m_level = level;
            m_logging = logging ?? string.Empty;
        }
    }
}
