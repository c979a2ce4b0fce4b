/*
 * Base for Node-RED function nodes. func holds the script run per message, initialize holds the
 * code run on start, and the two constants name the flow-context keys that those scripts share.
 */
using System.Collections.Generic;

namespace Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed.Nodes
{
    internal class FunctionNode : FlowNode
    {
        public const string StatesDataStructure = "EventStatesDataStructure";
        public const string ActionIsStarted = "ActionHasBeenStarted";

        private string m_initialize;
        public string initialize
        {
            get => m_initialize;
            set => m_initialize = value;
        }

        private string m_func;
        public string func
        {
            get => m_func;
            set => m_func = value;
        }

        /// <summary>
        /// Protected, so instances come only from derived classes.
        /// </summary>
        protected FunctionNode(
            string nodeName,
            int xPos,
            int yPos,
            List<string> outputWires) : base("function", nodeName, xPos, yPos, outputWires) 
        {
        }
    }
}
