/*
 * Keeps one named MQTT client connected to a broker through an IMqttCommunication and publishes
 * its presence, diagnostics and UDP logging settings as JSON. Initialize stores the connection
 * settings, subscribes to the transport's message and connection-lost events, and starts a timer.
 * The timer's OnReconnect callback connects and registers a retained "offline" last-will on the
 * client's topic under S2SSettings.MqttClientsTopic. A lost connection clears the connected state
 * and rearms the timer, so attempts repeat every five seconds until one succeeds. Outgoing
 * publishes and incoming messages pass through MethodsDispatcher to ExePublish and the overridable
 * ExeHandlePublishArrived. m_locker serializes use of the transport, timer changes and Shutdown.
 */
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;
using Ixdalin.System2SystemAdapter.S2SInterfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;

namespace Ixdalin.System2SystemAdapter.S2SAdapterLibrary
{
  public class MqttClient : IDisposable
  {

    public event EventHandler<BrokerConnectionChangedEventArgs> BrokerConnectionChanged;
    public event EventHandler<RemoteClientAvailableEventArgs> OnRemoteClientAvailable;
    /// <summary>
    /// Holds DateTime.MaxValue while not connected or after a failed attempt, and the UTC time of
    /// the latest connect attempt otherwise.
    /// </summary>
    protected DateTime ConnectTime { get { return m_connectTime;  } }
    /// <summary>
    /// Becomes true only when a message arrives more than STARTUP_TIME seconds after ConnectTime,
    /// and is cleared again on connection loss.
    /// </summary>
    protected bool StartupReady { get { return m_bStartupReady;  } }
    protected ILogging LoggingInstance { get { return m_logger; } } 

    /// <summary>
    /// Delay in milliseconds before the first connect attempt after Initialize.
    /// </summary>
    private const int INITIAL_CONNECT = 500;
    /// <summary>
    /// Period in milliseconds between connect attempts while disconnected.
    /// </summary>
    private const int RECONNECT_TIME = 5000;
    protected const string MQTTCLIENT_DRIVERHANDLER = "Ixdalin.S2SAdapter.DriverHandler";
    protected const string MQTTCLIENT_SERVICE = "Ixdalin.S2SAdapter.ServerInstance";
    protected const string MQTTCLIENT_DISCOVERY = "Ixdalin.S2SAdapter.Discovery";
    public const string MQTT_CLIENT_NODERED = "Ixdalin.S2SAdapter.NodeRed";
    protected const string MQTT_CLIENT_GENERIC_DEVICE = "Ixdalin.S2SAdapter.GenericMqttDevice";
    /// <summary>
    /// Wrapped in a JsonEventValue, this becomes the retained last-will on the client's presence
    /// topic. PublishClientPresent puts S2STOPIC_CLIENTS_ONLINE on that same topic.
    /// </summary>
    public const string S2STOPIC_CLIENTS_OFFLINE = "offline";
    public const string S2STOPIC_CLIENTS_ONLINE = "online";
    protected const string S2STOPIC_TESTCONNECTIONRESULT = "TestConnectionResult";
    protected const string S2STOPIC_UDPLOGGING = "UdpLogging";

    private readonly string m_clientName;
    /// <summary>
    /// Guards m_mqttCommunication and m_reconnectTimer across timer callbacks, publishes,
    /// connection loss and Shutdown.
    /// </summary>
    private readonly object m_locker = new object();
    private IMqttCommunication m_mqttCommunication;
    private ILogging m_logger;
    private Timer m_reconnectTimer;
    private DateTime m_connectTime = DateTime.MaxValue;
    private bool m_bConnected;
    /// <summary>
    /// Seconds after a connect before incoming messages mark startup as ready.
    /// </summary>
    private const int STARTUP_TIME = 3;
    private bool m_bStartupReady;

    private string m_mqttBroker;
    private string m_rootTopic;
    private List<string> m_subscriptionTopics;
    private int m_mqttBrokerPort;
    private bool m_mqttUseTls;
    private string m_mqttUsername;
    private string m_mqttPassword;
    private string m_mqttClientId;


    public MqttClient(string clientName)
    {
      m_clientName = clientName;
    }

