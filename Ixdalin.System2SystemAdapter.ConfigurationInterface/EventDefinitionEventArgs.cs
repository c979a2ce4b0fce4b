/*
 * Wraps one EventDefinition as event data. Null is rejected at construction, and the stored
 * reference is the caller's object, so all handlers see and share the same instance.
 */
using System;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface
{

    public class EventDefinitionEventArgs : EventArgs
    {
        private EventDefinition m_eventDefinition;

        public EventDefinitionEventArgs(EventDefinition eventDefinition)
        {
            if (eventDefinition == null) {
                throw new ArgumentNullException("eventDefinition");
            }

            m_eventDefinition = eventDefinition;
        }

        public EventDefinition EventDefinition { get { return m_eventDefinition; } }
    }

}
