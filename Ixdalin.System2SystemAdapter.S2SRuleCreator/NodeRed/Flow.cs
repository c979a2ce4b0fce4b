/*
 * Builds one Node-RED flow tab in memory and reads flow data back from Node-RED JSON. A Flow
 * derives a 64-bit id from its index. Each AddNode call hands out the next id in sequence and
 * stamps the node with that id and with the flow's id, so nodes get numbered only when added
 * through AddNode. GetJsonData and GetDataNodes turn the flow into JSON or into a flat list for
 * serialization. The static GetFlows and GetMqttBrokers parse a JSON array of nodes and pick out
 * the tab entries or the MQTT broker ids.
 */
using System;
using System.Collections.Generic;

using System.Text.Json;


using Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed.Nodes;

namespace Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed
{
    internal class Flow
    {
        /// <summary>
        /// CreateNodeId ORs this value into the low bits of each flow id, and node ids are counted
        /// upward from the result.
        /// </summary>
        private const UInt64 S2SFlowId = 0xFAF000;

        public string id { get; set; }
        public string label { get; set; }

        /// <summary>
        /// Nodes are held as object so the serializer writes each one by its runtime type; the
        /// nodes property copies to and from this list instead of exposing it.
        /// </summary>
        private List<object> m_flowNodes = new List<object>();

        public object[] nodes
        {
            get
            {
                return m_flowNodes.ToArray();
            }

            set
            {
                m_flowNodes = new List<object>(value);
            }
        }

        /// <summary>
        /// Last id handed out; it starts equal to the flow id, so the first added node gets the
        /// flow id plus one.
        /// </summary>
        private NodeId m_lastNodeId;

        private NodeId m_flowId;

        public Flow(int flowIndex, string flowLabel)
        {
            m_flowId = CreateNodeId(flowIndex);

            id = m_flowId.ToString();
            label = flowLabel;
            
            m_lastNodeId = m_flowId;
        }

        public NodeId AddNode(FlowNode node)
        {
            // generate id
            NodeId nextNodeId = GetNextNodeId();

            node.id = nextNodeId.ToString();
            // z carries the id of the flow tab the node belongs to, as Node-RED's flow format
            // expects.
            node.z = m_flowId.ToString();

            // add node to flow
            m_flowNodes.Add(node);

            return nextNodeId;
        }

        private NodeId GetNextNodeId()
        {
            // Advances the counter, then returns a separate NodeId with the same value, so the
            // caller never holds the instance stored in m_lastNodeId.
            m_lastNodeId = new NodeId(m_lastNodeId.Id + 1);

            return new NodeId(m_lastNodeId.Id);
        }

        private static NodeId CreateNodeId(int id)
        {
            // Example: index 2 gives (2 << 32) | 0xFAF000 = 0x200FAF000, and the nodes of that
            // flow then get 0x200FAF001, 0x200FAF002 and so on.
            return new NodeId((((UInt64)id) << 32) | S2SFlowId);
        }

        //==================================================================================================
        public string GetJsonData()
        //--------------------------------------------------------------------------------------------------
        {
            // Writes the public id, label and nodes properties; the private fields are not
            // serialized.
            return JsonSerializer.Serialize(this);
        }

        // Use for Flows add operation
        //==================================================================================================
        public List<object> GetDataNodes()
        //--------------------------------------------------------------------------------------------------
        {
            // The tab record comes first and the nodes follow, giving the flat array form in which
            // a flow and its nodes are listed together.
            List<object> flows = new List<object>() { new FlowSerializeHelper() { type = "tab", id = m_flowId.ToString(), label = label } };

            flows.AddRange(nodes);

            return flows;
        }

        //==================================================================================================
        public static Dictionary<string, string> GetFlows(string jsonData)
        //--------------------------------------------------------------------------------------------------
        {
            Dictionary<string, string> flows = new Dictionary<string, string>();

            List<RootNode> flowNodes = new List<RootNode>();

            if (!string.IsNullOrEmpty(jsonData))
            {
                try
                {
                    // Empty or unparseable input leaves the list empty, so the caller gets an
                    // empty dictionary instead of an exception.
                    flowNodes = JsonSerializer.Deserialize<List<RootNode>>(jsonData);
                }
                catch (JsonException) { }
                catch (ArgumentException) { }
                catch (InvalidOperationException) { }
            }

            foreach (RootNode n in flowNodes)
            {
                if (n != null)
                {
                    if (n.type == "tab")
                    {
                        // Maps tab id to label; a repeated id keeps the label of its last
                        // occurrence.
                        flows[n.id] = n.label;
                    }
                }
            }

            return flows;
        }

        //==================================================================================================
        public static List<string> GetMqttBrokers(string jsonData)
        //--------------------------------------------------------------------------------------------------
        {
            List<string> flows = new List<string>();

            List<RootNode> nodes = null;

            if (!string.IsNullOrEmpty(jsonData))
            {
                try
                {
                    // Invalid JSON or a null result leaves nodes null, which yields an empty list;
                    // otherwise broker ids with non-blank values are returned in input order.
                    nodes = JsonSerializer.Deserialize<List<RootNode>>(jsonData);
                }
                catch (JsonException) { }
                catch (ArgumentException) { }
                catch (InvalidOperationException) { }
            }

            if (nodes != null)
            {
                foreach (RootNode n in nodes)
                {
                    if (n != null)
                    {
                        if (n.type == "mqtt-broker" && !string.IsNullOrWhiteSpace(n.id))
                        {
                            flows.Add(n.id);
                        }
                    }
                }
            }

            return flows;
        }

        /// <summary>
        /// Gives the tab record a type field without adding one to Flow itself.
        /// </summary>
        private class FlowSerializeHelper
        {
            public string type { get; set; }
            public string id { get; set; }
            public string label { get; set; }
        }
    }
}