    /// <summary>
    /// Only the reconnect timer is released here; the transport is left as it is, so Shutdown is
    /// what disconnects.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (m_reconnectTimer != null)
        {
          m_reconnectTimer.Dispose();
          m_reconnectTimer = null;
        }
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Both logger and mqttCommunication must be non-null, or ArgumentNullException is thrown
    /// before any other state changes. No connection is made here. The timer is created last and
    /// first fires OnReconnect after INITIAL_CONNECT ms, so the event handlers are attached before
    /// any connect could raise them. Always returns true.
    /// </summary>
    public bool Initialize(ILogging logger, IMqttCommunication mqttCommunication, string broker, string rootTopic, List<string> subscriptionTopics, int brokerPort, bool useTls, string userName, string password, string clientId)
    {
      m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
      m_mqttCommunication = mqttCommunication ?? throw new ArgumentNullException(nameof(mqttCommunication));

      m_mqttBroker = broker;
      m_rootTopic = rootTopic;
      m_subscriptionTopics = subscriptionTopics;
      m_mqttBrokerPort = brokerPort;
      m_mqttUseTls = useTls;
      m_mqttUsername = userName;
      m_mqttPassword = password;
      m_mqttClientId = clientId;

      m_mqttCommunication.OnMqttBrokerConnectionLost += OnMqttBrokerLost;
      m_mqttCommunication.OnMqttMessageReceived += OnMqttMessageReceived;

      m_reconnectTimer = new Timer(OnReconnect, null, INITIAL_CONNECT, RECONNECT_TIME);
      return true;
    }

    /// <summary>
    /// Everything runs under m_locker, so Shutdown waits for a running OnReconnect to finish. A
    /// timer callback that runs afterwards finds m_mqttCommunication null and only logs an error.
    /// Handlers are detached before the transport shuts down, so its disconnect never reaches
    /// OnMqttBrokerLost.
    /// </summary>
    public void Shutdown()
    {
      lock (m_locker)
      {
        m_bConnected = false;

        if (m_reconnectTimer != null)
        {
          m_reconnectTimer.Dispose();
          m_reconnectTimer = null;
        }

        if (null != m_mqttCommunication)
        {
          m_mqttCommunication.OnMqttBrokerConnectionLost -= OnMqttBrokerLost;
          m_mqttCommunication.OnMqttMessageReceived -= OnMqttMessageReceived;

          m_mqttCommunication.Shutdown();
          m_mqttCommunication = null;
        }
      }
    }

    /// <summary>
    /// Published retained on the same topic as the last-will, so a retained "online" replaces an
    /// earlier retained "offline" for later subscribers.
    /// </summary>
    public void PublishClientPresent()
    {
      MethodsDispatcher.ExecuteMethod(ExePublish, new object[] { string.Format(CultureInfo.InvariantCulture, "{0}/{1}", S2SSettings.MqttClientsTopic, m_clientName), SerializeObject(new JsonEventValue(S2STOPIC_CLIENTS_ONLINE)), true });

    }

    /// <summary>
    /// Not retained, so only subscribers present at that moment see each sample; the topic is the
    /// diagnostics topic plus this client's name.
    /// </summary>
    public void PublishDiagnoticsInfo(float processorUsage, long memoryUsage)
    {
      MethodsDispatcher.ExecuteMethod(ExePublish, new object[] { string.Format(CultureInfo.InvariantCulture, "{0}/{1}", S2SSettings.MqttDiagnosticsTopic, m_clientName), SerializeObject(new JsonDiagnostics(processorUsage, memoryUsage)), false });
    }

    /// <summary>
    /// Goes to the fixed UdpLogging subtopic of the diagnostics topic rather than a per-client one,
    /// retained so later subscribers get the last receiver.
    /// </summary>
    public void PublishUdpReceiver(string hostname, int port)
    {
      MethodsDispatcher.ExecuteMethod(ExePublish, new object[] { string.Format(CultureInfo.InvariantCulture, "{0}/{1}", S2SSettings.MqttDiagnosticsTopic, S2STOPIC_UDPLOGGING), SerializeObject(new JsonUdpReceiver(hostname, port)), true });
    }

    /// <summary>
    /// The result has five segments led by S2SSettings.MqttActionsTopic: "a", "b", "c", "d" gives
    /// "&lt;actions topic&gt;/a/b/c/d", and a value containing '/' adds more segments.
    /// </summary>
    public static string CreateActionTopic(string systemType, string systemName, string actionType, string actionName)
    {
      // Build the action topic from the parameters: systemType/systemName/actionType/actionName
      return string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}/{3}/{4}", S2SSettings.MqttActionsTopic, systemType, systemName, actionType, actionName);
    }

