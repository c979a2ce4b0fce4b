/*
 * Connects the adapter's business logic to an MQTT broker in both directions. The Publish methods
 * serialize an optional object to JSON, using an empty string when it is null, and build a topic
 * from a settings prefix plus system type and name. They pass topic, payload and retain flag to
 * MethodsDispatcher.ExecuteMethod with ExePublish. Incoming messages reach ExeHandlePublishArrived
 * as topic segments plus a payload: segment 1 selects the message kind, the segment count selects
 * the variant, and each recognised message is decoded and raised as one of the typed events.
 * Messages outside the root topic, or whose segment count does not match their kind, raise no
 * event.
 */
namespace Ixdalin.System2SystemAdapter.S2SBusinessLogic;

using System;
using System.Globalization;
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;

internal class MqttServerClient : MqttClient
{
  /// <summary>
  /// All these events are raised synchronously from ExeHandlePublishArrived through Invoke, so
  /// handlers run inside message handling and an exception thrown by a handler propagates out of
  /// that method.
  /// </summary>
  public event EventHandler<ConnectionPropertyDescriptionEventArgs> OnConnectionPropertyDescription;
  /// <summary>
  /// OnSystemDiscovered and OnSystemLost share SystemDiscoveredEventArgs; for a lost system the
  /// discovery id from the topic is repeated as the suggested name and the connection properties
  /// are null.
  /// </summary>
  public event EventHandler<SystemDiscoveredEventArgs> OnSystemDiscovered;
  public event EventHandler<SystemDiscoveredEventArgs> OnSystemLost;
  /// <summary>
  /// Action and trigger description handlers receive null TypeDescriptions when the description
  /// message arrives with an empty payload.
  /// </summary>
  public event EventHandler<TypeDescriptionsEventArgs> OnActionDescriptions;
  public event EventHandler<TypeDescriptionsEventArgs> OnTriggerDescriptions;
  public event EventHandler<TriggerChangedEventArgs> OnTriggerTypeChanged;
  public event EventHandler<TestConnectionResultEventArgs> OnTestConnectionResult;
  public event EventHandler<UdpReceiverEventArgs> OnUdpReceiver;
  public event EventHandler<ActionRequestEventArgs> OnActionRequest;

  /// <summary>
  /// Constructor
  /// </summary>
  public MqttServerClient() : base("Ixdalin.S2SAdapter.ServerInstance")
  {
  }

  /// <summary>
  /// Publish a connection request.
  /// </summary>
  public void PublishConnectionRequest(string systemType, string systemName, object o)
  {
    // The topic is the connection prefix plus type and name, e.g. type "TypeA" and name "Sys1"
    // give "<MqttConnectionTopic>/TypeA/Sys1"; the trailing false is the retain flag, so the
    // broker does not keep the request.
    MethodsDispatcher.ExecuteMethod(this.ExePublish, new object[]
    {
      // Topic
      string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", S2SSettings.MqttConnectionTopic, systemType, systemName),
      // Payload
      o is not null ? SerializeObject(o) : string.Empty,
      false
    });
  }

  /// <summary>
  /// Publish the action request. The topic determines the action type and name.
  /// </summary>
  public void PublishActionRequest(string systemType, string systemName, string actionType, string actionName, object o)
  {
    // The topic layout comes from MqttClient.CreateActionTopic, so every action request published
    // here shares one format; like the other requests, it is not retained.
    MethodsDispatcher.ExecuteMethod(this.ExePublish, new object[]
    {
      // Topic
      MqttClient.CreateActionTopic(systemType, systemName, actionType, actionName),
      // Payload
      o is not null ? SerializeObject(o) : string.Empty,
      false
    });
  }

