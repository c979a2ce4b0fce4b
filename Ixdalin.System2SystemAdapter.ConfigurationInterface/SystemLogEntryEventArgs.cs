/*
 * Wraps one SystemLogEntry as event data. Construction fails with ArgumentNullException on null,
 * so handlers always receive an entry, shared by reference with whoever created it.
 */
using System;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface
{
    public class SystemLogEntryEventArgs : EventArgs
    {
        private SystemLogEntry m_systemLogEntry;

        public SystemLogEntryEventArgs(SystemLogEntry systemLogEntry)
        {
            if (systemLogEntry == null)
            {
                throw new ArgumentNullException("systemLogEntry");
            }

            m_systemLogEntry = systemLogEntry;
        }

        public SystemLogEntry SystemLogEntry { get { return m_systemLogEntry; } }
    }
}
