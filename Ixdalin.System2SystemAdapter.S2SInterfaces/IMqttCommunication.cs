/*
 * Declares an MQTT client contract: a one-off connection check, an Initialize that connects with
 * credentials, a client id, subscription topics and a last-will topic and payload, publishing with
 * a retain flag, and a Shutdown. Received messages and a lost broker connection are reported
 * through events. Connection outcomes come back as one of three enum values.
 */
using System;
using System.Collections.Generic;

namespace Ixdalin.System2SystemAdapter.S2SInterfaces
{
    public enum MqttCommunicationResult { ConnectOk, Failure, AuthorizationFailure };

    public interface IMqttCommunication
    {
        const string TEST_ACTION_NAME_PREFIX = "TEST_ACTION_";
        /// <summary>
        /// Used with String.Format: an argument of 5 gives TEST_ACTION_5, so every formatted name
        /// starts with TEST_ACTION_NAME_PREFIX.
        /// </summary>
        const string TEST_ACTION_NAME_FORMAT = TEST_ACTION_NAME_PREFIX + "{0}";

        event EventHandler<MqttMessageReceivedEventArgs> OnMqttMessageReceived;
        event EventHandler<EventArgs> OnMqttBrokerConnectionLost;

        bool IsConnected { get; }
        MqttCommunicationResult CheckMosquittoConnection(string broker, int port, bool useTls,
                                                         string userName, string password);
        MqttCommunicationResult Initialize(string broker, int port, bool useTls,
                                           string userName, string password,
                                           string clientId, List<string> subscriptionTopics,
                                           string willTopic, string willPayload);
        void Shutdown();

        bool Publish(string topic, string payload, bool retain);
    }
}
