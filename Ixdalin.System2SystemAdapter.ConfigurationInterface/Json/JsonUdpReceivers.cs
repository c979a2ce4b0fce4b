namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;

/// <summary>
/// A serializable entity used to transfer this kind of data via Webservice.
/// </summary>
public class JsonUdpReceiver
{
    /// <summary>
    /// Null by default. A receiver built without a hostname serializes it as null.
    /// </summary>
    private string m_hostname = null;

    /// <summary>
    /// A serializable property of type <see cref="string"/>.
    /// This property is json serializable.
    /// </summary>
    public string Hostname
    {
        get { return m_hostname; }
        set { m_hostname = value; }
    }

    /// <summary>
    /// A payload without Port yields 0, which is not a valid UDP port; valid ports run from 1 to
    /// 65535. No range check is made.
    /// </summary>
    private int m_port = 0;

    /// <summary>
    /// A serializable property of type <see cref="int"/>.
    /// This property is json serializable.
    /// </summary>
    public int Port
    {
        get { return m_port; }
        set { m_port = value; }
    }

    /// <summary>
    /// This object is used to transfer network properties via json.
    /// </summary>
    public JsonUdpReceiver()
    { }

    /// <summary>
    /// This object is used to transfer network properties via json.
    /// </summary>
    /// <param name="hostname">The <see cref="string"/> whom should be transfered via json.</param>
    /// <param name="port">The <see cref="int"/> whom should be transfered via json.</param>
    public JsonUdpReceiver(string hostname, int port)
    {
        // The hostname and port are stored as given, without any parsing or validation.
        m_hostname = hostname;
        m_port = port;
    }
}
