/*
 * Defines a Node-RED MQTT publisher node bound to a broker config node id, with QoS "0", retain
 * "false" and no outgoing wires.
 */
namespace Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed.Nodes
{
    using System.Text.Json.Serialization;

    internal class MqttOutNode : FlowNode
    {
        private string m_topic;
        public string topic
        {
            get => m_topic;
            set => m_topic = value;
        }

        private string m_qos = "0";
        public string qos 
        { 
            get => m_qos; 
            set => m_qos = value; 
        }

        private string m_retain = "false";
        public string retain
        {
            get => m_retain; 
            set => m_retain = value; 
        }

        private string m_broker;
        public string broker 
        { 
            get => m_broker; 
            set => m_broker = value; 
        }

        /// <summary>
        /// No topic is set, so it stays null, while the messages sent by EvaluateAllFunctionNode
        /// carry their own topic field.
        /// </summary>
        public MqttOutNode(
            string nodeName,
            int xPos,
            int yPos,
            string brokerId) : base("mqtt out", nodeName, xPos, yPos, new())
        {
            m_broker = brokerId;
        }
    }
}
