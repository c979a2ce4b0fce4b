/*
 * Turns MQTT messages from a GenericMqttDriver into typed events for one device whose topics lie
 * under a root topic. Initialize subscribes to the driver's received-message event, and Shutdown
 * removes that subscription. Each message is first checked against the list of payloads this
 * device published, so its own echoes are dropped. The root prefix is then stripped from other
 * matching topics. A payload that MqttPayloadParser recognises as structured raises the Sub*
 * events per value, and any other payload raises one Boolean, Float or String event. New or
 * changed topic layouts are recorded under the lock and announced afterwards through
 * GenericMqttLayoutChanged.
 */
using System.Globalization;
using Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceGenericMqtt.PayloadParser;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceGenericMqtt;

/// <summary>
///     Implementation of the MQTT protocol and p2p functionality. Device is based on a generic MQTT client implementation.
///     The Device is designed to work with an MQTT broker.
/// </summary>
internal class GenericMqttDevice
{
    /// <summary>
    ///     Separator of the topic elements
    /// </summary>
    private const char MQTT_TOPIC_SEPARATOR = '/';

    private readonly string m_name;
    private readonly string m_rootTopic;
    private readonly GenericMqttDriver m_mqttClient;

    private readonly object m_locker = new ();
    /// <summary>
    /// Maps each sub-topic (root prefix removed) to its parsed layout, or to null for topics that
    /// carry a plain value; guarded by m_locker.
    /// </summary>
    private readonly Dictionary<string, Dictionary<MqttPayloadValueType, List<string>>> m_topicOptions = new();
    /// <summary>
    /// One entry per PublishMessage call, removed again when a matching topic and payload arrives
    /// back from the broker; guarded by m_locker.
    /// </summary>
    private readonly List<PublishedMessage> m_publishedMessages = new ();


    /// <summary>
    ///     Initializes a new instance of the Device class
    /// </summary>
    public GenericMqttDevice(string name, GenericMqttDriver mqttClient, string rootTopic)
    {
        m_name = name ?? throw new ArgumentNullException(nameof(name));
        m_mqttClient = mqttClient ?? throw new ArgumentNullException(nameof(mqttClient));
        m_rootTopic = rootTopic ?? throw new ArgumentNullException(nameof(rootTopic));
        // Both ends are trimmed so joining and prefix checks work without slashes, e.g.
        // "/plant/a/" becomes "plant/a".
        m_rootTopic = m_rootTopic.Trim('/');
    }

    /// <summary>
    ///     Event is fired when the layout of the topics changes
    /// </summary>
    public event EventHandler<GenericMqttLayoutChangedEventArgs>? GenericMqttLayoutChanged;

    public event EventHandler<GenericMqttMessageEventArgs>? BooleanMessageReceived;
    public event EventHandler<GenericMqttMessageEventArgs>? StringMessageReceived;
    public event EventHandler<GenericMqttMessageEventArgs>? FloatMessageReceived;
    public event EventHandler<GenericMqttMessageEventArgs>? SubBooleanMessageReceived;
    public event EventHandler<GenericMqttMessageEventArgs>? SubStringMessageReceived;
    public event EventHandler<GenericMqttMessageEventArgs>? SubFloatMessageReceived;

    public string Name => m_name;

    public string RootTopic => m_rootTopic;

    /// <summary>
    /// Returns a copy of the outer dictionary only; the inner layout dictionaries and lists are
    /// still the ones held by this device.
    /// </summary>
    public Dictionary<string, Dictionary<MqttPayloadValueType, List<string>>> TopicEvents { get { lock (m_locker) { return new(m_topicOptions); } } }

    /// <summary>
    ///     Initiation of the device, mqtt client event connect...
    /// </summary>
    public void Initialize()
    {
        // Each call adds another subscription, so calling this twice without Shutdown would handle
        // every message twice.
        m_mqttClient.GenericMqttMessageReceived += OnGenericMqttMessageArrived;
    }

    /// <summary>
    ///     Shutdown of the device, mqtt client event disconnect...
    /// </summary>
    public void Shutdown()
    {
        m_mqttClient.GenericMqttMessageReceived -= OnGenericMqttMessageArrived;
    }

    /// <summary>
    ///     Publishing a message with generic MQTT client
    /// </summary>
    public void PublishMessage(string subTopic, string message, bool retained)
    {
        string topic = m_rootTopic;

        if (!string.IsNullOrEmpty(subTopic))
        {
            // The sub-topic is trimmed and joined with one slash, e.g. root "plant" and sub-topic
            // "/x/y/" give "plant/x/y".
            topic += '/' + subTopic.Trim('/');
        }

        string payload = message ?? string.Empty;

        m_mqttClient.PublishMessage(topic, payload, retained);

        lock (m_locker)
        {
            // Recorded with the final topic and payload so that OnGenericMqttMessageArrived can
            // recognise the broker's echo of this publication.
            m_publishedMessages.Add(new PublishedMessage(topic, payload));
        }
    }

