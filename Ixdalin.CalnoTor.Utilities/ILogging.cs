namespace Ixdalin.CalnoTor.Utilities
{
    /// <summary>
    /// Logging interface of the CalnoTor applications.
    /// </summary>
    public interface ILogging
    {
        /// <summary>Gets directory path where fatal log files are written</summary>
        string? FatalLogDirectory { get; }

        /// <summary>Gets file search pattern for fatal log files</summary>
        string? FatalLogSearchPattern { get; }

        /// <summary>Logging a debug message</summary>
        void LogDebug(string msg, params object[] args);

        /// <summary>Logging an info message</summary>
        void LogInfo(string msg, params object[] args);

        /// <summary>Logging a warning message</summary>
        void LogWarning(string msg, params object[] args);

        /// <summary>Logging an error message</summary>
        void LogError(string msg, params object[] args);

        /// <summary>Logging a fatal message</summary>
        void LogFatal(string msg, params object[] args);

        /// <summary>Sets udp host name and port to send log messages to</summary>
        void SetHostAndPort(string hostname, int port);
    }
}
