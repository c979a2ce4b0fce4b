/*
 * Builds a Node-RED change node whose rules each delete one flow-context property, one rule per
 * name in the constructor's list, in list order.
 */
namespace Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed.Nodes
{
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    internal class ChangeNode : FlowNode
    {
        public List<ChangeNodeRules> rules { get; set; }

        public ChangeNode(
            string nodeName, 
            int Xpos, 
            int Ypos, 
            List<string> dataToDelete) : base("change", nodeName, Xpos, Ypos, new())
        {
            // A null list throws when enumerated, and an empty one gives a node with no rules.
            var ruleList = new List<ChangeNodeRules>();
            foreach (var itemInList in dataToDelete)
            {
                ruleList.Add(new ChangeNodeRules { t = "delete", p = itemInList, pt = "flow" });
            }

            rules = ruleList;
        }

        internal class ChangeNodeRules
        {
            public string t { get; set; }
            public string p { get; set; }
            public string pt { get; set; }
        }
    }
}
