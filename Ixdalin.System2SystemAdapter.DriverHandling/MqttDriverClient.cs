/*
 * Bridges the driver handler and the MQTT broker in both directions. The Publish methods build a
 * topic under one of the configured S2S topic roots and turn their value into a payload with
 * SerializeObject. They then hand the topic, the payload and a boolean flag to MethodsDispatcher,
 * which runs ExePublish. For incoming messages, ExeHandlePublishArrived walks the split topic
 * level by level. Depending on the topic, it raises one of four events or reports the server
 * instance's presence to the base class through OnRemoteClientPresent.
 */
using System;
using System.Globalization;
using System.Linq;
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;

namespace Ixdalin.System2SystemAdapter.DriverHandling
{
    public class MqttDriverClient : MqttClient
    {
        /// <summary>
        /// Every instance passes the same fixed client name string to the MqttClient base.
        /// </summary>
        public MqttDriverClient()
            : base("Ixdalin.S2SAdapter.DriverHandler")
        {
        }

        /// <summary>
        /// Raised only for topics shaped root/Connection/&lt;systemType&gt;/&lt;systemName&gt; with
        /// both segments non-empty.
        /// </summary>
        public event EventHandler<ConnectionRequestEventArgs> OnConnectionRequest;

        /// <summary>
        /// Raised for root/TestConnection/&lt;systemType&gt;/&lt;systemName&gt;, with the same
        /// checks as OnConnectionRequest.
        /// </summary>
        public event EventHandler<ConnectionRequestEventArgs> OnTestConnectionRequest;

        /// <summary>
        /// Raised for root/Diagnostics/UdpLogging and carries the host name and port taken from the
        /// payload.
        /// </summary>
        public event EventHandler<UdpReceiverEventArgs> OnUdpReceiver;

        /// <summary>
        /// Raised for six-level topics under root/Actions whose four variable segments are all
        /// non-empty.
        /// </summary>
        public event EventHandler<ActionRequestEventArgs> OnActionRequest;