  /// <summary>
  /// Publish a test connection request.
  /// </summary>
  public void PublishTestConnection(string systemType, string systemName, object o)
  {
    // Same pattern as PublishConnectionRequest under the test-connection prefix; results are
    // handled separately, when a TestConnection message ending in TestConnectionResult arrives and
    // OnTestConnectionResult is raised.
    MethodsDispatcher.ExecuteMethod(this.ExePublish, new object[]
    {
      // Topic
      string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", S2SSettings.MqttTestConnectionTopic, systemType, systemName),
      // Payload
      o is not null ? SerializeObject(o) : string.Empty,
      false
    });
  }

  /// <summary>
  /// Publish the configured systems of a type (retained).
  /// </summary>
  public void PublishConfiguredSystems(string systemType, object o)
  {
    // Retained, so the broker keeps the last payload per system type and hands it to clients that
    // subscribe later; the topic has no system name, so each publish replaces the previous
    // retained payload for that type.
    MethodsDispatcher.ExecuteMethod(this.ExePublish, new object[]
    {
      // Topic
      string.Format(CultureInfo.InvariantCulture, "{0}/{1}", S2SSettings.MqttConfiguredTopic, systemType),
      // Payload
      o is not null ? SerializeObject(o) : string.Empty,
      // Retained must be true
      true
    });
  }

