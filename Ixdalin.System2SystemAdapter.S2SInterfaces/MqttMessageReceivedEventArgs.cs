/*
 * Carries a received MQTT message to handlers as a list of topic elements and a payload string.
 * The constructor stores the given list reference without copying it, so later changes to that
 * list show through TopicElements.
 */
using System;
using System.Collections.Generic;

namespace Ixdalin.System2SystemAdapter.S2SInterfaces
{
    public class MqttMessageReceivedEventArgs : EventArgs
    {
        private List<string> m_topicElements;
        private string m_payload;

        public List<string> TopicElements { get { return m_topicElements; } }

        public string Payload { get { return m_payload; } }

        public MqttMessageReceivedEventArgs(List<string> topicElements,
                                            string payload)
        {
            m_topicElements = topicElements;
            m_payload = payload;
        }
    }
}
