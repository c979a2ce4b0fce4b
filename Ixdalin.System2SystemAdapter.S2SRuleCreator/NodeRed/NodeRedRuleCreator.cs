/*
 * Keeps a set of rules in step with Node-RED, turning each S2SRule into a flow tab and pushing it
 * through an INodeRedCommunication instance, while also watching an MQTT broker. Initialize starts
 * a periodic check that connects the MQTT client, probes the login endpoint, fetches a bearer
 * token when one is needed and sets the connected flag, raising ConnectionChanged. The public flow
 * operations return false or do nothing until that flag is set. CreateFlow builds the node graph,
 * and GetData, PostData and DeleteData send it with the current token. The connection flag, token,
 * timers and MQTT password are shared with the timer callbacks under m_locker.
 */
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.CalnoTor.Utilities.Json;
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;
using Ixdalin.System2SystemAdapter.S2SInterfaces;
using Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed.Nodes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;
using ConfigurationInterface = Ixdalin.System2SystemAdapter.ConfigurationInterface;

namespace Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed
{
    internal class NodeRedRuleCreator : IDisposable
    {
        #region Constants
        /// <summary>
        /// Layout of the generated nodes in the flow editor. XPos_Node is the left column for
        /// inject and MQTT-in nodes, YPos_Node is the row of the startup inject, and
        /// YPos_Node_Delta is the step between input rows.
        /// </summary>
        private const int XPos_Node = 100;
        private const int XPos_Node_Delta = 250;
        private const int YPos_Node = 100;
        private const int YPos_Node_Delta = 50;

        /// <summary>
        /// ResetRules uses the brackets to rebuild a JSON array of nodes as text.
        /// ClearNodeRedConfiguration posts the empty array to set an empty flow configuration.
        /// </summary>
        private const string Node_Red_Configuration_Start = "[";
        private const string Node_Red_Configuration_End = "]";
        private const string Node_Red_Empty_Configuration = "[]";

        private const string Json_Contenttype = "application/json";
        private const string Url_Contenttype = "application/x-www-form-urlencoded";

        /// <summary>
        /// These are passed through to the communication layer. v1 is used for the full flows list,
        /// and v2 for single-flow calls and the login probe.
        /// </summary>
        private const string Node_Red_Version1 = "v1";
        private const string Node_Red_Version2 = "v2";

        /// <summary>
        /// A login reply equal to exactly this text means Node-RED needs no authorization, so the
        /// connection succeeds without a token.
        /// </summary>
        private const string Node_Red_No_Authorization = "{}";
        private const string Node_Red_Method_Login = "auth/login";
        private const string Node_Red_Method_Flows = "flows";
        private const string Node_Red_Method_Flow = "flow";

        /// <summary>
        /// Multiplied by the token's expires_in to give the refresh timer period in milliseconds.
        /// </summary>
        private const int Refresh_Token_Mult_Factor = 900;
        /// <summary>
        /// Fixed id of the single shared broker node. Every generated MQTT node points at it, and
        /// ResetRules drops any existing node with this id before adding a fresh one.
        /// </summary>
        private const string GlobalBrokerId = "EFFEBE.FFE666";
        private const string Global_Mqtt_Broker_Node_Name = "S2S mqtt broker";
        /// <summary>
        /// The prefix marks flows owned by this class, and FlowName builds the tab label from a
        /// rule id; for example, rule 7 gives "S2SEvent#7".
        /// </summary>
        private const string S2SFlowRootName = "S2SEvent#";
        private const string FlowName = "S2SEvent#{0}";

        /// <summary>
        /// Lifetime and scope requested for each bearer token in GetAuthorizationToken.
        /// </summary>
        private const int BearerTokenExpirationHours = 1;
        private const string NodeRedAuthorizationScope = "calnotor-node-red.web.rwx";

        /// <summary>
        /// Serializes the timer callbacks with the public operations so the connection flag, token
        /// and timers change under one lock.
        /// </summary>
        private readonly object m_locker = new();
        /// <summary>
        /// The check timer first fires after 1000 ms and then every 10000 ms.
        /// </summary>
        private const int ConnectionTimeStart = 1000;
        private const int ReconnectTimeWait = 10000;

        #endregion

        /// <summary>
        /// Raised from the check timer thread, while the lock is held, when the connection is
        /// gained (true) or lost (false).
        /// </summary>
        public event EventHandler<RuleEngineConnectionChangedEventArgs> ConnectionChanged;

