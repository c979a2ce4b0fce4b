namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceGenericMqtt;

/// <summary>
/// Immutable: the device name is fixed at construction and never changes.
/// </summary>
public class GenericMqttLayoutChangedEventArgs : EventArgs
{
    private readonly string m_name;

    public GenericMqttLayoutChangedEventArgs(string name)
    {
        m_name = name;
    }

    /// <summary>
    ///     Contains the name of the device that caused the event
    /// </summary>
    public string Name => m_name;
}
