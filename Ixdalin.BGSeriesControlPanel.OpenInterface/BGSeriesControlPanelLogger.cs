/*
 * Formats log messages with the invariant culture and raises them through the LoggingChanged event
 * at one of four levels. Nothing is produced unless a handler is subscribed. The four methods
 * differ only in the level they pass.
 */
using System;
using System.Globalization;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    internal class BGSeriesControlPanelLogger
    {
        public event EventHandler<BGSeriesControlPanelLoggingEventArgs> LoggingChanged;

        public void LogDebug(string message, params object[] args)
        {
            // The sender is always null. Formatting runs only when a handler is attached; a null
            // message or too few args makes string.Format throw, and a blank formatted result
            // makes the event args constructor throw.
            LoggingChanged?.Invoke(null, new BGSeriesControlPanelLoggingEventArgs(BGSeriesControlPanelLoggingEventArgs.BGSeriesControlPanelLoggingLevelEnum.Debug, string.Format(CultureInfo.InvariantCulture, message, args)));
        }

        public void LogInfo(string message, params object[] args)
        {
            LoggingChanged?.Invoke(null, new BGSeriesControlPanelLoggingEventArgs(BGSeriesControlPanelLoggingEventArgs.BGSeriesControlPanelLoggingLevelEnum.Information, string.Format(CultureInfo.InvariantCulture, message, args)));
        }

        public void LogWarning(string message, params object[] args)
        {
            LoggingChanged?.Invoke(null, new BGSeriesControlPanelLoggingEventArgs(BGSeriesControlPanelLoggingEventArgs.BGSeriesControlPanelLoggingLevelEnum.Warning, string.Format(CultureInfo.InvariantCulture, message, args)));
        }

        public void LogError(string message, params object[] args)
        {
            LoggingChanged?.Invoke(null, new BGSeriesControlPanelLoggingEventArgs(BGSeriesControlPanelLoggingEventArgs.BGSeriesControlPanelLoggingLevelEnum.Error, string.Format(CultureInfo.InvariantCulture, message, args)));
        }
    }
}