        /// <summary>
        /// m_bInitialized is set by Initialize and cleared by Shutdown. m_bConnected only becomes
        /// true inside the check timer callback.
        /// </summary>
        private bool m_bInitialized;
        private bool m_bConnected;
        private readonly ILogging m_logger;
        private readonly INodeRedCommunication m_nodeRedCommunication;
        private readonly string m_userName = null;
        private readonly string m_password = null;

        private readonly string m_mqttServer;
        private readonly int m_mqttPort;
        private readonly bool m_mqqtUseTls = false;
        private readonly string m_mqttUser = null;
        /// <summary>
        /// Not readonly: it starts null and is replaced when the broker rejects authorization.
        /// ResetRules uses an empty string while it is still null.
        /// </summary>
        private string m_mqttPassword = null;

        private IMqttCommunication m_mqttCommunication = null;

        /// <summary>
        /// Null when no authorization is needed or none has been obtained yet. The request helpers
        /// then pass null credentials.
        /// </summary>
        private AuthorizationToken m_accessToken;
        private Timer m_refreshTokenTimer;
        private int m_refreshTime;

        private Timer m_checkConnectionTimer;

        /// <summary>
        /// Only stores its arguments; nothing is contacted until Initialize. Throws if the logger
        /// or either communication object is null.
        /// </summary>
        public NodeRedRuleCreator(ILogging logger, INodeRedCommunication nodeRedCommunication, IMqttCommunication mqttCommunication, string userName, string password, string mqttServer, int mqttPort, bool mqttUseTls, string mqttUser)
        {
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            m_nodeRedCommunication = nodeRedCommunication ?? throw new ArgumentNullException(nameof(nodeRedCommunication));
            m_mqttCommunication = mqttCommunication ?? throw new ArgumentNullException(nameof(mqttCommunication));
            m_userName = userName;
            m_password = password;
            m_mqttServer = mqttServer;
            m_mqttPort = mqttPort;
            m_mqqtUseTls = mqttUseTls;
            m_mqttUser = mqttUser;
        }

        /// <summary>
        /// Releases only the two timers. Shutdown is the call that also stops MQTT and Node-RED
        /// communication.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_checkConnectionTimer?.Dispose();
                m_checkConnectionTimer = null;
                m_refreshTokenTimer?.Dispose();
                m_refreshTokenTimer = null;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns true only for the call that actually initializes; once initialized, further
        /// calls return false. The check timer starts running, while the refresh timer is created
        /// stopped and is armed only after a token is obtained.
        /// </summary>
        public bool Initialize()
        {
            bool bCheck = false;
            if (!m_bInitialized)
            {
                if (m_nodeRedCommunication.Initialize())
                {
                    m_checkConnectionTimer = new Timer(OnCheckConnectionTimer, null, ConnectionTimeStart, ReconnectTimeWait);
                    m_refreshTokenTimer = new Timer(OnAccessExpiration, null, Timeout.Infinite, Timeout.Infinite);
                    bCheck = true;
                    m_bInitialized = true;
                }
            }
            return bCheck;
        }

        public void Shutdown()
        {
            // Cleared before taking the lock, so a token refresh callback waiting on the lock
            // skips renewal.
            m_bInitialized = false;
            lock (m_locker)
            {
                m_bConnected = false;
                // Each timer is stopped before it is disposed, and the fields are nulled so the
                // callbacks' ?. calls become no-ops.
                m_checkConnectionTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                m_checkConnectionTimer?.Dispose();
                m_checkConnectionTimer = null;
                m_refreshTokenTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                m_refreshTokenTimer?.Dispose();
                m_refreshTokenTimer = null;
                m_mqttCommunication?.Shutdown();
            }
            // The token is dropped and Node-RED communication is shut down after the lock is
            // released. Because m_bInitialized is false again, a later Initialize can start over.
            m_accessToken = null;
            m_nodeRedCommunication?.Shutdown();
        }

