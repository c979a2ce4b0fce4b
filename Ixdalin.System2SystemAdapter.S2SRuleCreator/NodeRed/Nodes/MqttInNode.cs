/*
 * Defines a Node-RED MQTT subscriber node that listens on one topic through the broker config node
 * whose id is given. QoS is "2" and the data type is JSON by default.
 */
namespace Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed.Nodes
{
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    internal class MqttInNode : FlowNode
    {
        private string m_topic;
        public string topic
        {
            get => m_topic;
            set => m_topic = value;
        }

        private string m_qos = "2";
        public string qos
        {
            get => m_qos;
            set => m_qos = value;
        }

        /// <summary>
        /// The json data type hands downstream nodes a parsed object, which the generated scripts
        /// read as msg.payload.Value.
        /// </summary>
        private string m_datatype = "json";
        public string datatype
        {
            get => m_datatype;
            set => m_datatype = value;
        }

        private string m_broker;
        public string broker
        {
            get => m_broker;
            set => m_broker = value;
        }

        public MqttInNode(
            string nodeName,
            int xPos,
            int yPos,
            List<string> outputWires,
            string nodeTopic,
            string brokerId) : base("mqtt in", nodeName, xPos, yPos, outputWires)
        {
            m_topic = nodeTopic;
            m_broker = brokerId;
        }
    }
}
