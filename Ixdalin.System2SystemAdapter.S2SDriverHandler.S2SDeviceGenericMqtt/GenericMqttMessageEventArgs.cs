/*
 * Carries one received value to subscribers of GenericMqttDevice, giving the device name, its
 * trimmed root topic, the sub-topic or value name, and the value as text.
 */
namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceGenericMqtt;

public class GenericMqttMessageEventArgs : EventArgs
{
    private readonly string m_name;
    private readonly string m_rootTopic;
    private readonly string m_subTopic;
    private readonly string m_message;

    public GenericMqttMessageEventArgs(string name, string rootTopic, string subTopic, string message)
    {
        m_name = name;
        m_rootTopic = rootTopic;
        m_subTopic = subTopic;
        m_message = message;
    }

    public string Name => m_name;
    public string RootTopic => m_rootTopic;
    public string SubTopic => m_subTopic;
    public string Message => m_message;
}
