using System.Diagnostics;

namespace Ixdalin.Omneo.Helpers
{
    /// <summary>
    /// Logger of the Omneo helpers; writes to the trace listeners of the process.
    /// </summary>
    public static class OmneoHelpersLogger
    {
        /// <summary>
        /// Logs an informational message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void LogInfo(string message)
        {
            // The Trace methods are conditional on the TRACE symbol, so in a build without it
            // these calls vanish; output goes only to the configured trace listeners.
            Trace.TraceInformation(message);
        }

        /// <summary>
        /// Logs a warning.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void LogWarning(string message)
        {
            Trace.TraceWarning(message);
        }

        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void LogError(string message)
        {
            Trace.TraceError(message);
        }
    }
}