  /// <summary>
  /// HandlePublishArrived
  /// </summary>
  protected override void ExeHandlePublishArrived(object[] parms)
  {
    // parms must hold exactly two entries: the topic already split into segments as string[] and
    // the payload as string; any other shape throws before decoding starts.
    if (parms == null)
    {
      throw new ArgumentNullException(nameof(parms));
    }

    if (parms.Length != 2)
    {
      throw new ArgumentException("Value should have length of 2", nameof(parms));
    }

    // The as casts yield null for wrong element types instead of throwing; a null segment array
    // skips the message, and a null payload counts as empty in the IsNullOrEmpty checks below.
    string[] topicParts = parms[0] as string[];
    string currentValue = parms[1] as string;

    if (topicParts is not null)
    {
      // Only topics under S2SSettings.MqttRootTopic with a non-empty second segment are decoded,
      // e.g. <root>/Discovered/TypeA/dev1 splits into four segments and selects the Discovered
      // case; anything else is ignored without logging.
      if ((topicParts.Length != 0) && (topicParts[0] == S2SSettings.MqttRootTopic))
      {
        if ((topicParts.Length > 1) && (!string.IsNullOrEmpty(topicParts[1])))
        {
          string actionType = topicParts[1];
          switch (actionType)
          {
            // Configured messages are accepted without action, which keeps them out of the default
            // branch's warning.
            case "Configured":
              break;
            case "Clients":
              // Only the exact three-segment presence topic of the driver-handler client counts; a
              // JSON Value of "online" means present, any other non-null Value means absent, and
              // the result goes to OnRemoteClientPresent.
              if ((topicParts.Length == 3) && (topicParts[2] == "Ixdalin.S2SAdapter.DriverHandler"))
              {
                JsonEventValue jsonEventValue = DeserializeObject<JsonEventValue>(currentValue);
                if (jsonEventValue is not null && jsonEventValue.Value is not null)
                {
                  bool isConnected = jsonEventValue.Value == "online";
                  this.LoggingInstance.LogDebug("Client \"{0}\" \"{1}\"", topicParts[2], isConnected ? "Present" : "NOT Present");
                  OnRemoteClientPresent(isConnected);
                }
              }
              break;
            case "Connection":
              {
                if (topicParts.Length == 3)
                {
                  // Returning early when nobody subscribes avoids deserializing the payload; an
                  // empty type segment or an empty payload also raises nothing.
                  if (OnConnectionPropertyDescription is not null)
                  {
                    string systemType = topicParts[2];
                    if (string.IsNullOrEmpty(currentValue) || string.IsNullOrEmpty(systemType))
                    {
                      break;
                    }

                    JsonConnectionProperties jsonConnectionProperties = DeserializeObject<JsonConnectionProperties>(currentValue);
                    if (jsonConnectionProperties is null)
                    {
                      break;
                    }

                    OnConnectionPropertyDescription?.Invoke(this, new ConnectionPropertyDescriptionEventArgs(systemType, jsonConnectionProperties.ConnectionProperties, jsonConnectionProperties.ConnectionPropertyValues));
                  }
                }
              }
              break;
            case "TestConnection":
              {
                // Expects <root>/TestConnection/<type>/<name>/TestConnectionResult; the JSON Value
                // goes through bool.Parse, so "true" or "False" work, other text throws
                // FormatException and a null Value throws ArgumentNullException.
                if ((topicParts.Length == 5) && (topicParts[4] == "TestConnectionResult"))
                {
                  string systemType = topicParts[2];
                  string systemName = topicParts[3];
                  if (string.IsNullOrEmpty(currentValue) || string.IsNullOrEmpty(systemType) || string.IsNullOrEmpty(systemName))
                  {
                    break;
                  }

                  JsonEventValue jsonEventValue = DeserializeObject<JsonEventValue>(currentValue);
                  if (jsonEventValue is null)
                  {
                    break;
                  }

                  OnTestConnectionResult?.Invoke(this, new TestConnectionResultEventArgs(systemType, systemName, bool.Parse(jsonEventValue.Value)));
                }
              }
              break;
            case "Discovered":
              {
                if (topicParts.Length == 4)
                {
                  string systemType = topicParts[2];
                  string systemDescription = topicParts[3];
                  // A non-empty payload with both segments set means a discovery; an empty
                  // payload, or an empty type or description segment, falls to the else branch and
                  // is reported as lost. A payload that deserializes to null raises neither event.
                  if (!string.IsNullOrEmpty(currentValue) && !string.IsNullOrEmpty(systemType) && !string.IsNullOrEmpty(systemDescription))
                  {
                    JsonDiscoveryProperties jsonDiscoveryProperties = DeserializeObject<JsonDiscoveryProperties>(currentValue);
                    if (jsonDiscoveryProperties is null)
                    {
                      break;
                    }

                    OnSystemDiscovered?.Invoke(this, new SystemDiscoveredEventArgs(systemType, systemDescription, jsonDiscoveryProperties.SuggestedName, jsonDiscoveryProperties.ConnectionProperties));
                  }
                  else
                  {
                    OnSystemLost?.Invoke(this, new SystemDiscoveredEventArgs(systemType, systemDescription, systemDescription, null));
                  }
                }
              }
              break;
            case "Triggers":
              // Four segments carry all trigger descriptions of one system, with null descriptions
              // for an empty payload; six segments carry one trigger's new value under its type
              // and name; other counts are ignored silently.
              if (topicParts.Length == 4)
              {
                if (OnTriggerDescriptions is null)
                {
                  break;
                }

                string systemType = topicParts[2];
                string systemName = topicParts[3];
                if (string.IsNullOrEmpty(systemType) || string.IsNullOrEmpty(systemName))
                {
                  break;
                }

                if (!string.IsNullOrEmpty(currentValue))
                {
                  JsonTypeDescriptions jsonTypeDescriptions = DeserializeObject<JsonTypeDescriptions>(currentValue);
                  if (jsonTypeDescriptions is null)
                  {
                    break;
                  }

                  OnTriggerDescriptions.Invoke(this, new TypeDescriptionsEventArgs(systemType, systemName, jsonTypeDescriptions.TypeDescriptions));
                }
                else
                {
                  OnTriggerDescriptions.Invoke(this, new TypeDescriptionsEventArgs(systemType, systemName, null));
                }
              }
              else if (topicParts.Length == 6)
              {
                if (OnTriggerTypeChanged is null)
                {
                  break;
                }

                string systemType = topicParts[2];
                string systemName = topicParts[3];
                string triggerType = topicParts[4];
                string triggerName = topicParts[5];

                // Unlike the four-segment case, an empty payload here raises nothing.
                if (string.IsNullOrEmpty(currentValue) || string.IsNullOrEmpty(systemType) ||
                  string.IsNullOrEmpty(systemName) || string.IsNullOrEmpty(triggerType) ||
                  string.IsNullOrEmpty(triggerName))
                {
                  break;
                }

                JsonEventValue jsonEventValue = DeserializeObject<JsonEventValue>(currentValue);
                if (jsonEventValue is null)
                {
                  break;
                }

                OnTriggerTypeChanged.Invoke(this, new TriggerChangedEventArgs(systemType, systemName, triggerType, triggerName, jsonEventValue.Value));
              }
              break;
            case "Actions":
              // Four segments mirror the Triggers description layout; six segments are an incoming
              // action request; any other count is logged as a warning rather than silently
              // ignored.
              if (topicParts.Length == 4)
              {
                if (OnActionDescriptions is null)
                {
                  break;
                }

                string systemType = topicParts[2];
                string systemName = topicParts[3];

                if (string.IsNullOrEmpty(systemType) || string.IsNullOrEmpty(systemName))
                {
                  break;
                }

                if (!string.IsNullOrEmpty(currentValue))
                {
                  JsonTypeDescriptions jsonTypeDescriptions = DeserializeObject<JsonTypeDescriptions>(currentValue);
                  if (jsonTypeDescriptions is null)
                  {
                    break;
                  }

                  OnActionDescriptions.Invoke(this, new TypeDescriptionsEventArgs(systemType, systemName, jsonTypeDescriptions.TypeDescriptions));
                }
                else
                {
                  OnActionDescriptions.Invoke(this, new TypeDescriptionsEventArgs(systemType, systemName, null));
                }
              }
              else if (topicParts.Length == 6)
              {
                // The payload is optional: if it is empty or deserializes to null, the request is
                // still raised with null properties, provided all four name segments are
                // non-empty.
                JsonSystemProperties? jsonActionProperties = null;
                if (!string.IsNullOrEmpty(currentValue))
                {
                  jsonActionProperties = DeserializeObject<JsonSystemProperties>(currentValue);
                }

                string systemType = topicParts[2];
                string systemName = topicParts[3];
                string actionProperty = topicParts[4];
                string actionName = topicParts[5];

                if (string.IsNullOrEmpty(systemType) || string.IsNullOrEmpty(systemName) || string.IsNullOrEmpty(actionProperty) || string.IsNullOrEmpty(actionName))
                {
                  break;
                }

                OnActionRequest?.Invoke(this, new ActionRequestEventArgs(systemType, systemName, actionProperty, actionName, jsonActionProperties?.Properties));
              }
              else
              {
                this.LoggingInstance.LogWarning("Unknown action topic: {0}", string.Join("/", topicParts));
              }
              break;
            case "Diagnostics":
              {
                if ((topicParts.Length == 3) && (topicParts[2] == "UdpLogging"))
                {
                  // An empty payload still raises OnUdpReceiver, with an empty hostname and port 0
                  // as the values handlers receive.
                  JsonUdpReceiver jsonUdpReceiver = null;
                  if (!string.IsNullOrEmpty(currentValue))
                  {
                    jsonUdpReceiver = DeserializeObject<JsonUdpReceiver>(currentValue);
                  }

                  OnUdpReceiver?.Invoke(this, new UdpReceiverEventArgs(jsonUdpReceiver != null ? jsonUdpReceiver.Hostname : string.Empty, jsonUdpReceiver != null ? jsonUdpReceiver.Port : 0));
                }
              }
              break;
            default:
              // Only segment 1 is logged, e.g. <root>/Status/x logs "Status".
              this.LoggingInstance.LogWarning("Unknown topic: {0}", topicParts[1]);
              break;
          }
        }
      }
    }
  }
}
