/*
 * Base for nodes placed on a Node-RED flow. It adds name, the z field, the canvas position and
 * output wiring to the id and type kept by RootNode. The constructor gives each node exactly one
 * output port.
 */
namespace Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed.Nodes
{
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    internal class FlowNode : RootNode
    {
        public const string NodeType = "tab";

        private string m_name;
        public string name
        {
            get => m_name;
            set => m_name = value;
        }

        private string m_z;
        public string z
        {
            get => m_z;
            set => m_z = value;
        }

        private int m_x;
        public int x
        {
            get => m_x;
            set => m_x = value;
        }

        private int m_y;
        public int y
        {
            get => m_y;
            set => m_y = value;
        }

        private List<List<string>> m_wires;
        public List<List<string>> wires
        {
            get => m_wires;
            set => m_wires = value;
        }

        public FlowNode(
            string nodeType,
            string nodeName, 
            int xPos, 
            int yPos, 
            List<string> nodeOutputWires) : base(nodeType)
        {
            m_name = nodeName;
            m_x = xPos;
            m_y = yPos;

            // The wire list is copied, so later changes to the caller's list do not affect the
            // node, and a null list throws. E.g. ["a","b"] serializes as [["a","b"]].
            m_wires = new List<List<string>>
            {
                new List<string>(nodeOutputWires) 
            };
        }
    }
}
