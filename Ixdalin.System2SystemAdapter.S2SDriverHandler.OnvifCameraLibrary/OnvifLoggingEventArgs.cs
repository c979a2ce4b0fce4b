using System;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary
{
    /// <summary>
    /// Logging Event arguments.
    /// </summary>
    public class OnvifLoggingEventArgs
    {
        /// <summary>
        /// The LogLevel enumeration.
        /// </summary>
        public enum OnvifLoggingLevelEnum
        {
            /// <summary>
            /// The debug level debug info information.
            /// </summary>
            Debug,
            /// <summary>
            /// The information log level. No error but user is interesting of the logging information.
            /// </summary>
            Information,
            /// <summary>
            /// The warning log level. The system may not work as expected.
            /// </summary>
            Warning,
            /// <summary>
            /// The error log level. The system encounters unexpected error and cannot work correctly.
            /// </summary>
            Error
        }

        /// <summary>
        /// Readonly fields set once in the constructor keep each log entry unchanged after
        /// creation.
        /// </summary>
        private readonly OnvifLoggingLevelEnum m_level;
        private readonly string m_logging;

        /// <summary>
        /// Gets the current log level.
        /// </summary>
        public OnvifLoggingLevelEnum Level
        {
            get { return m_level; }
        }

        /// <summary>
        /// Gets the logging information.
        /// </summary>
        public string Logging
        {
            get { return m_logging; }
        }

        /// <summary>
        /// Initializes a new instance of the OnvifLoggingLevel event arguments.
        /// </summary>
        /// <param name="lvl">A logging level.</param>
        /// <param name="logging">A logging information.</param>
        public OnvifLoggingEventArgs(OnvifLoggingLevelEnum lvl, string logging)
        {
            // Null, empty and whitespace-only text are all rejected, so Logging always holds at
            // least one non-whitespace character.
            if (string.IsNullOrWhiteSpace(logging))
            {
                throw new ArgumentNullException("logging");
            }

            // The level is not range-checked, so a value cast from an integer outside the
            // enumeration is stored as it is.
            m_level = lvl;
            m_logging = logging;
        }
    }
}