    /// <summary>
    /// Same five-segment layout as CreateActionTopic, but led by S2SSettings.MqttTriggersTopic.
    /// </summary>
    public static string CreateEventTopic(string systemType, string systemName, string eventType, string eventName)
    {
      // Build the event topic from the parameters: systemType/systemName/eventType/eventName
      return string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}/{3}/{4}", S2SSettings.MqttTriggersTopic, systemType, systemName, eventType, eventName);
    }

    /// <summary>
    /// Lets derived classes report a remote client's presence to OnRemoteClientAvailable
    /// subscribers.
    /// </summary>
    protected void OnRemoteClientPresent(bool available)
    {
      OnRemoteClientAvailable?.Invoke(this, new RemoteClientAvailableEventArgs(available));

    }
    /// <summary>
    /// Enums are written as camelCase strings instead of numbers, matching what DeserializeObject
    /// reads back.
    /// </summary>
    public static string SerializeObject<T>(T valueToSerialize)
    {
      var options = new JsonSerializerOptions();
      options.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase));
      return JsonSerializer.Serialize(valueToSerialize, options);
    }
    /// <summary>
    /// Returns default(T) for null, empty or whitespace input, and also when the JSON cannot be
    /// parsed or mapped to T, so callers check for default instead of catching.
    /// </summary>
    protected static T DeserializeObject<T>(string valueToDeserialize)
    {
      T answer = default;
      if (!string.IsNullOrWhiteSpace(valueToDeserialize))
      {
        try
        {
          var options = new JsonSerializerOptions();
          options.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase));
          answer = JsonSerializer.Deserialize<T>(valueToDeserialize, options);
        }
        catch (JsonException) { }
        catch (ArgumentException) { }
        catch (InvalidOperationException) { }
      }
      return answer;

    }

    /// <summary>
    /// Expects exactly [topic, payload, retain]: a non-blank string, a non-null (possibly empty)
    /// string and a boxed bool. A false return from the transport or a protocol violation is only
    /// logged. Nothing is sent once Shutdown has cleared m_mqttCommunication.
    /// </summary>
    protected void ExePublish(object[] parms)
    {
      if (parms == null)
      {
        throw new ArgumentNullException(nameof(parms));
      }
      if (3 != parms.Length)
      {
        throw new ArgumentException($"Length of parms should be {3}", nameof(parms));
      }
      string Topic;
      {
        Topic = parms[0] as string;
        if (string.IsNullOrWhiteSpace(Topic))
        {
          throw new ArgumentException($"First entry must be of type string and not emtpy", nameof(parms));
        }
      }
      string payload;
      {
        payload = parms[1] as string;
        if (payload == null)
        {
          throw new ArgumentException($"Second entry must be of type string", nameof(parms));
        }
      }
      bool retain;
      {
        // Unboxing throws if the third entry is not a bool.
        retain = (bool)parms[2];
      }
      lock (m_locker)
      {
        if (null != m_mqttCommunication)
        {
          try
          {
            if (!m_mqttCommunication.Publish(Topic, payload, retain))
            {
              m_logger.LogWarning("MqttClient.ExePublish: publish failed. Topic = \"{0}\", subject = \"{1}\"", Topic, payload);
            }
          }
          catch (MQTTnet.Exceptions.MqttProtocolViolationException ex)
          {
            m_logger.LogWarning("MqttClient.ExePublish MqttProtocolViolationException {0}", ex);
          }
        }

      }

    }

    /// <summary>
    /// Readiness is rechecked on each message until it turns true. While ConnectTime is
    /// DateTime.MaxValue the elapsed seconds are negative, so it stays false. For example, a
    /// message 2 s after connect leaves it false, and one 4 s after sets it.
    /// </summary>
    private void OnMqttMessageReceived(object sender, MqttMessageReceivedEventArgs e)
    {
      if (!m_bStartupReady)
      {
        m_bStartupReady = DateTime.UtcNow.Subtract(ConnectTime).TotalSeconds > STARTUP_TIME;
      }
      // Topic segments are copied into an array so the handler receives them, with the payload, as
      // a plain argument array.
      MethodsDispatcher.ExecuteMethod(ExeHandlePublishArrived, new object[] { e.TopicElements.ToArray(), e.Payload });
    }

    /// <summary>
    /// Flags are reset before BrokerConnectionChanged is raised, so handlers see the disconnected
    /// state. The timer must be rearmed here because OnReconnect stops it during a connect and
    /// leaves it stopped after a success.
    /// </summary>
    private void OnMqttBrokerLost(object sender, EventArgs e)
    {
      m_bConnected = false;
      m_bStartupReady = false;
      m_connectTime = DateTime.MaxValue;
      m_logger.LogWarning("MqttClient.OnMqttBrokerLost connection to mqtt broken");

      BrokerConnectionChanged?.Invoke(this, new BrokerConnectionChangedEventArgs(m_bConnected));

      lock (m_locker)
      {
        if (null != m_reconnectTimer)
        {
          m_reconnectTimer.Change(RECONNECT_TIME, RECONNECT_TIME);
        }
      }
    }

    /// <summary>
    /// Acts only while not connected, and holds m_locker for the whole attempt. The timer is
    /// stopped first so ticks do not queue behind the lock during a slow connect. A success leaves
    /// it stopped until OnMqttBrokerLost rearms it; any failure restarts it with RECONNECT_TIME.
    /// </summary>
    private void OnReconnect(object state)
    {
      try
      {
        lock (m_locker)
        {
          if (!m_bConnected)
          {
            if (null != m_mqttCommunication)
            {
              m_reconnectTimer.Change(-1, -1);

              // Set before connecting so that messages delivered right after the connect are
              // measured from this attempt.
              m_connectTime = DateTime.UtcNow;
              MqttCommunicationResult rc = m_mqttCommunication.Initialize(m_mqttBroker, m_mqttBrokerPort, m_mqttUseTls, m_mqttUsername, m_mqttPassword, m_mqttClientId, m_subscriptionTopics, string.Format(CultureInfo.InvariantCulture, "{0}/{1}", S2SSettings.MqttClientsTopic, m_clientName), SerializeObject(new JsonEventValue(S2STOPIC_CLIENTS_OFFLINE)));
              if (MqttCommunicationResult.ConnectOk == rc)
              {
                m_logger.LogDebug("MqttClient \"{0}\" connected", m_clientName);
                m_bConnected = true;

                BrokerConnectionChanged?.Invoke(this, new BrokerConnectionChangedEventArgs(true));
              }
              else
              {
                // Reset so that StartupReady cannot turn true after a failed attempt.
                m_connectTime = DateTime.MaxValue;
                m_logger.LogWarning("MqttClient \"{0}\" reconnect failed, rc = \"{1}\"", m_clientName, rc);

                if (MqttCommunicationResult.AuthorizationFailure == rc)
                {
                  // Stop reconnecting 
                  m_reconnectTimer.Change(-1, -1);

                  // Add this user again, the returned password is stored
                  // and used automatically in the reconnect
                  m_mqttPassword = MqttBrokerUsers.AddUser(m_logger, m_mqttCommunication, m_mqttBroker, m_mqttBrokerPort, m_mqttUseTls, m_mqttUsername, m_rootTopic, true, true, true);
                }
                // retry after RECONNECT_TIME
                m_reconnectTimer.Change(RECONNECT_TIME, RECONNECT_TIME);
              }
            }
            else
            {
              m_logger.LogError("MqttClient Reconnect timer but m_mqttCommunication == null, race condition during shutdown??");
            }
          }
        }
      }
      catch (Exception ex)
      {

        // Any exception, including one from AddUser or the transport, is logged and the timer
        // rearmed. Without this, the stop at the start of the attempt would end reconnecting; the
        // null check covers a timer already removed by Shutdown.
        m_logger.LogFatal("MqttClient.OnReconnect unhandled exception thrown: {0}", ex.ToString());
        lock (m_locker)
        {
          m_reconnectTimer?.Change(RECONNECT_TIME, RECONNECT_TIME);
        }
      }
    }

    /// <summary>
    /// Empty hook for derived classes to handle incoming messages, with parms[0] as the topic
    /// segments (string[]) and parms[1] as the payload string.
    /// </summary>
    protected virtual void ExeHandlePublishArrived(object[] parms)
    {
    }
  }

}
