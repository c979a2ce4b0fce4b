/*
 * Wraps one SystemDefinition as event data. The constructor throws ArgumentNullException on null,
 * so the SystemDefinition property is never null and refers to the caller's own instance.
 */
using System;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface
{

    public class SystemDefinitionEventArgs : EventArgs
    {
        private SystemDefinition m_systemDefinition;

        public SystemDefinitionEventArgs(SystemDefinition systemDefinition)
        {
            if (systemDefinition == null) {
                throw new ArgumentNullException("systemDefinition");
            }

            m_systemDefinition = systemDefinition;
        }

        public SystemDefinition SystemDefinition { get { return m_systemDefinition; } }
    }

}
