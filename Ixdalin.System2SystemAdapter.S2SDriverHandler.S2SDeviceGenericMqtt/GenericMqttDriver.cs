using Ixdalin.CalnoTor.Utilities;
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceGenericMqtt;

internal class GenericMqttDriver : MqttClient
{
    /// <summary>
    ///     Initializes a new instance of the DriveMqttClient class
    /// </summary>
    public GenericMqttDriver()
        : base("Ixdalin.S2SAdapter.GenericMqttDevice")
    {
    }

    /// <summary>
    ///     Event is only fired with each publish from the server, other topics will be filtered.
    /// </summary>
    public event EventHandler<GenericMqttMessageReceivedEventArgs>? GenericMqttMessageReceived;

    /// <summary>
    ///     Publishing a message with the generic MQTT support
    /// </summary>
    public void PublishMessage(string topic, string message, bool retained)
    {
        // Arguments are packed in the order topic, message, retained; ExePublish receives them in
        // this same order.
        MethodsDispatcher.ExecuteMethod(ExePublish, new object[] { topic, message, retained });
    }

    /// <summary>
    ///     This method fires the event that we show a publish message
    /// </summary>
    protected override void ExeHandlePublishArrived(object[] parms)
    {
        if (parms == null)
        {
            throw new ArgumentNullException(nameof(parms));
        }

        // Exactly two elements are expected: the topic parts first, then the payload.
        if (2 != parms.Length)
        {
            throw new ArgumentException("parms length must be 2", nameof(parms));
        }

        // A missing or empty topic array is dropped quietly rather than thrown, so no event is
        // raised for it.
        if (parms[0] is not string[] topics || (0 == topics.Length))
        {
            return;
        }

        // Topics are copied into a new list, so handlers never share the caller's array.
        GenericMqttMessageReceived?.Invoke(this, new GenericMqttMessageReceivedEventArgs(new List<string>(topics), (parms[1] as string)!));
    }
}
