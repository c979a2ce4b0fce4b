namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceGenericMqtt;

public class GenericMqttMessageReceivedEventArgs : EventArgs
{
    /// <summary>
    /// Kept as passed, not copied, so whoever holds the list can still change what the read-only
    /// view shows.
    /// </summary>
    private readonly List<string> m_topicElements;
    private readonly string m_payload;

    public GenericMqttMessageReceivedEventArgs(List<string> topicElements, string payload)
    {
        m_topicElements = topicElements;
        m_payload = payload;
    }

    /// <summary>
    ///     Contains the topic(s) that have been affected
    /// </summary>
    public IReadOnlyCollection<string> TopicElements => m_topicElements;

    /// <summary>
    ///     Contains the payload of the message of the topic
    /// </summary>
    public string Payload => m_payload;
}
