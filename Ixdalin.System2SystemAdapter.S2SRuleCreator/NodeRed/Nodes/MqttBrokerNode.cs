/*
 * Describes a Node-RED MQTT broker configuration node and serializes it to JSON. It derives from
 * RootNode rather than FlowNode, so it has no position or wires, and MqttInNode and MqttOutNode
 * hold a broker id string instead. Connection details and credentials come from the constructor.
 * The keepalive, session, birth, close and will settings keep their field defaults unless set
 * afterwards.
 */
namespace Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed.Nodes
{
    using System;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    internal class MqttBrokerNode : RootNode
    {
        /// <summary>
        /// Passed to RootNode as the node's type string.
        /// </summary>
        public const string NodeType = "mqtt-broker";

        private string m_name;
        public string name
        {
            get => m_name;
            set => m_name = value;
        }

        private string m_broker;
        public string broker
        {
            get => m_broker;
            set => m_broker = value;
        }

        /// <summary>
        /// The port is kept as text and written as a JSON string, not a number.
        /// </summary>
        private string m_port;
        public string port
        {
            get => m_port;
            set => m_port = value;
        }

        /// <summary>
        /// Serialized as a nested object with user and password fields.
        /// </summary>
        private MqttBrokerCredentials m_credentials;
        public MqttBrokerCredentials credentials
        {
            get => m_credentials;
            set => m_credentials = value;
        }

        private string m_clientid;
        public string clientid
        {
            get => m_clientid;
            set => m_clientid = value;
        }

        /// <summary>
        /// Passed straight through from the constructor's buseTls flag.
        /// </summary>
        private bool m_usetls;
        public bool usetls
        {
            get => m_usetls;
            set => m_usetls = value;
        }

        private bool m_compatmode;
        public bool compatmode
        {
            get => m_compatmode;
            set => m_compatmode = value;
        }

        /// <summary>
        /// Keepalive interval in seconds, stored as text; defaults to "60".
        /// </summary>
        private string m_keepalive = "60";
        public string keepalive 
        { 
            get => m_keepalive; 
            set => m_keepalive = value; 
        }

        /// <summary>
        /// Defaults to true, so a clean session is requested on connect.
        /// </summary>
        private bool m_cleansession = true;
        public bool cleansession 
        { 
            get => m_cleansession; 
            set => m_cleansession = value; 
        }

        /// <summary>
        /// The birth, close and will settings default to an empty topic, payload and retain, with
        /// QoS "0" kept as a string.
        /// </summary>
        private string m_birthTopic = String.Empty;
        public string birthTopic
        {
            get => m_birthTopic;
            set => m_birthTopic = value;
        }

        private string m_birthQos = "0";
        public string birthQos
        {
            get => m_birthQos;
            set => m_birthQos = value;
        }

        private string m_birthPayload = String.Empty;
        public string birthPayload
        {
            get => m_birthPayload;
            set => m_birthPayload = value;
        }

        private string m_birthRetain = String.Empty;
        public string birthRetain
        {
            get => m_birthRetain;
            set => m_birthRetain = value;
        }

        private string m_closeTopic = String.Empty;
        public string closeTopic
        {
            get => m_closeTopic;
            set => m_closeTopic = value;
        }

        private string m_closeQos = "0";
        public string closeQos
        {
            get => m_closeQos;
            set => m_closeQos = value;
        }

        private string m_closePayload = String.Empty;
        public string closePayload
        {
            get => m_closePayload;
            set => m_closePayload = value;
        }

        private string m_closeRetain = String.Empty;
        public string closeRetain
        {
            get => m_closeRetain;
            set => m_closeRetain = value;
        }

        private string m_willTopic = String.Empty;
        public string willTopic
        {
            get => m_willTopic;
            set => m_willTopic = value;
        }

        private string m_willQos = "0";
        public string willQos
        {
            get => m_willQos;
            set => m_willQos = value;
        }

        private string m_willPayload = String.Empty;
        public string willPayload
        {
            get => m_willPayload;
            set => m_willPayload = value;
        }

        private string m_willRetain = String.Empty;
        public string willRetain
        {
            get => m_willRetain;
            set => m_willRetain = value;
        }

        /// <summary>
        /// Sets only the name, broker, port, TLS flag and credentials; clientid and compatmode keep
        /// their type defaults, null and false.
        /// </summary>
        public MqttBrokerNode(
            string nodeName,
            string nodeBroker,
            string nodePort,
            bool buseTls,
            string userName,
            string password) : base(NodeType)
        {
            m_name = nodeName;
            m_broker = nodeBroker;
            m_port = nodePort;
            m_usetls = buseTls;
            m_credentials = new MqttBrokerCredentials(userName, password);
        }

        /// <summary>
        /// Serializes through the declared MqttBrokerNode type. The inherited id, type and label
        /// are included along with the credentials, and the property names as declared become the
        /// JSON keys.
        /// </summary>
        public string JsonData()
        {
            return JsonSerializer.Serialize(this);
        }

        /// <summary>
        /// Holds the user name and password for the broker, and the constructor stores both as
        /// given.
        /// </summary>
        internal class MqttBrokerCredentials
        {
            private string m_user;
            public string user
            {
                get => m_user;
                set => m_user = value;
            }

            private string m_password;
            public string password
            {
                get => m_password;
                set => m_password = value;
            }
            public MqttBrokerCredentials(string user, string password) 
            {
                m_user = user;
                m_password = password;
            }
        }
    }
}
