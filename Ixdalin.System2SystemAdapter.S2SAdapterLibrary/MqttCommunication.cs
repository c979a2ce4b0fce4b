/*
 * Wraps an MQTTnet client for one broker connection. Initialize creates and connects a new client,
 * optionally with a retained last-will, and reports the outcome as a MqttCommunicationResult. It
 * also attaches handlers that turn incoming messages into topic segments plus payload text, and
 * subscribes to the given topics. Publish and Shutdown share m_client under m_locker. The
 * disconnect handler disposes and clears m_client before raising OnMqttBrokerConnectionLost, so
 * the owner must call Initialize again to reconnect. CheckMosquittoConnection tests credentials on
 * a separate short-lived client without touching m_client.
 */
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;
using Ixdalin.System2SystemAdapter.S2SInterfaces;
using MQTTnet;
using MQTTnet.Protocol;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Security;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Ixdalin.System2SystemAdapter.S2SAdapterLibrary
{
  public class MqttCommunication : IMqttCommunication
  {
        // Connect to broker time out
    private const int MQTTBROKER_TIMEOUT = 2000;

    /// <summary>
    /// False after a failed connect, a disconnect or Shutdown, because each of these sets m_client
    /// to null.
    /// </summary>
    public bool IsConnected
    {
      get
      {
        return m_client != null && m_client.IsConnected;
      }
    }

    public event EventHandler<MqttMessageReceivedEventArgs> OnMqttMessageReceived;
    public event EventHandler<EventArgs> OnMqttBrokerConnectionLost;

    /// <summary>
    /// Replaced by each Initialize and swapped or cleared only under m_locker; IsConnected reads it
    /// without the lock.
    /// </summary>
    private IMqttClient m_client;
    private readonly object m_locker = new object();
    /// <summary>
    /// Kept so Shutdown can publish the will itself, because an MQTT broker sends the will only
    /// when a client goes away without a normal disconnect.
    /// </summary>
    private string m_willTopic;
    private string m_willPayload;
    private ILogging m_logger;

    public MqttCommunication(ILogging logger)
    {
      m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Uses its own client with client id userName + "_TestConnection", so m_client is not
    /// disturbed. The result is Failure unless the broker refuses the credentials
    /// (AuthorizationFailure) or the connect completes within MQTTBROKER_TIMEOUT (ConnectOk,
    /// followed by a disconnect).
    /// </summary>
    public MqttCommunicationResult CheckMosquittoConnection(string broker, int port, bool useTls, string userName, string password)
    {
      MqttCommunicationResult rc = MqttCommunicationResult.Failure;
      using (IMqttClient mqtt_client = new MqttClientFactory().CreateMqttClient())
      {
        MqttClientOptionsBuilder builder = new MqttClientOptionsBuilder()
          .WithTcpServer(broker, port)
          .WithCredentials(userName, password)
          .WithClientId(userName + "_TestConnection");

        if (useTls)
        {
          // The validation handler accepts the server certificate only when SslPolicyErrors is
          // None, and revocation errors are set to be ignored.
          builder.WithTlsOptions(tls => tls
            .UseTls(true)
            .WithIgnoreCertificateRevocationErrors(true)
            .WithCertificateValidationHandler(cnt => cnt.SslPolicyErrors == SslPolicyErrors.None));
        }

        MqttClientOptions options = builder.Build();

        try
        {
          if (IsRefusedLogin(mqtt_client.ConnectAsync(options), userName))
          {
            rc = MqttCommunicationResult.AuthorizationFailure;
          }
          // A refused login leaves the client unconnected, so this branch cannot overwrite
          // AuthorizationFailure.
          if (mqtt_client.IsConnected)
          {
            rc = MqttCommunicationResult.ConnectOk;
            mqtt_client.DisconnectAsync().Wait(MQTTBROKER_TIMEOUT);
          }
        }
        catch (AggregateException ex)
        {
          // unknown fail
          rc = MqttCommunicationResult.Failure;

          // User auth fail (our solely aggregate exception we handle)
          if (null != ex && null != ex.InnerException)
          {
            if (!string.IsNullOrWhiteSpace(ex.InnerException.Message))
            {
              // A refusal that surfaces as an exception is recognised by "NotAuthorized" in the
              // inner message, matched without regard to case.
              if (ex.InnerException.Message.Contains("NotAuthorized", StringComparison.OrdinalIgnoreCase))
              {
                rc = MqttCommunicationResult.AuthorizationFailure;
              }
            }
          }
        }
      }
      m_logger?.LogWarning("CheckMosquittoConnection status {0} for user {1}", rc, userName);

      return rc;
    }

    /// <summary>
    /// Each call builds a fresh client. m_client stays non-null only when the connect succeeds
    /// within MQTTBROKER_TIMEOUT; otherwise the client is disposed and the result is Failure or
    /// AuthorizationFailure. The will is set only when both its topic and payload are non-blank,
    /// and it is retained so it stays on the topic after the broker sends it.
    /// </summary>
    public MqttCommunicationResult Initialize(string host, int port, bool useTls, string userName, string password, string clientId, List<string> subscriptionTopics, string willTopic, string willPayload)
    {
      MqttCommunicationResult rc = MqttCommunicationResult.Failure;

      // Stored even when blank; Shutdown then skips publishing the will.
      m_willTopic = willTopic;
      m_willPayload = willPayload;

      lock (m_locker)
      {
        MqttClientFactory mqtt_factory = new MqttClientFactory();
        m_client = mqtt_factory.CreateMqttClient();

        // new TimeSpan(0, 0, 60, 0) is days, hours, minutes, seconds, so the keep-alive period is
        // 60 minutes.
        MqttClientOptionsBuilder builder = new MqttClientOptionsBuilder()
            .WithTcpServer(host, port)
            .WithCredentials(userName, password)
            .WithClientId(clientId)
            .WithKeepAlivePeriod(new TimeSpan(0, 0, 60, 0));
        if (!string.IsNullOrWhiteSpace(willTopic) && !string.IsNullOrWhiteSpace(willPayload))
        {
          builder
            .WithWillTopic(willTopic)
            .WithWillPayload(willPayload)
            .WithWillRetain(true);
        }

        if (useTls)
        {
          builder.WithTlsOptions(tls => tls
            .UseTls(true)
            .WithIgnoreCertificateRevocationErrors(true)
            .WithCertificateValidationHandler(cnt => cnt.SslPolicyErrors == SslPolicyErrors.None));
        }
        MqttClientOptions options = builder.Build();

        try
        {
          // A timeout returns false here, and the IsConnected check below then leaves the result
          // as Failure. A faulted connect throws AggregateException out of the wait.
          if (IsRefusedLogin(m_client.ConnectAsync(options), userName))
          {
            rc = MqttCommunicationResult.AuthorizationFailure;
          }
        }
        catch (AggregateException ex)
        {
          if (null != ex && null != ex.InnerException)
          {
            if (!string.IsNullOrWhiteSpace(ex.InnerException.Message))
            {
              if (ex.InnerException.Message.Contains("NotAuthorized", StringComparison.OrdinalIgnoreCase))
              {
                m_logger?.LogWarning("MqttCommunication.Initialize authentication error for user \"{0}\"", userName);
                rc = MqttCommunicationResult.AuthorizationFailure;
              }
              else
              {
                m_logger?.LogWarning("MqttCommunication.Initialize user \"{0}\" unknown exception: {1}", userName, ex.InnerException.Message);
              }
            }
          }
        }

        if (m_client.IsConnected)
        {
          // With null subscriptionTopics no receive handler is attached, so OnMqttMessageReceived
          // never fires for this connection.
          if (null != subscriptionTopics)
          {
            m_client.ApplicationMessageReceivedAsync += e =>
            {
              try
              {
                if (null != e.ApplicationMessage && null != e.ApplicationMessage.Topic)
                {
                  // "a/b/c" gives the segments a, b, c, while "/admin" gives an empty first
                  // segment and is dropped below.
                  string[] sToken = e.ApplicationMessage.Topic.Split('/');
                  // A null payload string becomes empty, so subscribers never get null.
                  string sPayload = e.ApplicationMessage.ConvertPayloadToString() ?? string.Empty;

                  // Ignore topics with a leading slash (/admin, /events etc)
                  if (null != sToken && sToken.Length > 0 && !string.IsNullOrEmpty(sToken[0]))
                  {
                    OnMqttMessageReceived?.Invoke(this, new MqttMessageReceivedEventArgs(new List<string>(sToken), sPayload));
                  }
                }
              }
              catch (Exception ex)
              {
                m_logger.LogFatal("MqttCommunication.UseApplicationMessageReceivedHandler unhandled exception thrown: {0}", ex.ToString());
                // Rethrown after logging, so the exception still reaches MQTTnet.
                throw;
              }
              return Task.CompletedTask;
            };
          foreach (string topic in subscriptionTopics)
            {
              // A blank entry subscribes to every topic with "#".
              if (string.IsNullOrWhiteSpace(topic))
              {
                // Get all relevant topics
                var topicFilter = new MqttTopicFilterBuilder().WithTopic(@"#").Build();
                // Each subscription is waited for without a timeout, so Initialize blocks until
                // the broker answers.
                m_client.SubscribeAsync(topicFilter).Wait();
              }
              else
              {
                // Just get this one, and all children 
                var topicFilter = new MqttTopicFilterBuilder().WithTopic(string.Format(CultureInfo.InvariantCulture, @"{0}/#", topic)).Build();
                // In MQTT, "#" also matches the parent level, so "x/#" receives "x" itself as well
                // as "x/y".
                m_client.SubscribeAsync(topicFilter).Wait();
              }
            }
          }

          // Attached only after a successful connect, so a failed Initialize never reports
          // connection loss.
          m_client.DisconnectedAsync += e =>
          {
            try
            {

              bool lost = false;
              lock (m_locker)
              {
                m_logger?.LogWarning("MqttCommunication.UseDisconnectedHandler called client {0} null, reason = {1}", null == m_client ? "==" : "!=", e.Reason);
                // Shutdown clears m_client before disconnecting, so a planned stop finds null here
                // and reports no loss. Only an unexpected drop disposes the client and raises
                // OnMqttBrokerConnectionLost, which happens outside the lock so handlers can call
                // back into this class.
                if (null != m_client)
                {
                  m_client.Dispose();
                  m_client = null;
                  lost = true;
                }
              }
              if (lost)
              {
                OnMqttBrokerConnectionLost?.Invoke(this, EventArgs.Empty);
              }
            }
            catch (Exception ex)
            {
              m_logger?.LogFatal("MqttCommunication.UseDisconnectedHandler unhandled exception thrown: {0}", ex.ToString());
              throw;
            }
            return Task.CompletedTask;
          };
          rc = MqttCommunicationResult.ConnectOk;
        }
        else
        {
          // The failed client is not kept, so IsConnected, Publish and Shutdown treat the
          // connection as absent.
          m_client.Dispose();
          m_client = null;
        }
      }
      return rc;
    }

    /// <summary>
    /// Waits for the connect result: MQTTnet 5 reports a refused login in the result code instead of throwing.
    /// </summary>
    private bool IsRefusedLogin(Task<MqttClientConnectResult> connecting, string userName)
    {
      // Wait returns false on timeout, which counts as not refused. NotAuthorized and
      // BadUserNameOrPassword are the two result codes treated as a refused login.
      bool refused = connecting.Wait(MQTTBROKER_TIMEOUT) &&
        (connecting.Result.ResultCode == MqttClientConnectResultCode.NotAuthorized || connecting.Result.ResultCode == MqttClientConnectResultCode.BadUserNameOrPassword);
      if (refused)
      {
        m_logger?.LogWarning("MqttCommunication authentication error for user \"{0}\": {1}", userName, connecting.Result.ResultCode);
      }
      return refused;
    }

    /// <summary>
    /// Returns true once a QoS 1 publish has been handed to a connected client; the publish task is
    /// not waited on here. Returns false when there is no client or it is not connected. An
    /// AggregateException becomes false, and any other exception is logged as fatal and rethrown.
    /// </summary>
    public bool Publish(string topic, string payload, bool retain)
    {
      bool rc;
      try
      {
        rc = false;
        lock (m_locker)
        {
          if (null != m_client && m_client.IsConnected)
          {
            m_client.PublishAsync(new MqttApplicationMessageBuilder()
            .WithTopic(topic)
            .WithPayload(payload)
            .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
            .WithRetainFlag(retain)
            .Build()
            );
            rc = true;
          }
        }
      }
      catch (AggregateException ex)
      {
        m_logger.LogWarning("MqttCommunication.Publish System.AggregateException T={0} P={1} EXC:{2}", topic, payload, ex.ToString());
        rc = false;
      }
      catch (Exception ex)
      {
        m_logger.LogFatal("MqttCommunication.Publish unhandled exception thrown: {0}", ex.ToString());
        throw;
      }
      return rc;
    }

    /// <summary>
    /// The client is taken out of m_client under the lock and disconnected outside it. The
    /// disconnect handler, which also takes m_locker, therefore finds m_client null instead of
    /// waiting on this call.
    /// </summary>
    public void Shutdown()
    {
      try
      {
        IMqttClient client = null;
        lock (m_locker)
        {
          if (null != m_client)
          {
            // Published retained by hand because a normal disconnect does not make the broker send
            // the will, so subscribers still see the offline value after a planned stop.
            if (m_client.IsConnected && !string.IsNullOrWhiteSpace(m_willTopic) && !string.IsNullOrWhiteSpace(m_willPayload))
            {
              // Send reported
              m_client.PublishAsync(new MqttApplicationMessageBuilder()
                .WithTopic(m_willTopic).WithPayload(m_willPayload).WithRetainFlag(true)
                .Build());
            }
            client = m_client;
            m_client = null;
          }
        }
        if (null != client)
        {
          // Waits at most MQTTBROKER_TIMEOUT for the disconnect, then disposes the client.
          client.DisconnectAsync().Wait(MQTTBROKER_TIMEOUT);
          client.Dispose();
        }
      }
      catch (AggregateException ex)
      {
        m_logger.LogWarning("MqttCommunication.Shutdown AggregateException thrown: {0}", ex.ToString());
      }
      catch (Exception ex)
      {
        m_logger.LogFatal("MqttCommunication.Shutdown unhandled exception thrown: {0}", ex.ToString());
        throw;
      }
    }
  }
}