        /// <summary>
        /// Builds the topic &lt;MqttDiscoveredTopic&gt;/&lt;systemType&gt;/&lt;uniqueId&gt;, so
        /// systemType "Intrusion" and uniqueId "42" give
        /// "&lt;MqttDiscoveredTopic&gt;/Intrusion/42". A null value publishes an empty string
        /// instead of a serialized null.
        /// </summary>
        public void PublishDeviceDiscovered(string systemType, string uniqueId, object valueToSerialize)
        {
            MethodsDispatcher.ExecuteMethod(ExePublish, new object[] { string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", S2SSettings.MqttDiscoveredTopic, systemType, uniqueId), valueToSerialize != null ? SerializeObject(valueToSerialize) : string.Empty, true });
        }

        public void PublishConnectionProperties(string systemType, object valueToSerialize)
        {
            MethodsDispatcher.ExecuteMethod(ExePublish, new object[] { string.Format(CultureInfo.InvariantCulture, "{0}/{1}", S2SSettings.MqttConnectionTopic, systemType), valueToSerialize != null ? SerializeObject(valueToSerialize) : string.Empty, true });
        }

        public void PublishActionDescriptions(string systemType, string systemName, object valueToSerialize)
        {
            MethodsDispatcher.ExecuteMethod(ExePublish, new object[] { string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", S2SSettings.MqttActionsTopic, systemType, systemName), valueToSerialize != null ? SerializeObject(valueToSerialize) : string.Empty, true });
        }

        public void PublishTriggerDescriptions(string systemType, string systemName, object valueToSerialize)
        {
            MethodsDispatcher.ExecuteMethod(ExePublish, new object[] { string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", S2SSettings.MqttTriggersTopic, systemType, systemName), valueToSerialize != null ? SerializeObject(valueToSerialize) : string.Empty, true });
        }

        public void PublishEventChanged(string systemType, string systemName, string eventType, string eventName, object valueToSerialize)
        {
            // Uses the same CreateEventTopic topic as PublishSingleShotFired; the two methods
            // differ only in the flag, which is true here.
            MethodsDispatcher.ExecuteMethod(ExePublish, new object[] { CreateEventTopic(systemType, systemName, eventType, eventName), valueToSerialize != null ? SerializeObject(valueToSerialize) : string.Empty, true });
        }

        public void PublishSingleShotFired(string systemType, string systemName, string eventType, string eventName, object valueToSerialize)
        {
            // Same topic as PublishEventChanged, but the flag is false, matching
            // PublishTestConnectionResult and unlike the other publish methods.
            MethodsDispatcher.ExecuteMethod(ExePublish, new object[] { CreateEventTopic(systemType, systemName, eventType, eventName), valueToSerialize != null ? SerializeObject(valueToSerialize) : string.Empty, false });
        }

        public void PublishTestConnectionResult(string systemType, string systemName, object valueToSerialize)
        {
            // The last topic level is always the literal "TestConnectionResult", appended after
            // the system type and name.
            MethodsDispatcher.ExecuteMethod(ExePublish, new object[] { string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}/{3}", S2SSettings.MqttTestConnectionTopic, systemType, systemName, "TestConnectionResult"), valueToSerialize != null? SerializeObject(valueToSerialize) : string.Empty, false });
        }

        /// <summary>
        /// parms[0] must be the topic already split into levels and parms[1] the payload text. A
        /// null array or a length other than 2 throws, while wrongly typed elements become null
        /// through the as casts below.
        /// </summary>
        protected override void ExeHandlePublishArrived(object[] parms)
        {
            if (parms == null)
            {
                throw new ArgumentNullException("parms");
            }

            if (2 != parms.Length)
            {
                throw new ArgumentException("parms length must be 2", "parms");
            }

            var strPayload = parms[1] as string;
            var topic = parms[0] as string[];

            // minimal length for subscription topics
            if (topic != null && topic.Length > 1)
            { 
                // we filter for our root plus one level before diving into instances
                if (topic[0] == S2SSettings.MqttRootTopic && !string.IsNullOrEmpty(topic[1]))
                {
                    var firstLevel = topic[1];
                    switch (firstLevel)
                    {
                        // These branches are known but not acted on; returning here keeps them out
                        // of the unknown-topic warning at the end.
                        case "Discovered":
                        case "Triggers":
                        case "Configured":
                            return;

                        case "Clients":
                            // 3rd level is second mandatory level after root 
                            if (topic.Length == 3)
                            {
                                string clientname = topic[2];
                                switch (clientname)
                                {
                                    // Only this client name is handled; any other name, or a
                                    // Clients topic whose length is not 3, returns without
                                    // logging.
                                    case "Ixdalin.S2SAdapter.ServerInstance":
                                        // we could get single shot messages, just log ist
                                        var jsonClientValue = MqttClient.DeserializeObject<JsonEventValue>(strPayload);
                                        if (jsonClientValue != null && jsonClientValue.Value != null)
                                        {
                                            // Only the exact string "online" counts as present, so
                                            // "offline" or "Online" both report not present.
                                            bool bServerIsConnected = jsonClientValue.Value == "online";

                                            LoggingInstance.LogDebug("Client \"{0}\" \"{1}\"", clientname, bServerIsConnected ? "Present" : "NOT Present");

                                            // our server connected?
                                            OnRemoteClientPresent(bServerIsConnected);
                                        }

                                        return;
                                }
                            }

                            return;
                        case "Connection":
                            // 3rd level is second mandatory level after root 
                            if (topic.Length != 3)
                            {
                                if (topic.Length == 4)
                                {
                                    string systemType = topic[2];
                                    string systemName = topic[3];
                                    if (!string.IsNullOrEmpty(systemType) && !string.IsNullOrEmpty(systemName))
                                    {
                                        // An empty payload skips deserialization, and the event
                                        // then carries null properties.
                                        var properties = string.IsNullOrEmpty(strPayload) ? null : MqttClient.DeserializeObject<JsonSystemProperties>(strPayload);
                                        OnConnectionRequest?.Invoke(this, new ConnectionRequestEventArgs(systemType, systemName, properties?.Properties));
                                    }
                                    else
                                    {
                                        LoggingInstance.LogWarning("Need at least a valid systemtype and a systemname to connect");
                                    }

                                    return;
                                }
                            }

                            return;

                        case "TestConnection":
                            // 3rd level is second mandatory level after root 
                            if (topic.Length == 4)
                            {
                                string systemType = topic[2];
                                string systemName = topic[3];

                                if (!string.IsNullOrEmpty(systemType) && !string.IsNullOrEmpty(systemName))
                                {
                                    var properties = string.IsNullOrEmpty(strPayload) ? null : MqttClient.DeserializeObject<JsonSystemProperties>(strPayload);
                                    OnTestConnectionRequest?.Invoke(this, new ConnectionRequestEventArgs(systemType, systemName, properties?.Properties));
                                }
                                else
                                {
                                    LoggingInstance.LogWarning("Need at least a valid systemtype and a systemname to connect");
                                }

                                return;
                            }

                            return;

                        case "Actions":
                            // 3rd level is second mandatory level after root
                            if (topic.Length != 4)
                            {
                                if (topic.Length == 6)
                                {
                                    string systemType = topic[2];
                                    string systemName = topic[3];
                                    string actionName = topic[4];
                                    string clientId = topic[5];
                                    
                                    // If any of the four segments is empty, the request is dropped
                                    // without a warning, unlike the Connection branches.
                                    if (!string.IsNullOrEmpty(systemType) && !string.IsNullOrEmpty(systemName) && !string.IsNullOrEmpty(actionName) && !string.IsNullOrEmpty(clientId))
                                    { 
                                        var properties = string.IsNullOrEmpty(strPayload) ? null : MqttClient.DeserializeObject<JsonSystemProperties>(strPayload);
                                        OnActionRequest?.Invoke(this, new ActionRequestEventArgs(systemType, systemName, actionName, clientId, properties?.Properties));
                                    }

                                    return;
                                }
                                
                                LoggingInstance.LogWarning("Unknown action topic: {0}", string.Join("/", topic));
                            }

                            return;

                        case "Diagnostics":
                            // 3rd level is second mandatory level after root 
                            if (topic.Length == 3 && "UdpLogging" == topic[2])
                            {
                                // An empty payload, or one that deserializes to null, still raises
                                // OnUdpReceiver, with an empty host name and port 0.
                                var jsonClientValue = string.IsNullOrEmpty(strPayload) ? null : MqttClient.DeserializeObject<JsonUdpReceiver>(strPayload);
                                OnUdpReceiver?.Invoke(this, new UdpReceiverEventArgs(jsonClientValue != null ? jsonClientValue.Hostname : string.Empty, jsonClientValue != null ? jsonClientValue.Port : 0));
                                return;
                            }

                            return;
                    }

                    // Reached only for an unlisted second level, because every case above ends in
                    // a return.
                    LoggingInstance.LogWarning("Unknown topic: {0}", topic[1]);
                }
            }
        }
    }
}
