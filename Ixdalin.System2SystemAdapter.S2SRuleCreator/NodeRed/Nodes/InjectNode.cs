namespace Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed.Nodes
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    internal class InjectNode : FlowNode
    {
        private string m_payloadType;
        public string payloadType
        {
            get => m_payloadType;
            set => m_payloadType = value;
        }

        private string m_repeat;
        public string repeat
        {
            get => m_repeat;
            set => m_repeat = value;
        }

        private bool m_once;
        public bool once
        {
            get => m_once;
            set => m_once = value;
        }

        private float m_onceDelay;
        public float onceDelay
        {
            get => m_onceDelay;
            set => m_onceDelay = value;
        }

        private string m_crontab;
        public string crontab
        {
            get => m_crontab;
            set => m_crontab = value;
        }

        /// <summary>
        /// This constructor triggers the injection node once, shortly after start-up
        /// </summary>
        /// <param name="nodeName">Node name</param>
        /// <param name="xPos">X position on flow chart</param>
        /// <param name="yPos">Y position on flow chart</param>
        /// <param name="outputWires">List of nodes that operate on this node</param>
        public InjectNode(
            string nodeName,
            int xPos,
            int yPos,
            List<string> outputWires) : base("inject", nodeName, xPos, yPos, outputWires)
        {
            // Fires once, 0.1 seconds after start, with a timestamp payload, and never repeats.
            m_payloadType = "date";
            m_once = true;
            m_repeat = string.Empty;
            m_onceDelay = 0.1f;
        }

        /// <summary>
        /// This constructor starts the injection node at the specified time
        /// </summary>
        /// <param name="nodeName">Node name</param>
        /// <param name="xPos">X position on flow chart</param>
        /// <param name="yPos">Y position on flow chart</param>
        /// <param name="hr">Hours to start the node</param>
        /// <param name="min">Minutes to start the node</param>
        /// <param name="outputWires">List of nodes that operate on this node</param>
        public InjectNode(
            string nodeName,
            int xPos,
            int yPos,
            int hr,
            int min,
            List<string> outputWires) : base("inject", nodeName, xPos, yPos, outputWires)
        {
            m_payloadType = "date";
            m_once = false;
            m_repeat = string.Empty;
            // Cron fields are minute, then hour. For example, hr 7 and min 5 give "05 07 * * *",
            // which fires daily at 07:05.
            m_crontab = String.Format(CultureInfo.InvariantCulture, "{0:D2} {1:D2} * * *", min, hr);
            // Has no effect here because once is false.
            m_onceDelay = 0.1f;
        }
    }
}
