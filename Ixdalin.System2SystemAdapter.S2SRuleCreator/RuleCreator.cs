/*
 * Exposes the rule-engine interface by passing each call to one NodeRedRuleCreator built from the
 * constructor arguments. Rule operations become flow operations of the same kind, and their
 * results are returned unchanged. Initialize attaches a handler to the inner connection event and
 * then starts the inner creator. Shutdown detaches that handler and stops the inner creator, which
 * lets Initialize run again. Connection changes from the inner creator are re-raised from this
 * object, and Dispose releases the inner creator.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;


using Ixdalin.Omneo.Helpers;
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.System2SystemAdapter.S2SInterfaces;
using Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed;

namespace Ixdalin.System2SystemAdapter.S2SRuleCreator
{
    /// <summary>
    /// This is an adapter to the Node-Red framework.
    /// 
    /// It implements rule creation actions that are specific to the Node-Red framework.
    ///
    /// </summary>
    public class RuleCreator : BaseClass, IRuleEngine
    {
        #region Fields

        /// <summary>
        /// Set only after the inner Initialize succeeds, and cleared again by Shutdown.
        /// </summary>
        private bool m_bInitialized = false;

        private NodeRedRuleCreator m_nrRuleCreator;

        #endregion

        #region Constructor

        //--------------------------------------------------------------------------------------------------
        public RuleCreator(ILogging logger, INodeRedCommunication nodeRedCommunication, IMqttCommunication mqttCommunication, string nodeRedUser, string nodeRedPassword, string mqttServer, int mqttPort, bool mqttUseTls, string mqttUser)
        //--------------------------------------------------------------------------------------------------
        {
            // All connection and credential settings go to the inner creator; this class keeps
            // none of them itself.
            m_nrRuleCreator = new NodeRedRuleCreator(logger, nodeRedCommunication, mqttCommunication, nodeRedUser, nodeRedPassword, mqttServer, mqttPort, mqttUseTls, mqttUser);
        }

        #endregion

        #region Events

        //================================================================================================

        public event EventHandler<RuleEngineConnectionChangedEventArgs> ConnectionChanged;

        //================================================================================================

        #endregion

        #region IS2SRuleCreator members

        //==================================================================================================
        public bool Initialize()
        //--------------------------------------------------------------------------------------------------
        {
            // Returns true only for the call that performs initialization; a call made while
            // already initialized returns false.
            bool okay = false;
            if (!m_bInitialized)
            {
                // Subscribes before starting the inner creator, so a connection change raised
                // during its Initialize is already forwarded.
                m_nrRuleCreator.ConnectionChanged += OnRuleCreatorConnectionChanged;
                if(m_nrRuleCreator.Initialize())
                {
                    m_bInitialized = true;
                    okay = true;
                }
            }

            return okay;
        }

        //==================================================================================================
        public void Shutdown()
        //--------------------------------------------------------------------------------------------------
        {
            // Cleared first so that a later Initialize call sets everything up again.
            m_bInitialized = false;
            // The null check covers a call made after Dispose, which clears m_nrRuleCreator.
            if (m_nrRuleCreator != null)
            {
                m_nrRuleCreator.ConnectionChanged -= OnRuleCreatorConnectionChanged;
                m_nrRuleCreator.Shutdown();
            }
        }

        //==================================================================================================
        public bool ResetRules(IList<S2SRule> rules)
        //--------------------------------------------------------------------------------------------------
        {
            // The list is passed through unchanged, and the returned bool is the inner creator's
            // own result.
            return m_nrRuleCreator.ResetRules(rules);
        }

        //==================================================================================================
        public bool AddRule(S2SRule rule)
        //--------------------------------------------------------------------------------------------------
        {
            // Each rule method calls the flow method of the same kind on the inner creator and
            // returns its success flag as is.
            return m_nrRuleCreator.AddFlow(rule);
        }

        //==================================================================================================
        public bool AddRules(IList<S2SRule> rules)
        //--------------------------------------------------------------------------------------------------
        {
            return m_nrRuleCreator.AddFlows(rules);
        }


        //==================================================================================================
        public bool UpdateRule(S2SRule rule)
        //--------------------------------------------------------------------------------------------------
        { 
            return m_nrRuleCreator.UpdateFlow(rule);
        }

        //==================================================================================================
        public bool UpdateRules(List<S2SRule> rules)
        //--------------------------------------------------------------------------------------------------
        {
            return m_nrRuleCreator.UpdateFlows(rules);
        }

        //==================================================================================================
        public bool DeleteRule(int ruleId)
        //--------------------------------------------------------------------------------------------------
        {
            // Rules are deleted by their integer id, not by an S2SRule object.
            return m_nrRuleCreator.DeleteFlow(ruleId);
        }

        //==================================================================================================
        public bool DeleteRules(IList<int> rules)
        //--------------------------------------------------------------------------------------------------
        {
            return m_nrRuleCreator.DeleteFlows(rules);
        }
        #endregion

        #region Private methods

        //==================================================================================================
        private void OnRuleCreatorConnectionChanged(object sender, RuleEngineConnectionChangedEventArgs e)
        //--------------------------------------------------------------------------------------------------
        {
            // Re-raises the event with this object as sender, so subscribers see the RuleCreator
            // instead of the inner creator; nothing happens when there are no subscribers.
            ConnectionChanged?.Invoke(this, e);
        }

        #endregion

        //==================================================================================================
        protected override void Dispose(bool disposing)
        //--------------------------------------------------------------------------------------------------
        {
            // Releases the inner creator and clears the reference, so a later Shutdown skips it
            // through its null check.
            if (disposing)
            {
                if (m_nrRuleCreator != null)
                {
                    m_nrRuleCreator.Dispose();
                    m_nrRuleCreator = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
