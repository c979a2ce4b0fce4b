/*
 * Keeps every log call in memory as a line of level and text, so tests can search for messages the
 * code under test wrote.
 */
using Ixdalin.CalnoTor.Utilities;

namespace Program.Tests.S2SCore;

/// <summary>
/// Collects what the code under test logs, for tests that need an ILogging.
/// </summary>
public sealed class TestLogger : ILogging
{
    public List<string> Lines { get; } = new List<string>();

    /// <summary>
    /// Fatal log lookups point at the system temp folder.
    /// </summary>
    public string? FatalLogDirectory => Path.GetTempPath();

    public string? FatalLogSearchPattern => "LGFATAL_*.txt";

    public void LogDebug(string msg, params object[] args) => Add("DEBUG", msg, args);

    public void LogInfo(string msg, params object[] args) => Add("INFO", msg, args);

    public void LogWarning(string msg, params object[] args) => Add("WARN", msg, args);

    public void LogError(string msg, params object[] args) => Add("ERROR", msg, args);

    public void LogFatal(string msg, params object[] args) => Add("FATAL", msg, args);

    public void SetHostAndPort(string hostname, int port)
    {
    }

    private void Add(string level, string msg, object[] args)
    {
        lock (Lines)
        {
            // Formats only when arguments are given, so a message with braces but no arguments is
            // kept as is; with args "x", "got {0}" logged as info becomes "INFO got x".
            Lines.Add(level + " " + (args != null && args.Length > 0 ? string.Format(msg, args) : msg));
        }
    }
}
