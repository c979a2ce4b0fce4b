/*
 * Base for all generated Node-RED nodes, holding the id, type and label fields. No constructor
 * sets id, so it stays null until assigned. The one-argument constructor sets label to empty, and
 * the parameterless one leaves all fields null.
 */
namespace Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed.Nodes
{
    internal class RootNode
    {
        private string m_id;
        public string id
        {
            get => m_id;
            set => m_id = value;
        }

        private string m_type;
        public string type
        {
            get => m_type;
            set => m_type = value;
        }

        private string m_label;
        public string label
        {
            get => m_label;
            set => m_label = value;
        }

        public RootNode(string nodeType, string nodeLabel)
        {
            m_type = nodeType;
            m_label = nodeLabel;
        }

        public RootNode(string nodeType)
        {
            m_type = nodeType;
            m_label = string.Empty;
        }

        public RootNode()
        { }
    }
}