        /// <summary>
        /// Replaces every S2S-owned flow and the shared broker node with freshly generated ones in
        /// one post of the whole configuration, keeping all other nodes. Returns false when
        /// disconnected, when the flows cannot be read, or on the two caught JSON errors.
        /// </summary>
        public bool ResetRules(IList<S2SRule> rules)
        {
            bool bResult = false;
            lock (m_locker)
            {
                if (m_bConnected)
                {
                    var originalDataRaw = GetData(Node_Red_Method_Flows, Node_Red_Version1);
                    if (originalDataRaw != null)
                    {
                        // Flow.GetFlows yields key/value pairs. The key of each pair whose value
                        // starts with the S2S prefix is kept as an id to remove.
                        var s2sFlows = new List<string>();
                        var flows = Flow.GetFlows(originalDataRaw);
                        foreach (var keyValuePair in flows)
                        {
                            if (keyValuePair.Value.StartsWith(S2SFlowRootName, StringComparison.InvariantCulture))
                            {
                                s2sFlows.Add(keyValuePair.Key);
                            }
                        }

                        try
                        {
                            var items = JsonNode.Parse(originalDataRaw).AsArray();
                            int index = 0;
                            var removeIndexes = new List<int>();

                            // A top-level node is marked when its own id or its "z" (containing
                            // tab) is one of those ids. This removes the tabs together with the
                            // nodes inside them.
                            foreach (JsonNode node in items)
                            {
                                foreach (var rule in (JsonObject)node)
                                {
                                    if ("id" == rule.Key || "z" == rule.Key)
                                    {
                                        if (rule.Value != null && s2sFlows.Contains(rule.Value.ToString()))
                                        {
                                            removeIndexes.Add(index);
                                        }
                                    }
                                }
                                ++index;
                            }

                            // Removing from the highest index down keeps the remaining indexes
                            // valid. For example, with [1,3] removed in ascending order, the
                            // element at 3 would have shifted to 2.
                            removeIndexes.Reverse();

                            foreach (int removeIndex in removeIndexes)
                            {
                                items.RemoveAt(removeIndex);
                            }

                            // The converter is used for its side effect. While deserializing, it
                            // records the raw text of every remaining node except the one with the
                            // global broker id, and the returned list is discarded. Nodes that
                            // fail to map to RootNode are still kept as raw text.
                            var rootNodeConverter = new RootNodeConverter(m_logger, GlobalBrokerId);
                            _ = JsonSerializer.Deserialize<List<RootNode>>(items.ToJsonString(null), new JsonSerializerOptions { Converters = { rootNodeConverter } });
                            // Rebuilds the kept nodes as array text; for example, two nodes give
                            // "[{..},{..}]" and none gives "[]".
                            var originalData = Node_Red_Configuration_Start + string.Join(",", rootNodeConverter.Items) + Node_Red_Configuration_End;

                            // The new content starts with the one shared broker node under the
                            // fixed id. Its birth, will and close messages publish retained
                            // online/offline values to the clients topic.
                            List<object> newData = new()
                            {
                                new MqttBrokerNode(Global_Mqtt_Broker_Node_Name, m_mqttServer, m_mqttPort.ToString(CultureInfo.InvariantCulture), m_mqqtUseTls, m_mqttUser, m_mqttPassword ?? string.Empty)
                                {
                                    id = GlobalBrokerId,
                                    birthPayload = MqttClient.SerializeObject(new ConfigurationInterface.Json.JsonEventValue("online")),
                                    birthTopic = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", S2SSettings.MqttClientsTopic, "Ixdalin.S2SAdapter.NodeRed"),
                                    birthRetain = "true",
                                    willPayload = MqttClient.SerializeObject(new ConfigurationInterface.Json.JsonEventValue("offline")),
                                    willTopic = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", S2SSettings.MqttClientsTopic, "Ixdalin.S2SAdapter.NodeRed"),
                                    willRetain = "true",
                                    closePayload = MqttClient.SerializeObject(new ConfigurationInterface.Json.JsonEventValue("offline")),
                                    closeTopic = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", S2SSettings.MqttClientsTopic, "Ixdalin.S2SAdapter.NodeRed"),
                                    closeRetain = "true"
                                }
                            };

                            // Nodes of every rule's flow follow the broker node, each wired to the
                            // same broker id.
                            foreach (var rule in rules)
                            {
                                newData.AddRange(CreateFlowDataNodes(s2sRule: rule, brokerId: GlobalBrokerId));
                            }

                            string postData = JsonSerializer.Serialize(newData);
                            // Serializing the list yields "[...]". Slicing off the first and last
                            // characters leaves comma-separated nodes ready to splice in.
                            postData = postData[1..^1];

                            // Drops the trailing "]" of the kept configuration. A comma is added
                            // only when something was kept, so an empty "[]" becomes "[" + new
                            // nodes + "]".
                            string flowData = originalData.Remove(originalData.Length - 1);
                            if (flowData != Node_Red_Configuration_Start)
                            {
                                flowData += ",";
                            }
                            flowData += postData + Node_Red_Configuration_End;

                            // The reply text is not examined; bResult is set once the post has
                            // been made without a JSON error.
                            PostData(Node_Red_Method_Flows, flowData, Json_Contenttype, Node_Red_Version1);
                            bResult = true;
                        }
                        catch (JsonException exception)
                        {
                            m_logger?.LogWarning("NodeRedRuleCreator.ResetRules JsonException: {0}", exception);
                        }
                        catch (InvalidOperationException exception)
                        {
                            m_logger?.LogWarning("NodeRedRuleCreator.ResetRules InvalidOperationException: {0}", exception);
                        }
                    }
                    else
                    {
                        m_logger?.LogWarning("NodeRedRuleCreator.ResetRules failed to get originalDataRaw");
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Sets an empty flow configuration. Returns true when connected and the post returned a
        /// non-null reply.
        /// </summary>
        public bool ClearNodeRedConfiguration()
        {
            bool bResult = false;
            lock (m_locker)
            {
                if (m_bConnected)
                {
                    string result = PostData(Node_Red_Method_Flows, Node_Red_Empty_Configuration, Json_Contenttype, Node_Red_Version1);
                    bResult = result != null;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Deletes every tab whose label equals FlowName for the id, addressing each by its key
        /// through flow/{key} on v2. Returns true if any delete returned a non-null reply, and
        /// false when no tab matched or when disconnected.
        /// </summary>
        public bool DeleteFlow(int id)
        {
            bool bResult = false;
            lock (m_locker)
            {
                if (m_bConnected)
                {
                    var flows = Flow.GetFlows(GetData(Node_Red_Method_Flows, Node_Red_Version1));
                    foreach (var keyValuePair in flows)
                    {
                        if (keyValuePair.Value == string.Format(CultureInfo.InvariantCulture, FlowName, id))
                        {
                            var result = DeleteData(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", Node_Red_Method_Flow, keyValuePair.Key), Node_Red_Version2);
                            if (result != null)
                            {
                                bResult = true;
                            }
                        }
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Builds the expected labels, deletes each matching tab and records the distinct labels
        /// deleted at least once. The result compares counts, so duplicate ids give false; for
        /// example, [5,5] expects 2 but records at most 1. When disconnected, only an empty list
        /// yields true.
        /// </summary>
        public bool DeleteFlows(IList<int> flowIds)
        {
            if (flowIds == null)
            {
                throw new ArgumentNullException(nameof(flowIds));
            }
            var flowsToDelete = new List<string>();
            foreach (int id in flowIds)
            {
                flowsToDelete.Add(string.Format(CultureInfo.InvariantCulture, FlowName, id));
            }
            var deletedFlows = new List<string>();
            lock (m_locker)
            {
                if (m_bConnected)
                {
                    var flows = Flow.GetFlows(GetData(Node_Red_Method_Flows, Node_Red_Version1));
                    foreach (var keyValuePair in flows)
                    {
                        if (flowsToDelete.Contains(keyValuePair.Value))
                        {
                            var result = DeleteData(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", Node_Red_Method_Flow, keyValuePair.Key), Node_Red_Version2);
                            if (result != null && !deletedFlows.Contains(keyValuePair.Value))
                            {
                                deletedFlows.Add(keyValuePair.Value);
                            }
                        }
                    }
                }
            }

            return flowsToDelete.Count == deletedFlows.Count;
        }

        /// <summary>
        /// Posts one generated flow through the v2 flow endpoint without touching existing tabs.
        /// UpdateFlow is the call that removes the old tab first.
        /// </summary>
        public bool AddFlow(S2SRule rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException(nameof(rule));
            }
            bool bResult = false;
            lock (m_locker)
            {
                if (m_bConnected)
                {
                    var data = CreateFlowString(rule, GlobalBrokerId);
                    if (!string.IsNullOrWhiteSpace(data))
                    {
                        var result = PostData(Node_Red_Method_Flow, data, Json_Contenttype, Node_Red_Version2);
                        bResult = result != null;
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Posts each rule as its own flow and returns true only if every post got a non-null
        /// reply. An empty list returns true, even when disconnected. A null rule makes CreateFlow
        /// throw.
        /// </summary>
        public bool AddFlows(IList<S2SRule> rules)
        {
            if (rules == null)
            {
                throw new ArgumentNullException(nameof(rules));
            }

            int nAdded = 0;
            lock (m_locker)
            {
                if (m_bConnected)
                {
                    foreach (var rule in rules)
                    {
                        var data = CreateFlowString(rule, GlobalBrokerId);
                        if (!string.IsNullOrWhiteSpace(data))
                        {
                            var result = PostData(Node_Red_Method_Flow, data, Json_Contenttype, Node_Red_Version2);
                            if (result != null)
                            {
                                ++nAdded;
                            }
                        }
                    }
                }
            }

            return rules.Count == nAdded;
        }

        /// <summary>
        /// Removes existing tabs for the rule id and then posts the new flow. The delete result is
        /// ignored, so a rule without a prior tab is simply added. The nested lock in DeleteFlow
        /// re-enters because Monitor locks are reentrant on the same thread.
        /// </summary>
        public bool UpdateFlow(S2SRule rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException(nameof(rule));
            }
            bool bResult = false;
            lock (m_locker)
            {
                if (m_bConnected)
                {
                    DeleteFlow(rule.Id);
                    var data = CreateFlowString(rule, GlobalBrokerId);
                    if (!string.IsNullOrWhiteSpace(data))
                    {
                        var result = PostData(Node_Red_Method_Flow, data, Json_Contenttype, Node_Red_Version2);
                        bResult = result != null;
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Deletes tabs for all non-null rules, then adds every rule; only the add result is
        /// returned. A null entry passes the delete step but makes AddFlows throw.
        /// </summary>
        public bool UpdateFlows(List<S2SRule> rules)
        {
            if (rules == null)
            {
                throw new ArgumentNullException(nameof(rules));
            }
            bool bResult = false;
            lock (m_locker)
            {
                if (m_bConnected)
                {
                    var ids = new List<int>();
                    foreach (var rule in rules)
                    {
                        if(rule != null)
                        {
                            ids.Add(rule.Id);
                        }
                    }
                    DeleteFlows(ids);
                    bResult = AddFlows(rules);
                }
            }
            return bResult;
        }

        /// <summary>
        /// Refresh timer callback. It renews only while initialized and already holding a token.
        /// The period is reset only when it changes; for example, expires_in 3600 gives 3,240,000
        /// ms, and the same value next time leaves the timer alone. On failure the old token is
        /// kept and the timer keeps its period.
        /// </summary>
        private void OnAccessExpiration(object o)
        {
            lock (m_locker)
            {
                if (m_bInitialized)
                {
                    if (m_accessToken != null && !string.IsNullOrEmpty(m_accessToken.access_token))
                    {
                        var newToken = GetAuthorizationToken();
                        if (newToken != null)
                        {
                            m_accessToken = newToken;
                            if ((Refresh_Token_Mult_Factor * m_accessToken.expires_in) != m_refreshTime)
                            {
                                m_refreshTime = Refresh_Token_Mult_Factor * m_accessToken.expires_in;
                                _ = m_refreshTokenTimer.Change(m_refreshTime, m_refreshTime);
                            }
                        }
                        else
                        {
                            m_logger.LogWarning("NodeRedRuleCreator.OnAccessExpiration accesstoken==null");
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Connection check callback. Its own timer is stopped while it runs so callbacks cannot
        /// overlap, and it is re-armed for 10000 ms at the end.
        /// </summary>
        private void OnCheckConnectionTimer(object o)
        {
            lock (m_locker)
            {
                _ = m_checkConnectionTimer?.Change(Timeout.Infinite, Timeout.Infinite);

                if (m_bConnected)
                {
                    // While connected, the connection survives only if MQTT is still up and the
                    // login probe returns non-null text. On loss, the event reports false and
                    // token refresh stops, but the token is kept.
                    if (m_mqttCommunication.IsConnected)
                    {
                        m_bConnected = GetData(Node_Red_Method_Login, Node_Red_Version2) != null;
                    }
                    else
                    {
                        m_logger?.LogWarning("NodeRedRuleCreator.OnHeartbeattimer m_mqttCommunication.IsConnected NOT connected");
                        m_bConnected =false;
                    }

                    if (!m_bConnected)
                    {
                        ConnectionChanged?.Invoke(this, new RuleEngineConnectionChangedEventArgs(m_bConnected));
                        _ = m_refreshTokenTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                        m_logger.LogWarning("NodeRedRuleCreator.OnCheckConnectionTimer lost connection to Node-Red / mosquitto");
                    }
                }
                else
                {
                    // While disconnected, it first connects an MQTT test client (client id is the
                    // user name plus "_TestClient") if the client is not already connected. It
                    // then probes login; a null or empty reply leaves it disconnected until the
                    // next tick.
                    var result = MqttCommunicationResult.ConnectOk;
                    if(!m_mqttCommunication.IsConnected)
                    {
                        result = m_mqttCommunication.Initialize(m_mqttServer, m_mqttPort, m_mqqtUseTls, m_mqttUser, m_mqttPassword, $"{m_mqttUser}_TestClient", null, null, null);
                    }
                    if(result == MqttCommunicationResult.ConnectOk)
                    {
                        string result2 = GetData(Node_Red_Method_Login, Node_Red_Version2);
                        if (!string.IsNullOrEmpty(result2))
                        {
                            // Any other login reply means authorization is required, so the
                            // connection counts as established only if a token is obtained. The
                            // refresh timer is armed with the derived period.
                            if (result2 != Node_Red_No_Authorization)
                            {
                                m_accessToken = GetAuthorizationToken();
                                if (m_accessToken != null)
                                {
                                    m_refreshTime = Refresh_Token_Mult_Factor * m_accessToken.expires_in;
                                    _ = m_refreshTokenTimer?.Change(m_refreshTime, m_refreshTime);
                                    m_bConnected = true;
                                }
                            }
                            else
                            {
                                m_bConnected = true;
                            }
                            if (m_bConnected)
                            {
                                ConnectionChanged?.Invoke(this, new RuleEngineConnectionChangedEventArgs(m_bConnected));
                            }
                            else
                            {
                                m_logger.LogWarning("NodeRedRuleCreator.OnConnecTimer failed to connect to Node-Red");
                            }
                        }
                    }
                    else if(MqttCommunicationResult.AuthorizationFailure == result)
                    {
                        m_logger?.LogWarning("NodeRedRuleCreator mqtt authorization failure for user \"{0}\". Recreate password", m_mqttUser);
                        m_mqttPassword = MqttBrokerUsers.AddUser(m_logger, m_mqttCommunication, m_mqttServer, m_mqttPort, m_mqqtUseTls, m_mqttUser, string.Empty, true, true, true);
                    }
                    else
                    {
                        m_logger?.LogWarning("NodeRedRuleCreator MqttBrokerUsers.CheckMosquittoConnection returns \"{0}\". Broker not running or is (re)starting", result);
                    }
                }
                _ = m_checkConnectionTimer?.Change(ReconnectTimeWait, ReconnectTimeWait);
            }
        }
                
        /// <summary>
        /// Creates a proxy on every call. It requests a one-hour token with the Node-RED scope for
        /// the application service, and may return null, which callers check.
        /// </summary>
        private AuthorizationToken GetAuthorizationToken()
        {
            var authorizationService = new CalnoTor.Utilities.PlatformProxies.AuthorizationServiceProxy(m_logger, S2SEnvironment.SnapSystemDataDirectory);

            return authorizationService.GetAuthorizationToken(S2SEnvironment.ApplicationServiceName, BearerTokenExpirationHours, new string[] { NodeRedAuthorizationScope });
        }

        /// <summary>
        /// Collects the raw JSON text of top-level nodes during deserialization, leaving out the
        /// node whose id matches m_idToRemove. Only reading is supported; Write throws.
        /// </summary>
        private class RootNodeConverter : JsonConverter<RootNode>
        {
            public List<string> Items => m_items;

            private readonly List<string> m_items = new();
            private readonly ILogging m_logger;
            private readonly string m_idToRemove;

            public RootNodeConverter(ILogging logger, string idToRemove)
            {
                m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
                m_idToRemove = idToRemove ?? throw new ArgumentNullException(nameof(idToRemove));
            }

            /// <summary>
            /// Parses the value into a document and keeps its raw text. A failed mapping to
            /// RootNode is swallowed, leaving null, and the raw text is then kept anyway. Text is
            /// dropped only when the node maps and its id matches.
            /// </summary>
            public override RootNode Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                RootNode result = null;
                using (var doc = JsonDocument.ParseValue(ref reader))
                {
                    string data = doc.RootElement.GetRawText();

                    try
                    {
                        result = JsonSerializer.Deserialize<RootNode>(data);
                    }
                    catch (JsonException) { }
                    catch (ArgumentNullException) { }
                    catch (NotSupportedException) { }

                    if (result != null && !string.IsNullOrEmpty(m_idToRemove))
                    {
                        if (result.id != m_idToRemove)
                        {
                            m_items.Add(data);
                        }
                        else
                        {
                            m_logger.LogDebug("Removed node with id {0}", m_idToRemove);
                        }
                    }
                    else
                    {
                        m_items.Add(data);
                    }
                }

                return result;
            }

            public override void Write(Utf8JsonWriter writer, RootNode value, JsonSerializerOptions options)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Builds one tab labelled from the rule id. It holds a comment node listing the actions,
        /// an MQTT-out node at (850,150) and an evaluate-all function at (600,150) wired to it.
        /// Each ANDed group, numbered from 1, adds an optional timer evaluator fed by inject nodes,
        /// an optional trigger setter fed by MQTT-in nodes, and one evaluate-and-store node per
        /// event. All evaluators feed the evaluate-all node, and yPos moves down 50 per input row.
        /// </summary>
        private static Flow CreateFlow(S2SRule s2sRule, string brokerId)
        {
            if (s2sRule == null)
            {
                throw new ArgumentNullException(nameof(s2sRule));
            }

            var flow = new Flow(s2sRule.Id, string.Format(CultureInfo.InvariantCulture, FlowName, s2sRule.Id));
            _ = flow.AddNode(new CommentNode(s2sRule.Name, string.Format(CultureInfo.InvariantCulture, "Do not manually edit this flow!!\nThis flow was generated by the Intelligent Control Application and starts the following actions:\n\n -{0}", string.Join("\n -", s2sRule.ActionNames))));
            var mqttOutId = flow.AddNode(new MqttOutNode("Mqtt Out", 850, 150, brokerId.ToString()));
            var evaluateAllFunctionNode = flow.AddNode(new EvaluateAllFunctionNode(string.Format(CultureInfo.InvariantCulture, "FEvalAll({0})", s2sRule.Id), 600, 150, new List<string>(new string[] { mqttOutId.ToString() }), s2sRule.Actions, s2sRule.EventNumbers, s2sRule.AndsWithTriggers));
            int nAndTrigger = 1;
            int yPos = 150;
            List<string> timeInjectIds = new();
            foreach (var andEvent in s2sRule.AndedEvents)
            {
                var startTime = andEvent.StartTime;
                var endTime = andEvent.EndTime;
                var triggerTime = andEvent.TriggerTime;
                // A timer evaluator is added when the group has months, days of month, days of
                // week, or any of start, end or trigger time. Each time is passed as minute of
                // day, or -1 when absent.
                if (andEvent.Months != null || andEvent.DaysInMonth != null || andEvent.DaysInWeek != null || (startTime != null && endTime == null) || (startTime != null || endTime != null || triggerTime != null))
                {
                    var timerEvaluationNodeId = flow.AddNode(new TimerEvaluationNode(string.Format(CultureInfo.InvariantCulture, "FTimerEval({0})", nAndTrigger), 350, yPos, new List<string>() { evaluateAllFunctionNode.ToString() }, nAndTrigger, andEvent.Months, andEvent.DaysInMonth, andEvent.DaysInWeek, andEvent.TriggerTime != null ? andEvent.TriggerTime.MinuteOfTheDay : -1, andEvent.StartTime != null ? andEvent.StartTime.MinuteOfTheDay : -1, andEvent.EndTime != null ? andEvent.EndTime.MinuteOfTheDay : -1));
                    // A midnight inject is added when calendar limits exist or a start time has no
                    // end time.
                    if (andEvent.Months != null || andEvent.DaysInMonth != null || andEvent.DaysInWeek != null || (startTime != null && endTime == null))
                    {
                        _ = flow.AddNode(new InjectNode("ZeroTime", XPos_Node, yPos, 0, 0, new List<string>() { timerEvaluationNodeId.ToString() }));
                        yPos += YPos_Node_Delta;
                    }
                    // Each time gets its own inject row. For example, a group with only start and
                    // end puts the timer evaluator and StartTime at y=150 and EndTime at y=200,
                    // and leaves yPos at 250.
                    if (startTime != null)
                    {
                        _ = flow.AddNode(new InjectNode("StartTime", XPos_Node, yPos, startTime.Hour, startTime.Minute, new List<string>() { timerEvaluationNodeId.ToString() }));
                        yPos += YPos_Node_Delta;
                    }
                    if (endTime != null)
                    {
                        _ = flow.AddNode(new InjectNode("EndTime", XPos_Node, yPos, endTime.Hour, endTime.Minute, new List<string>() { timerEvaluationNodeId.ToString() }));
                        yPos += YPos_Node_Delta;
                    }
                    if (triggerTime != null)
                    {
                        _ = flow.AddNode(new InjectNode("TriggerTime", XPos_Node, yPos, triggerTime.Hour, triggerTime.Minute, new List<string>() { timerEvaluationNodeId.ToString() }));
                        yPos += YPos_Node_Delta;
                    }
                    // Collected so one startup inject can feed every timer evaluator.
                    timeInjectIds.Add(timerEvaluationNodeId.ToString());
                }

                if (andEvent.Triggers.Count > 0)
                {
                    // The setter sits on the current row, and each trigger gets an MQTT-in node
                    // named with zero-padded numbers, such as "Trigger A1T001".
                    var triggerSetterNodeId = flow.AddNode(new SetTriggerValueNode(string.Format(CultureInfo.InvariantCulture, "FTriggerEval({0})", nAndTrigger), 350, yPos, new List<string>(new string[] { evaluateAllFunctionNode.ToString() }), nAndTrigger));
                    int nTrigger = 1;
                    foreach (var trigger in andEvent.Triggers)
                    {
                        _ = flow.AddNode(new MqttInNode(string.Format(CultureInfo.InvariantCulture, "Trigger A{0}T{1:D3}", nAndTrigger, nTrigger), XPos_Node, yPos, new List<string>(new string[] { triggerSetterNodeId.ToString() }), trigger.Topic, brokerId.ToString()));
                        yPos += YPos_Node_Delta;
                        ++nTrigger;
                    }
                }

                int nAndEvent = 1;
                foreach (var evt in andEvent.Events)
                {
                    // Names pad the event number to three digits; for example, group 2, event 10
                    // gives "Event A2E010". The evaluator and its MQTT-in node share one row.
                    var evtVariableName = string.Format(CultureInfo.InvariantCulture, "Event A{0}E{1:D3}", nAndTrigger, nAndEvent);

                    var evaluationNodeId = flow.AddNode(new EvalAndStoreDataFunctionNode(string.Format(CultureInfo.InvariantCulture, "FEventEval({0},{1})", nAndTrigger, nAndEvent), 350, yPos, new List<string>(new string[] { evaluateAllFunctionNode.ToString() }), nAndTrigger, nAndEvent, evt.Relation, evt.Value));
                    _ = flow.AddNode(new MqttInNode(evtVariableName, XPos_Node, yPos, new List<string>(new string[] { evaluationNodeId.ToString() }), evt.Topic, brokerId.ToString()));
                    yPos += YPos_Node_Delta;

                    ++nAndEvent;
                }

                ++nAndTrigger;
            }

            // Added at (100,100) only when the flow has at least one timer evaluator.
            if (timeInjectIds.Count > 0)
            {
                _ = flow.AddNode(new InjectNode("Startup inject", XPos_Node, YPos_Node, timeInjectIds));
            }

            return flow;
        }

        /// <summary>
        /// The JSON text form is posted as a single flow by AddFlow, AddFlows and UpdateFlow. The
        /// node-list form below is merged into the full configuration by ResetRules.
        /// </summary>
        private static string CreateFlowString(S2SRule s2sRule, string brokerId)
        {
            return CreateFlow(s2sRule, brokerId).GetJsonData();
        }

        private static List<object> CreateFlowDataNodes(S2SRule s2sRule, string brokerId)
        {
            return CreateFlow(s2sRule, brokerId).GetDataNodes();
        }

        /// <summary>
        /// These request helpers pass the current token type and access token, or nulls when no
        /// token is held, along with the method path and API version.
        /// </summary>
        private string GetData(string method, string version)
        {
            return m_nodeRedCommunication.GetData(m_accessToken?.token_type, m_accessToken?.access_token, method, version);
        }

        private string PostData(string method, string data, string mediaType, string version)
        {
            return m_nodeRedCommunication.PostData(m_accessToken?.token_type, m_accessToken?.access_token, method, data, mediaType, version);
        }

        private string DeleteData(string method, string version)
        {
            return m_nodeRedCommunication.DeleteData(m_accessToken?.token_type, m_accessToken?.access_token, method, version);
        }
    }
}
