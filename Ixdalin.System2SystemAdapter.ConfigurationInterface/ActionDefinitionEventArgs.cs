/*
 * Wraps one ActionDefinition as event data. The constructor rejects null, so handlers can read the
 * ActionDefinition property without a null check.
 */
using System;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface
{

    public class ActionDefinitionEventArgs : EventArgs
    {
        private ActionDefinition m_actionDefinition;

        public ActionDefinitionEventArgs(ActionDefinition actionDefinition)
        {
            if (actionDefinition == null)
            {
                throw new ArgumentNullException("actionDefinition");
            }

            // This holds the caller's own object rather than a copy, so any change a handler makes
            // is seen by every other holder of that ActionDefinition.
            m_actionDefinition = actionDefinition;
        }

        public ActionDefinition ActionDefinition { get { return m_actionDefinition; } }
    }

}