    /// <summary>
    ///     Event handling for message arrived
    /// </summary>
    private void OnGenericMqttMessageArrived(object? sender, GenericMqttMessageReceivedEventArgs e)
    {
        if (e == null)
        {
            throw new ArgumentNullException(nameof(e));
        }

        if (e.TopicElements == null)
        {
            throw new ArgumentNullException(nameof(e));
        }

        var layoutChanged = false;
        // Topic elements are rejoined with '/', e.g. ["plant","x"] gives "plant/x", for comparing
        // with recorded publications and the root topic.
        string topic = string.Join(MQTT_TOPIC_SEPARATOR, e.TopicElements);

        var isOwnPublication = false;

        lock (m_locker)
        {
            PublishedMessage? foundMessage = null;
            // The loop keeps the last match and only that one entry is removed, so two identical
            // publications are matched by two separate echoes.
            foreach (PublishedMessage message in m_publishedMessages)
            {
                if (string.Equals(topic, message.Topic, StringComparison.Ordinal) &&
                    string.Equals(e.Payload, message.Payload, StringComparison.Ordinal))
                {
                    foundMessage = message;
                }
            }

            if (foundMessage != null)
            {
                m_publishedMessages.Remove(foundMessage);
                isOwnPublication = true;
            }
        }

        // ignore message published by the client itself
        if (!isOwnPublication)
        {
            // The topic must extend past the root and continue with '/' after it: with root
            // "plant", "plant/x" is accepted but "plantB/x" is not, since character 5 is 'B'. An
            // empty root accepts any non-empty topic.
            if ((topic.Length > m_rootTopic.Length) && topic.StartsWith(m_rootTopic, StringComparison.InvariantCulture) &&
                ((m_rootTopic.Length == 0) || (topic[m_rootTopic.Length] == MQTT_TOPIC_SEPARATOR)))
            {
                // remove rootTopic from topic
                string subTopic = topic[m_rootTopic.Length..].Trim('/');

                // A non-null result means the payload was parsed as a structured object; null
                // means it is handled as a single value.
                MqttPayloadDescription? description = MqttPayloadParser.Parse(subTopic, e.Payload);
                if (description != null)
                {
                    // payload is a structured object

                    Dictionary<MqttPayloadValueType, List<string>> topicLayout = description.Layout;

                    lock (m_locker)
                    {
                        if (!m_topicOptions.ContainsKey(subTopic))
                        {
                            m_topicOptions.Add(subTopic, topicLayout);
                            layoutChanged = true;
                        }
                        else
                        {
                            // A known topic's layout is only replaced, and the change only
                            // reported, when the new layout differs from the stored one.
                            if (!MqttPayloadDescription.LayoutsEqual(m_topicOptions[subTopic], topicLayout))
                            {
                                m_topicOptions[subTopic] = topicLayout;
                                layoutChanged = true;
                            }
                        }
                    }

                    // direct layout elements
                    foreach (Tuple<string, Tuple<string, MqttPayloadValueType>> entry in description.Values)
                    {
                        // Item1 names the value and Item2.Item1 holds its text; types other than
                        // these three raise no event.
                        switch (entry.Item2.Item2)
                        {
                            case MqttPayloadValueType.Boolean:
                                SubBooleanMessageReceived?.Invoke(this, new GenericMqttMessageEventArgs(m_name, m_rootTopic, entry.Item1, entry.Item2.Item1));
                                break;
                            case MqttPayloadValueType.Number:
                                SubFloatMessageReceived?.Invoke(this, new GenericMqttMessageEventArgs(m_name, m_rootTopic, entry.Item1, entry.Item2.Item1));
                                break;
                            case MqttPayloadValueType.String:
                                SubStringMessageReceived?.Invoke(this, new GenericMqttMessageEventArgs(m_name, m_rootTopic, entry.Item1, entry.Item2.Item1));
                                break;
                        }
                    }
                }
                else
                {
                    // payload is a regular value

                    // the following can be set only if not set yet to achieve displaying the correct data type at first
                    // changing the dataType later would cause problems
                    lock (m_locker)
                    {
                        if (!m_topicOptions.ContainsKey(subTopic))
                        {
                            // Null marks a plain-value topic; an existing entry is left unchanged.
                            m_topicOptions.Add(subTopic, null!);
                            layoutChanged = true;
                        }
                    }

                    // Boolean is tried first and reported as "True" or "False". Then a float is
                    // parsed with invariant culture, so "3.50" is reported as "3.5", while "1,5"
                    // does not parse and falls through to the string event unchanged.
                    if (bool.TryParse(e.Payload, out bool booleanResult))
                    {
                        BooleanMessageReceived?.Invoke(this, new GenericMqttMessageEventArgs(m_name, m_rootTopic, subTopic, booleanResult.ToString()));
                    }
                    else if (float.TryParse(e.Payload, NumberStyles.Float, CultureInfo.InvariantCulture, out float floatResult))
                    {
                        FloatMessageReceived?.Invoke(this, new GenericMqttMessageEventArgs(m_name, m_rootTopic, subTopic, floatResult.ToString(CultureInfo.InvariantCulture)));
                    }
                    else
                    {
                        StringMessageReceived?.Invoke(this, new GenericMqttMessageEventArgs(m_name, m_rootTopic, subTopic, e.Payload));
                    }
                }
            }

            // Raised after the value events and outside the lock, also for echoes that arrive
            // while a layout change is pending from this call.
            if (layoutChanged)
            {
                GenericMqttLayoutChanged?.Invoke(this, new GenericMqttLayoutChangedEventArgs(m_name));
            }
        }
    }

    /// <summary>
    ///     Represents a message published.
    /// </summary>
    private class PublishedMessage
    {
        public PublishedMessage(string topic, string payload)
        {
            Topic = topic;
            Payload = payload;
        }

        public string Topic { get; }

        public string Payload { get; }
    }
}
