/*
 * Carries one log entry, its severity level and its text, from the logger to subscribers; unlike
 * the other event payloads here, it does not derive from EventArgs.
 */
using System;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    public class BGSeriesControlPanelLoggingEventArgs
    {
        public enum BGSeriesControlPanelLoggingLevelEnum
        {
            Debug,
            Information,
            Warning,
            Error
        }

        private BGSeriesControlPanelLoggingLevelEnum m_level;
        private string m_logging;

        public BGSeriesControlPanelLoggingLevelEnum Level => m_level;

        public string Logging => m_logging;

        public BGSeriesControlPanelLoggingEventArgs(BGSeriesControlPanelLoggingLevelEnum lvl, string logging)
        {
            // Null, empty or whitespace-only text is rejected, so Logging is never blank.
            if (string.IsNullOrWhiteSpace(logging))
            {
                throw new ArgumentNullException("logging");
            }

            m_level = lvl;
            m_logging = logging;
        }
    }
}
