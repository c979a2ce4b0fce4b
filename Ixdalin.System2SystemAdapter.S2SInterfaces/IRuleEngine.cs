/*
 * Declares a rule store that takes S2SRule objects singly or in lists to reset, add, update or
 * delete by id, returning success as bool and raising connection changes.
 */
using System;
using System.Collections.Generic;

namespace Ixdalin.System2SystemAdapter.S2SInterfaces
{
    public interface IRuleEngine
    {
        event EventHandler<RuleEngineConnectionChangedEventArgs> ConnectionChanged;

        bool Initialize();
        void Shutdown();

        bool ResetRules(IList<S2SRule> rules);

        bool AddRule(S2SRule rule);
        bool AddRules(IList<S2SRule> rules);

        bool UpdateRule(S2SRule rule);
        bool UpdateRules(List<S2SRule> rules);

        bool DeleteRule(int ruleId);
        bool DeleteRules(IList<int> rules);
    }
}
