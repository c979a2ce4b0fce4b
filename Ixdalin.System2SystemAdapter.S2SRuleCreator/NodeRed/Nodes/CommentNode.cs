/*
 * Defines a Node-RED comment node pinned at position 120,40 that carries free text in info and has
 * no connected outputs.
 */
namespace Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed.Nodes
{
    internal class CommentNode : FlowNode
    {
        /// <summary>
        /// Fixed, so every comment node lands at the same spot.
        /// </summary>
        private const int Xpos = 120;
        private const int Ypos = 40;

        private string m_info;
        public string info
        {
            get => m_info;
            set => m_info = value;
        }

        public CommentNode(
            string nodeName,
            string nodeInfo) : base("comment", nodeName, Xpos, Ypos, new())
        {
            m_info = nodeInfo;
        }
    }
}
