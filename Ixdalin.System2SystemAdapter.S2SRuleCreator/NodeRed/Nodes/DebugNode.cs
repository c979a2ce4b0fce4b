/*
 * Defines a Node-RED debug node with one output port and no connections.
 */
namespace Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed.Nodes
{
    internal class DebugNode : FlowNode
    {
        public DebugNode(string nodeName, int xPos, int yPos) : base("debug", nodeName, xPos, yPos, new ()) 
        {
        }
    }

}
