/*
 * Carries a rule engine's new connection state to handlers as one read-only bool set in the
 * constructor.
 */
using System;

namespace Ixdalin.System2SystemAdapter.S2SInterfaces
{
    public class RuleEngineConnectionChangedEventArgs : EventArgs
    {
        private readonly bool m_bConnected;

        public bool Connected { get { return m_bConnected; } }

        public RuleEngineConnectionChangedEventArgs(bool bConnected)
        {
            m_bConnected = bConnected;
        }
    }
}
