/*
 * Produces log entries and passes them to subscribers of the static LoggingChanged event. Each
 * public Logger method captures a time and a stack frame and formats the message with the
 * invariant culture. It then queues the raising of LoggingChanged on MethodsDispatcher, so
 * handlers run on the dispatcher thread in call order, and only once MethodsDispatcher.Initialize
 * has started that thread. LoggingEventArgs carries one entry and renders it as a single line.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace Ixdalin.CalnoTor.Utilities
{
    #region LoggingEventArgs

    /// <summary>
    /// Immutable after construction: every field is set by the constructor and only read
    /// afterwards.
    /// </summary>
    public class LoggingEventArgs : EventArgs
    {
        private Logger.LoggingType m_loggingType = Logger.LoggingType.Debug;
        private string m_callStack;
        private string m_message;
        private DateTime m_logTime;

        public LoggingEventArgs(Logger.LoggingType type, string callStack, string message, DateTime dateTime)
        {
            m_loggingType = type;
            m_callStack = callStack;
            m_message = message;
            m_logTime = dateTime;
        }

        public Logger.LoggingType LogType
        {
            get { return m_loggingType; }
        }

        public string CallStack
        {
            get { return m_callStack; }
        }

        public string Message
        {
            get { return m_message; }
        }

        public DateTime Time
        {
            get { return m_logTime; }
        }

        /// <summary>
        /// For a time of 09:05:03 plus 7 ms and type Error, this renders "[09:05:03.007]
        /// [Error:frame] message". D2 pads hours, minutes and seconds to two digits, and D3 pads
        /// milliseconds to three.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0:D2}:{1:D2}:{2:D2}.{3:D3}] [{4}:{5}] {6}", m_logTime.Hour,
                m_logTime.Minute, m_logTime.Second, m_logTime.Millisecond, m_loggingType, m_callStack, m_message);
        }
    }

    #endregion

    #region Logger

    public class Logger
    {
        public enum LoggingType
        {
            Error,
            Warning,
            Information,
            Debug
        };

        #region Fields

        /// <summary>
        /// The only instance. It lets the private LogInternal and the handler-raising method be
        /// called on an instance, and it is passed as the event sender.
        /// </summary>
        private static Logger singleton = new Logger();

        #endregion

        private Logger()
        {
        }

        #region EventHandlers

        public static event EventHandler<LoggingEventArgs> LoggingChanged;

        #endregion

        #region PublicMethods

        /// <summary>
        /// Log and LogDebug both record the Debug type. Frame 1 is the immediate caller of this
        /// method, and trailing line breaks are trimmed from its text.
        /// </summary>
        public static void Log(string message, params object[] args)
        {
            StackFrame callStack = new StackFrame(1, true);
            singleton.LogInternal(DateTime.Now, LoggingType.Debug, callStack.ToString().TrimEnd('\n', '\r'), message, args);
        }

        public static void LogError(string message, params object[] args)
        {
            StackFrame callStack = new StackFrame(1, true);
            singleton.LogInternal(DateTime.Now, LoggingType.Error, callStack.ToString().TrimEnd('\n', '\r'), message, args);
        }

        /// <summary>
        /// The overloads taking a DateTime and a StackFrame let the caller supply both instead of
        /// the current time and its own frame; a null frame throws ArgumentNullException.
        /// </summary>
        public static void LogError(DateTime dateTime, StackFrame callStack, string message, params object[] args)
        {
            if (callStack == null)
            {
                throw new ArgumentNullException("callStack");
            }
            singleton.LogInternal(dateTime, LoggingType.Error, callStack.ToString().TrimEnd('\n', '\r'), message, args);
        }

        public static void LogWarning(string message, params object[] args)
        {
            StackFrame callStack = new StackFrame(1, true);
            singleton.LogInternal(DateTime.Now, LoggingType.Warning, callStack.ToString().TrimEnd('\n', '\r'), message, args);
        }

        public static void LogWarning(DateTime dateTime, StackFrame callStack, string message, params object[] args)
        {
            if (callStack == null)
            {
                throw new ArgumentNullException("callStack");
            }
            singleton.LogInternal(dateTime, LoggingType.Warning, callStack.ToString().TrimEnd('\n', '\r'), message, args);
        }

        public static void LogDebug(string message, params object[] args)
        {
            StackFrame callStack = new StackFrame(1, true);
            singleton.LogInternal(DateTime.Now, LoggingType.Debug, callStack.ToString().TrimEnd('\n', '\r'), message, args);
        }

        public static void LogDebug(DateTime dateTime, StackFrame callStack, string message, params object[] args)
        {
            if (callStack == null)
            {
                throw new ArgumentNullException("callStack");
            }
            singleton.LogInternal(dateTime, LoggingType.Debug, callStack.ToString().TrimEnd('\n', '\r'), message, args);
        }

        public static void LogInfo(string message, params object[] args)
        {
            StackFrame callStack = new StackFrame(1, true);
            singleton.LogInternal(DateTime.Now, LoggingType.Information, callStack.ToString().TrimEnd('\n', '\r'), message, args);
        }

        public static void LogInfo(DateTime dateTime, StackFrame callStack, string message, params object[] args)
        {
            if (callStack == null)
            {
                throw new ArgumentNullException("callStack");
            }
            singleton.LogInternal(dateTime, LoggingType.Information, callStack.ToString().TrimEnd('\n', '\r'), message, args);
        }

        #endregion

        #region MethodDispatching

        /// <summary>
        /// The message always passes through String.Format, even with no args, so literal braces
        /// must be doubled. Otherwise a FormatException is thrown here on the caller's thread
        /// before anything is queued.
        /// </summary>
        private void LogInternal(DateTime dateTime, LoggingType loggingType, string callStack, string message, params object[] args)
        {
            MethodsDispatcher.ExecuteMethod(ExecuteOnUpdateLoggingChanged, (object)new LoggingEventArgs(loggingType, callStack,
                String.Format(CultureInfo.InvariantCulture, message, args), dateTime));
        }


        /// <summary>
        /// Receives the one-element argument array that ExecuteMethod builds. An exception from a
        /// handler is caught and logged by the dispatcher loop, not by the code that logged the
        /// entry.
        /// </summary>
        private void ExecuteOnUpdateLoggingChanged(object[] parms)
        {
            LoggingEventArgs args = parms[0] as LoggingEventArgs;
            if (LoggingChanged != null)
            {
                LoggingChanged(this, args);
            }
        }

        #endregion
    }

    #endregion
}
