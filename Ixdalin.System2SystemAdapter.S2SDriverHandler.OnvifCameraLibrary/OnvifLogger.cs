using System;
using System.Globalization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary
{
    /// <summary>
    /// Logger of the ONVIF library: every log line is handed on through <see cref="LoggingChanged"/>.
    /// </summary>
    public class OnvifLogger
    {
        /// <summary>
        /// A line was logged.
        /// </summary>
        public event EventHandler<OnvifLoggingEventArgs> LoggingChanged;

        /// <summary>
        /// Log debug information.
        /// </summary>
        public void LogDebug(string format, params object[] args)
        {
            Log(OnvifLoggingEventArgs.OnvifLoggingLevelEnum.Debug, format, args);
        }

        /// <summary>
        /// Log information.
        /// </summary>
        public void LogInfo(string format, params object[] args)
        {
            Log(OnvifLoggingEventArgs.OnvifLoggingLevelEnum.Information, format, args);
        }

        /// <summary>
        /// Log a warning.
        /// </summary>
        public void LogWarning(string format, params object[] args)
        {
            Log(OnvifLoggingEventArgs.OnvifLoggingLevelEnum.Warning, format, args);
        }

        /// <summary>
        /// Log an error.
        /// </summary>
        public void LogError(string format, params object[] args)
        {
            Log(OnvifLoggingEventArgs.OnvifLoggingLevelEnum.Error, format, args);
        }

        private void Log(OnvifLoggingEventArgs.OnvifLoggingLevelEnum level, string format, object[] args)
        {
            // The handler is copied to a local first, so a listener that unsubscribes between the
            // null check and the call cannot make the call fail.
            EventHandler<OnvifLoggingEventArgs> handler = LoggingChanged;
            // With no listener nothing is formatted at all. A null or blank format is dropped,
            // even when arguments are given.
            if (handler != null && !string.IsNullOrWhiteSpace(format))
            {
                string logging = format;
                // Without arguments the format is passed on as is, so braces in it are never
                // parsed.
                if (args != null && args.Length > 0)
                {
                    try
                    {
                        // Invariant culture makes numbers and dates read the same on every
                        // machine, e.g. 1.5 and never "1,5".
                        logging = string.Format(CultureInfo.InvariantCulture, format, args);
                    }
                    catch (FormatException)
                    {
                        // A format that does not fit its arguments, e.g. "{2}" with one argument,
                        // is still logged, with the arguments appended after it.
                        logging = format + " " + string.Join(", ", args);
                    }
                }
                handler(this, new OnvifLoggingEventArgs(level, logging));
            }
        }
    }
}
