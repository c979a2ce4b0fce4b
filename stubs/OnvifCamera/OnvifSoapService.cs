// Stands in for an ONVIF camera: answers the SOAP 1.2 operations of the device, device IO, media, media2,
// analytics, event (pull point) and PTZ services from the camera's state. Every operation but the pre-auth ones
// needs a valid WS-UsernameToken (password digest, Created within five minutes of the camera clock);
// otherwise the answer is the fault env:Sender / ter:NotAuthorized. All pull points share one address; the reference
// parameter of a subscription, which comes back as a header block, names it.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace OnvifCameraStandIn
{
    /// <summary>
    /// Answers each SOAP 1.2 request for a simulated ONVIF camera from a CameraState. HandleAsync
    /// parses the envelope and faults malformed ones. Unless the operation is one of the four
    /// pre-auth device calls, it checks the UsernameToken digest. It then dispatches on the
    /// operation's namespace and local name to builders that return an HTTP status and an envelope
    /// string. Ok gives status 200, and Fault gives 400 for env:Sender codes or 500 for
    /// env:Receiver. Pull point subscriptions sit in a concurrent dictionary keyed by an increasing
    /// number. The state's Changed event queues each notification on every subscription, and
    /// PullMessages and Unsubscribe find a subscription by the SubscriptionId header block.
    /// </summary>
    public sealed class OnvifSoapService
    {
        private static readonly XNamespace Env = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace Ter = "http://www.onvif.org/ver10/error";
        private static readonly XNamespace Tt = "http://www.onvif.org/ver10/schema";
        private static readonly XNamespace Tds = "http://www.onvif.org/ver10/device/wsdl";
        private static readonly XNamespace Tmd = "http://www.onvif.org/ver10/deviceIO/wsdl";
        private static readonly XNamespace Tev = "http://www.onvif.org/ver10/events/wsdl";
        private static readonly XNamespace Trt = "http://www.onvif.org/ver10/media/wsdl";
        private static readonly XNamespace Tr2 = "http://www.onvif.org/ver20/media/wsdl";
        private static readonly XNamespace Tan = "http://www.onvif.org/ver20/analytics/wsdl";
        private static readonly XNamespace Tptz = "http://www.onvif.org/ver20/ptz/wsdl";
        private static readonly XNamespace Wsnt = "http://docs.oasis-open.org/wsn/b-2";
        private static readonly XNamespace Wstop = "http://docs.oasis-open.org/wsn/t-1";
        private static readonly XNamespace Wsa = "http://www.w3.org/2005/08/addressing";
        private static readonly XNamespace Sid = "urn:onvif-stand-in:subscription";
        private static readonly XNamespace Tns1 = "http://www.onvif.org/ver10/topics";
        private static readonly XNamespace Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private static readonly XNamespace Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private const string PasswordDigestType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest";
        private const string TopicDialect = "http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet";
        private static readonly TimeSpan AllowedClockSkew = TimeSpan.FromMinutes(5);
        private static readonly TimeSpan LongestPull = TimeSpan.FromMinutes(5);

        private readonly CameraState m_state;
        private readonly string m_user;
        private readonly string m_password;
        private readonly TimeSpan m_clockOffset;
        private readonly Func<string> m_baseUrl;
        private readonly ConcurrentDictionary<string, PullPointSubscription> m_subscriptions = new();
        private int m_nextSubscription;

        /// <param name="baseUrl">Gives "http://localhost:port" of the camera.</param>
        public OnvifSoapService(CameraState state, string user, string password, TimeSpan clockOffset, Func<string> baseUrl)
        {
            m_state = state;
            m_user = user;
            m_password = password;
            m_clockOffset = clockOffset;
            m_baseUrl = baseUrl;
            m_state.Changed += notification =>
            {
                foreach (PullPointSubscription subscription in m_subscriptions.Values)
                {
                    subscription.Enqueue(notification);
                }
            };
        }

        /// <summary>A line for the console (operations that change the camera).</summary>
        public event Action<string>? Log;

        /// <summary>The clock of the camera.</summary>
        public DateTime UtcNow => DateTime.UtcNow + m_clockOffset;

        public int SubscriptionCount => m_subscriptions.Count;

        /// <summary>Answer one SOAP request.</summary>
        /// <returns>HTTP status and the SOAP envelope of the answer.</returns>
        public async Task<(int Status, string Body)> HandleAsync(Stream requestBytes, CancellationToken cancellationToken)
        {
            XDocument request;
            try
            {
                request = XDocument.Load(requestBytes);
            }
            catch (XmlException)
            {
                return Fault("env:Sender", "ter:WellFormed", "Not well formed");
            }

            XElement? operation = request.Root?.Element(Env + "Body")?.Elements().FirstOrDefault();
            if (request.Root?.Name != Env + "Envelope" || operation == null)
            {
                return Fault("env:Sender", "ter:MissingAttr", "No SOAP 1.2 envelope with an operation");
            }

            XElement? header = request.Root.Element(Env + "Header");
            if (!IsPreAuth(operation.Name) && !IsAuthorized(header))
            {
                return Fault("env:Sender", "ter:NotAuthorized", "Sender not Authorized");
            }

            XName name = operation.Name;
            string op = name.LocalName;
            if (name.Namespace == Tds)
            {
                switch (op)
                {
                    case "GetSystemDateAndTime": return Ok(GetSystemDateAndTime());
                    case "GetDeviceInformation":
                        return Ok(new XElement(Tds + "GetDeviceInformationResponse",
                            new XElement(Tds + "Manufacturer", m_state.Manufacturer), new XElement(Tds + "Model", m_state.Model),
                            new XElement(Tds + "FirmwareVersion", m_state.FirmwareVersion), new XElement(Tds + "SerialNumber", m_state.SerialNumber),
                            new XElement(Tds + "HardwareId", m_state.HardwareId)));
                    case "GetHostname":
                        return Ok(new XElement(Tds + "GetHostnameResponse", new XElement(Tds + "HostnameInformation",
                            new XElement(Tt + "FromDHCP", "false"), new XElement(Tt + "Name", m_state.Hostname))));
                    case "GetScopes":
                        return Ok(new XElement(Tds + "GetScopesResponse",
                            Scope("Fixed", "onvif://www.onvif.org/type/video_encoder"), Scope("Fixed", "onvif://www.onvif.org/type/ptz"),
                            Scope("Configurable", "onvif://www.onvif.org/name/" + m_state.Hostname)));
                    case "GetServices": return Ok(GetServices());
                    case "GetServiceCapabilities":
                        return Ok(new XElement(Tds + "GetServiceCapabilitiesResponse", new XElement(Tds + "Capabilities",
                            new XElement(Tds + "Network"), new XElement(Tds + "Security", new XAttribute("UsernameToken", "true")),
                            new XElement(Tds + "System", new XAttribute("DiscoveryResolve", "true")),
                            new XElement(Tds + "Misc", new XAttribute("AuxiliaryCommands", string.Join(' ', m_state.AuxiliaryCommands))))));
                    case "GetRelayOutputs":
                        return Ok(new XElement(Tds + "GetRelayOutputsResponse", m_state.RelayTokens.Select(token =>
                            new XElement(Tds + "RelayOutputs", new XAttribute("token", token), new XElement(Tt + "Properties",
                                new XElement(Tt + "Mode", "Bistable"), new XElement(Tt + "DelayTime", "PT0S"), new XElement(Tt + "IdleState", "open"))))));
                    case "SetRelayOutputState": return SetRelayOutputState(operation);
                    case "SendAuxiliaryCommand": return SendAuxiliaryCommand(operation, Tds);
                }
            }
            else if (name.Namespace == Tmd && op == "GetDigitalInputs")
            {
                return Ok(new XElement(Tmd + "GetDigitalInputsResponse",
                    new XElement(Tmd + "DigitalInputs", new XAttribute("token", m_state.DigitalInputToken), new XAttribute("IdleState", "open"))));
            }
            else if (name.Namespace == Tev)
            {
                switch (op)
                {
                    case "GetServiceCapabilities":
                        return Ok(new XElement(Tev + "GetServiceCapabilitiesResponse", new XElement(Tev + "Capabilities",
                            new XAttribute("WSSubscriptionPolicySupport", "false"), new XAttribute("WSPausableSubscriptionManagerInterfaceSupport", "false"),
                            new XAttribute("MaxNotificationProducers", "0"), new XAttribute("MaxPullPoints", "10"))));
                    case "GetEventProperties": return Ok(GetEventProperties());
                    case "CreatePullPointSubscription": return CreatePullPointSubscription(operation);
                    case "PullMessages": return await PullMessagesAsync(header, operation, cancellationToken);
                }
            }
            else if (name.Namespace == Wsnt && op == "Unsubscribe")
            {
                return Unsubscribe(header);
            }
            else if (name.Namespace == Trt)
            {
                switch (op)
                {
                    case "GetProfiles": return Ok(new XElement(Trt + "GetProfilesResponse", Profile(Trt + "Profiles")));
                    case "GetProfile":
                        return Value(operation, Trt + "ProfileToken") == m_state.ProfileToken ?
                            Ok(new XElement(Trt + "GetProfileResponse", Profile(Trt + "Profile"))) : NoProfile();
                    case "GetStreamUri":
                        // The request's StreamSetup is ignored here, so every transport gets the
                        // same rtsp URL on localhost:554, unlike a camera, which builds the URI
                        // for the requested stream and transport.
                        return Value(operation, Trt + "ProfileToken") == m_state.ProfileToken ?
                            Ok(new XElement(Trt + "GetStreamUriResponse", MediaUri("rtsp://localhost:554/" + m_state.ProfileToken))) : NoProfile();
                    case "GetSnapshotUri":
                        return Value(operation, Trt + "ProfileToken") == m_state.ProfileToken ?
                            Ok(new XElement(Trt + "GetSnapshotUriResponse", MediaUri(m_baseUrl() + "/snapshot.jpg"))) : NoProfile();
                }
            }
            else if (name.Namespace == Tr2 && op == "GetAnalyticsConfigurations")
            {
                return Ok(new XElement(Tr2 + "GetAnalyticsConfigurationsResponse", new XElement(Tr2 + "Configurations",
                    new XAttribute("token", m_state.AnalyticsConfigurationToken), new XElement(Tt + "Name", "Analytics"), new XElement(Tt + "UseCount", "1"))));
            }
            else if (name.Namespace == Tan && (op == "GetSupportedRules" || op == "GetRules"))
            {
                if (Value(operation, Tan + "ConfigurationToken") != m_state.AnalyticsConfigurationToken)
                {
                    return Fault("env:Sender", "ter:InvalidArgVal", "No such analytics configuration", "ter:NoConfig");
                }
                return Ok(op == "GetSupportedRules" ? GetSupportedRules() : new XElement(Tan + "GetRulesResponse",
                    new XElement(Tan + "Rule", new XAttribute("Name", m_state.RuleName), new XAttribute("Type", m_state.RuleType),
                        new XElement(Tt + "Parameters", new XElement(Tt + "SimpleItem", new XAttribute("Name", "MinCount"), new XAttribute("Value", "5"))))));
            }
            else if (name.Namespace == Tptz)
            {
                return Ptz(operation);
            }

            return Fault("env:Receiver", "ter:ActionNotSupported", "Optional Action Not Implemented");
        }

        private (int, string) Ptz(XElement operation)
        {
            string op = operation.Name.LocalName;
            switch (op)
            {
                case "GetNodes": return Ok(new XElement(Tptz + "GetNodesResponse", PtzNode(Tptz + "PTZNode")));
                case "GetNode":
                    return Value(operation, Tptz + "NodeToken") == m_state.PtzNodeToken ?
                        Ok(new XElement(Tptz + "GetNodeResponse", PtzNode(Tptz + "PTZNode"))) :
                        Fault("env:Sender", "ter:InvalidArgVal", "No such PTZ node", "ter:NoEntity");
            }

            if (Value(operation, Tptz + "ProfileToken") != m_state.ProfileToken)
            {
                return NoProfile();
            }

            switch (op)
            {
                case "GetPresets":
                    return Ok(new XElement(Tptz + "GetPresetsResponse", m_state.Presets.Select(preset =>
                        new XElement(Tptz + "Preset", new XAttribute("token", preset.Token), new XElement(Tt + "Name", preset.Name), Position(Tt + "PTZPosition", preset.Position)))));
                // MoveStatus is always IDLE in this stub, because MoveTo sets the position at
                // once, unlike a camera, which reports MOVING while it travels.
                case "GetStatus":
                    return Ok(new XElement(Tptz + "GetStatusResponse", new XElement(Tptz + "PTZStatus", Position(Tt + "Position", m_state.Position),
                        new XElement(Tt + "MoveStatus", new XElement(Tt + "PanTilt", "IDLE"), new XElement(Tt + "Zoom", "IDLE")),
                        new XElement(Tt + "UtcTime", XmlConvert.ToString(UtcNow, XmlDateTimeSerializationMode.Utc)))));
                case "GotoHomePosition":
                    MoveTo(m_state.HomePosition, "home position");
                    return Ok(new XElement(Tptz + "GotoHomePositionResponse"));
                case "GotoPreset":
                    PtzPreset? target = m_state.Presets.FirstOrDefault(preset => preset.Token == Value(operation, Tptz + "PresetToken"));
                    if (target == null)
                    {
                        return Fault("env:Sender", "ter:InvalidArgVal", "No such preset", "ter:NoToken");
                    }
                    MoveTo(target.Position, "preset " + target.Token + " \"" + target.Name + "\"");
                    return Ok(new XElement(Tptz + "GotoPresetResponse"));
                case "AbsoluteMove":
                    // Only the Position element is read, so a Speed in the request has no effect
                    // here, unlike a camera, which moves at the requested speed.
                    MoveTo(ReadVector(operation.Element(Tptz + "Position"), m_state.Position), "absolute position");
                    return Ok(new XElement(Tptz + "AbsoluteMoveResponse"));
                case "RelativeMove":
                    PtzPosition by = ReadVector(operation.Element(Tptz + "Translation"), new PtzPosition());
                    PtzPosition from = m_state.Position;
                    MoveTo(new PtzPosition(from.Pan + by.Pan, from.Tilt + by.Tilt, from.Zoom + by.Zoom), "relative move");
                    return Ok(new XElement(Tptz + "RelativeMoveResponse"));
                // The stub does nothing on Stop, because no move in it runs over time, unlike a
                // camera, where Stop halts a movement still in progress.
                case "Stop":
                    return Ok(new XElement(Tptz + "StopResponse"));
                case "SendAuxiliaryCommand":
                    return SendAuxiliaryCommand(operation, Tptz);
            }
            return Fault("env:Receiver", "ter:ActionNotSupported", "Optional Action Not Implemented");
        }

        #region operations

        /// <summary>
        /// DateTimeType Manual and the UTC0 time zone are fixed in this stub, unlike a camera,
        /// which reports its own time settings.
        /// </summary>
        private XElement GetSystemDateAndTime()
        {
            DateTime now = UtcNow;
            return new XElement(Tds + "GetSystemDateAndTimeResponse", new XElement(Tds + "SystemDateAndTime",
                new XElement(Tt + "DateTimeType", "Manual"), new XElement(Tt + "DaylightSavings", "false"),
                new XElement(Tt + "TimeZone", new XElement(Tt + "TZ", "UTC0")),
                new XElement(Tt + "UTCDateTime",
                    new XElement(Tt + "Time", new XElement(Tt + "Hour", now.Hour), new XElement(Tt + "Minute", now.Minute), new XElement(Tt + "Second", now.Second)),
                    new XElement(Tt + "Date", new XElement(Tt + "Year", now.Year), new XElement(Tt + "Month", now.Month), new XElement(Tt + "Day", now.Day)))));
        }

        private XElement GetServices()
        {
            string url = m_baseUrl();
            XElement Service(XNamespace ns, string path, int major, int minor) => new(Tds + "Service",
                new XElement(Tds + "Namespace", ns.NamespaceName), new XElement(Tds + "XAddr", url + path),
                new XElement(Tds + "Version", new XElement(Tt + "Major", major), new XElement(Tt + "Minor", minor)));
            return new XElement(Tds + "GetServicesResponse",
                Service(Tds, "/onvif/device_service", 2, 60), Service(Tmd, "/onvif/deviceio_service", 2, 60),
                Service(Trt, "/onvif/media_service", 2, 60), Service(Tr2, "/onvif/media2_service", 2, 60),
                Service(Tev, "/onvif/event_service", 2, 60), Service(Tan, "/onvif/analytics_service", 2, 60),
                Service(Tptz, "/onvif/ptz_service", 2, 60));
        }

        private (int, string) SetRelayOutputState(XElement operation)
        {
            string? token = Value(operation, Tds + "RelayOutputToken");
            string? state = Value(operation, Tds + "LogicalState");
            if (token == null || m_state.GetRelay(token) == null)
            {
                return Fault("env:Sender", "ter:InvalidArgVal", "No such relay output", "ter:RelayToken");
            }
            if (state != "active" && state != "inactive")
            {
                return Fault("env:Sender", "ter:InvalidArgVal", "Logical state must be active or inactive", "ter:ModeError");
            }
            m_state.SetRelay(token, state == "active");
            Log?.Invoke($"relay {token} {state}");
            return Ok(new XElement(Tds + "SetRelayOutputStateResponse"));
        }

        private (int, string) SendAuxiliaryCommand(XElement operation, XNamespace service)
        {
            string command = Value(operation, service + "AuxiliaryData") ?? Value(operation, service + "AuxiliaryCommand") ?? string.Empty;
            if (!m_state.RunAuxiliaryCommand(command))
            {
                return Fault("env:Sender", "ter:InvalidArgVal", "Auxiliary command not supported", "ter:AuxiliaryDataNotSupported");
            }
            Log?.Invoke($"auxiliary command {command}");
            string answer = service == Tds ? "AuxiliaryCommandResponse" : "AuxiliaryResponse";
            return Ok(new XElement(service + "SendAuxiliaryCommandResponse", new XElement(service + answer, command)));
        }

        private XElement GetEventProperties()
        {
            XElement Topic(string path, (string Name, string Type)[] source, (string Name, string Type) data, bool property)
            {
                string[] parts = path.Split('/');
                XElement leaf = new(Tns1 + parts[^1], new XAttribute(Wstop + "topic", "true"),
                    new XElement(Tt + "MessageDescription", new XAttribute("IsProperty", property ? "true" : "false"),
                        new XElement(Tt + "Source", source.Select(item => SimpleItemDescription(item.Name, item.Type))),
                        new XElement(Tt + "Data", SimpleItemDescription(data.Name, data.Type))));
                for (int i = parts.Length - 2; i >= 0; i--)
                {
                    leaf = new XElement(Tns1 + parts[i], leaf);
                }
                return leaf;
            }

            var topics = new[]
            {
                Topic("VideoSource/MotionAlarm", new[] { ("Source", "tt:ReferenceToken") }, ("State", "xs:boolean"), true),
                Topic("Device/Trigger/Relay", new[] { ("RelayToken", "tt:ReferenceToken") }, ("LogicalState", "tt:RelayLogicalState"), true),
                Topic("Device/Trigger/DigitalInput", new[] { ("InputToken", "tt:ReferenceToken") }, ("LogicalState", "xs:boolean"), true),
                Topic("Monitoring/ProcessorUsage", Array.Empty<(string, string)>(), ("Value", "xs:float"), true),
                Topic("RuleEngine/CellMotionDetector/Motion", new[] { ("VideoSourceConfigurationToken", "tt:ReferenceToken"),
                    ("VideoAnalyticsConfigurationToken", "tt:ReferenceToken"), ("Rule", "xs:string") }, ("IsMotion", "xs:boolean"), true),
            };

            // merge the branches that share their root (e.g. Device/Trigger/Relay and Device/Trigger/DigitalInput)
            var set = new XElement(Wstop + "TopicSet");
            foreach (XElement topic in topics)
            {
                Merge(set, topic);
            }

            return new XElement(Tev + "GetEventPropertiesResponse",
                new XElement(Tev + "TopicNamespaceLocation", "http://www.onvif.org/onvif/ver10/topics/topicns.xml"),
                new XElement(Wsnt + "FixedTopicSet", "true"), set,
                new XElement(Wsnt + "TopicExpressionDialect", TopicDialect),
                new XElement(Tev + "MessageContentFilterDialect", "http://www.onvif.org/ver10/tev/messageContentFilter/ItemFilter"),
                new XElement(Tev + "MessageContentSchemaLocation", "http://www.onvif.org/onvif/ver10/schema/onvif.xsd"));
        }

        private static void Merge(XElement parent, XElement branch)
        {
            XElement? existing = parent.Element(branch.Name);
            if (existing == null || branch.Element(Tt + "MessageDescription") != null)
            {
                parent.Add(branch);
                return;
            }
            foreach (XElement child in branch.Elements().ToList())
            {
                Merge(existing, child);
            }
        }

        private XElement GetSupportedRules()
        {
            return new XElement(Tan + "GetSupportedRulesResponse", new XElement(Tan + "SupportedRules",
                new XElement(Tt + "RuleContentSchemaLocation", "http://www.onvif.org/ver10/schema/onvif.xsd"),
                new XElement(Tt + "RuleDescription", new XAttribute("Name", m_state.RuleType),
                    new XElement(Tt + "Parameters", SimpleItemDescription("MinCount", "xs:integer")),
                    new XElement(Tt + "Messages", new XAttribute("IsProperty", "true"),
                        new XElement(Tt + "Source", SimpleItemDescription("VideoSourceConfigurationToken", "tt:ReferenceToken"),
                            SimpleItemDescription("VideoAnalyticsConfigurationToken", "tt:ReferenceToken"), SimpleItemDescription("Rule", "xs:string")),
                        new XElement(Tt + "Data", SimpleItemDescription("IsMotion", "xs:boolean")),
                        new XElement(Tt + "ParentTopic", "tns1:RuleEngine/CellMotionDetector/Motion")))));
        }

        private (int, string) CreatePullPointSubscription(XElement operation)
        {
            foreach (var stale in m_subscriptions.Where(pair => pair.Value.Expired).ToList())
            {
                m_subscriptions.TryRemove(stale.Key, out _);
            }

            TimeSpan keepAlive = TimeSpan.FromSeconds(60);
            // Only InitialTerminationTime is read from the request, so any Filter is ignored.
            // Through the Changed handler, every subscription gets every notification, unlike a
            // camera, which passes on only the topics that match the subscription's filter.
            string? initial = Value(operation, Tev + "InitialTerminationTime");
            if (!string.IsNullOrWhiteSpace(initial))
            {
                try
                {
                    keepAlive = initial.TrimStart().StartsWith('P') ? XmlConvert.ToTimeSpan(initial.Trim()) :
                        XmlConvert.ToDateTime(initial.Trim(), XmlDateTimeSerializationMode.Utc) - UtcNow;
                }
                catch (FormatException)
                {
                    return Fault("env:Sender", "ter:InvalidArgVal", "Invalid termination time", "wsntw:UnacceptableInitialTerminationTimeFault");
                }
            }

            string id = Interlocked.Increment(ref m_nextSubscription).ToString(CultureInfo.InvariantCulture);
            var subscription = new PullPointSubscription(id, keepAlive);
            foreach (Notification notification in m_state.InitialNotifications())
            {
                subscription.Enqueue(notification);
            }
            m_subscriptions[id] = subscription;
            Log?.Invoke($"pull point {id} created");

            return Ok(new XElement(Tev + "CreatePullPointSubscriptionResponse",
                new XElement(Tev + "SubscriptionReference", new XElement(Wsa + "Address", m_baseUrl() + "/onvif/subscription"),
                    new XElement(Wsa + "ReferenceParameters", new XElement(Sid + "SubscriptionId", id))),
                new XElement(Wsnt + "CurrentTime", XmlConvert.ToString(UtcNow, XmlDateTimeSerializationMode.Utc)),
                new XElement(Wsnt + "TerminationTime", XmlConvert.ToString(subscription.TerminationTime + m_clockOffset, XmlDateTimeSerializationMode.Utc))));
        }

        private async Task<(int, string)> PullMessagesAsync(XElement? header, XElement operation, CancellationToken cancellationToken)
        {
            PullPointSubscription? subscription = FindSubscription(header);
            if (subscription == null)
            {
                return Fault("env:Sender", "ter:InvalidArgVal", "No such subscription", "wsrf-rw:ResourceUnknownFault");
            }

            TimeSpan timeout = TimeSpan.FromSeconds(10);
            int limit = 100;
            try
            {
                timeout = XmlConvert.ToTimeSpan(Value(operation, Tev + "Timeout")?.Trim() ?? "PT10S");
                limit = int.Parse(Value(operation, Tev + "MessageLimit") ?? "100", CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return Fault("env:Sender", "ter:InvalidArgVal", "Invalid timeout or message limit");
            }

            List<Notification> notifications = await subscription.PullAsync(timeout < LongestPull ? timeout : LongestPull, limit, cancellationToken);
            return Ok(new XElement(Tev + "PullMessagesResponse",
                new XElement(Tev + "CurrentTime", XmlConvert.ToString(UtcNow, XmlDateTimeSerializationMode.Utc)),
                new XElement(Tev + "TerminationTime", XmlConvert.ToString(subscription.TerminationTime + m_clockOffset, XmlDateTimeSerializationMode.Utc)),
                notifications.Select(NotificationMessage)));
        }

        private (int, string) Unsubscribe(XElement? header)
        {
            PullPointSubscription? subscription = FindSubscription(header);
            if (subscription == null || !m_subscriptions.TryRemove(subscription.Id, out _))
            {
                return Fault("env:Sender", "ter:InvalidArgVal", "No such subscription", "wsrf-rw:ResourceUnknownFault");
            }
            Log?.Invoke($"pull point {subscription.Id} unsubscribed");
            return Ok(new XElement(Wsnt + "UnsubscribeResponse"));
        }

        #endregion operations

        #region helpers

        private static bool IsPreAuth(XName operation)
        {
            // GetHostname is asked without credentials by the discovery, which names the camera with it.
            return operation == Tds + "GetSystemDateAndTime" || operation == Tds + "GetHostname" ||
                operation == Tds + "GetServices" || operation == Tds + "GetServiceCapabilities";
        }

        private bool IsAuthorized(XElement? header)
        {
            XElement? token = header?.Element(Wsse + "Security")?.Element(Wsse + "UsernameToken");
            string? user = token?.Element(Wsse + "Username")?.Value;
            XElement? password = token?.Element(Wsse + "Password");
            string? nonce = token?.Element(Wsse + "Nonce")?.Value;
            string? created = token?.Element(Wsu + "Created")?.Value;
            if (user != m_user || password == null || nonce == null || created == null ||
                (string?)password.Attribute("Type") != PasswordDigestType)
            {
                return false;
            }

            try
            {
                DateTime createdTime = XmlConvert.ToDateTime(created.Trim(), XmlDateTimeSerializationMode.Utc);
                if ((createdTime - UtcNow).Duration() > AllowedClockSkew)
                {
                    return false;
                }
                byte[] nonceBytes = Convert.FromBase64String(nonce.Trim());
                byte[] digest = SHA1.HashData(nonceBytes.Concat(Encoding.UTF8.GetBytes(created + m_password)).ToArray());
                return CryptographicOperations.FixedTimeEquals(digest, Convert.FromBase64String(password.Value.Trim()));
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private PullPointSubscription? FindSubscription(XElement? header)
        {
            string id = header?.Element(Sid + "SubscriptionId")?.Value.Trim() ?? string.Empty;
            return m_subscriptions.TryGetValue(id, out PullPointSubscription? subscription) && !subscription.Expired ? subscription : null;
        }

        private void MoveTo(PtzPosition position, string what)
        {
            m_state.MoveTo(position);
            Log?.Invoke($"PTZ moved to {what} {position}");
        }

        private static string? Value(XElement operation, XName child) => operation.Element(child)?.Value.Trim();

        private static PtzPosition ReadVector(XElement? vector, PtzPosition fallback)
        {
            XElement? panTilt = vector?.Element(Tt + "PanTilt");
            XElement? zoom = vector?.Element(Tt + "Zoom");
            float Read(XElement? element, string attribute, float old) =>
                element?.Attribute(attribute) is XAttribute a ? XmlConvert.ToSingle(a.Value) : old;
            return new PtzPosition(Read(panTilt, "x", fallback.Pan), Read(panTilt, "y", fallback.Tilt), Read(zoom, "x", fallback.Zoom));
        }

        private static XElement Position(XName name, PtzPosition position) => new(name,
            new XElement(Tt + "PanTilt", new XAttribute("x", XmlConvert.ToString(position.Pan)), new XAttribute("y", XmlConvert.ToString(position.Tilt))),
            new XElement(Tt + "Zoom", new XAttribute("x", XmlConvert.ToString(position.Zoom))));

        private XElement Profile(XName name) => new(name, new XAttribute("token", m_state.ProfileToken), new XAttribute("fixed", "true"),
            new XElement(Tt + "Name", m_state.ProfileName),
            new XElement(Tt + "VideoSourceConfiguration", new XAttribute("token", m_state.VideoSourceConfigurationToken),
                new XElement(Tt + "Name", "VideoSource"), new XElement(Tt + "UseCount", "1"), new XElement(Tt + "SourceToken", m_state.VideoSourceToken),
                new XElement(Tt + "Bounds", new XAttribute("x", "0"), new XAttribute("y", "0"), new XAttribute("width", "1920"), new XAttribute("height", "1080"))),
            new XElement(Tt + "PTZConfiguration", new XAttribute("token", "PTZConfig_1"), new XElement(Tt + "Name", "PTZ"),
                new XElement(Tt + "UseCount", "1"), new XElement(Tt + "NodeToken", m_state.PtzNodeToken)));

        private XElement PtzNode(XName name) => new(name, new XAttribute("token", m_state.PtzNodeToken), new XAttribute("FixedHomePosition", "false"),
            new XElement(Tt + "Name", "PTZ"), new XElement(Tt + "SupportedPTZSpaces"),
            new XElement(Tt + "MaximumNumberOfPresets", "16"), new XElement(Tt + "HomeSupported", "true"),
            m_state.AuxiliaryCommands.Select(command => new XElement(Tt + "AuxiliaryCommands", command)));

        private static XElement MediaUri(string uri) => new(Trt + "MediaUri", new XElement(Tt + "Uri", uri),
            new XElement(Tt + "InvalidAfterConnect", "false"), new XElement(Tt + "InvalidAfterReboot", "false"), new XElement(Tt + "Timeout", "PT0S"));

        private static XElement Scope(string definition, string item) =>
            new(Tds + "Scopes", new XElement(Tt + "ScopeDef", definition), new XElement(Tt + "ScopeItem", item));

        private static XElement SimpleItemDescription(string name, string type) =>
            new(Tt + "SimpleItemDescription", new XAttribute("Name", name), new XAttribute("Type", type));

        private XElement NotificationMessage(Notification notification) => new(Wsnt + "NotificationMessage",
            new XElement(Wsnt + "Topic", new XAttribute("Dialect", TopicDialect), notification.Topic),
            new XElement(Wsnt + "Message", new XElement(Tt + "Message",
                new XAttribute("UtcTime", XmlConvert.ToString(notification.UtcTime + m_clockOffset, XmlDateTimeSerializationMode.Utc)),
                new XAttribute("PropertyOperation", notification.PropertyOperation),
                new XElement(Tt + "Source", notification.Source.Select(item => SimpleItem(item))),
                new XElement(Tt + "Data", SimpleItem(notification.Data)))));

        private static XElement SimpleItem(KeyValuePair<string, string> item) =>
            new(Tt + "SimpleItem", new XAttribute("Name", item.Key), new XAttribute("Value", item.Value));

        private (int, string) NoProfile() => Fault("env:Sender", "ter:InvalidArgVal", "No such profile", "ter:NoProfile");

        private static (int, string) Ok(XElement body) => (200, Envelope(body));

        private static (int, string) Fault(string code, string subcode, string reason, string? subsubcode = null)
        {
            XElement sub = new(Env + "Subcode", new XElement(Env + "Value", subcode));
            if (subsubcode != null)
            {
                sub.Add(new XElement(Env + "Subcode", new XElement(Env + "Value", subsubcode)));
            }
            XElement fault = new(Env + "Fault",
                new XElement(Env + "Code", new XElement(Env + "Value", code), sub),
                new XElement(Env + "Reason", new XElement(Env + "Text", new XAttribute(XNamespace.Xml + "lang", "en"), reason)));
            return (code == "env:Receiver" ? 500 : 400, Envelope(fault));
        }

        private static string Envelope(XElement body)
        {
            var envelope = new XElement(Env + "Envelope",
                new XAttribute(XNamespace.Xmlns + "env", Env), new XAttribute(XNamespace.Xmlns + "ter", Ter),
                new XAttribute(XNamespace.Xmlns + "tt", Tt), new XAttribute(XNamespace.Xmlns + "tds", Tds),
                new XAttribute(XNamespace.Xmlns + "tmd", Tmd), new XAttribute(XNamespace.Xmlns + "tev", Tev),
                new XAttribute(XNamespace.Xmlns + "trt", Trt), new XAttribute(XNamespace.Xmlns + "tr2", Tr2),
                new XAttribute(XNamespace.Xmlns + "tan", Tan), new XAttribute(XNamespace.Xmlns + "tptz", Tptz),
                new XAttribute(XNamespace.Xmlns + "wsnt", Wsnt), new XAttribute(XNamespace.Xmlns + "wstop", Wstop),
                new XAttribute(XNamespace.Xmlns + "wsa", Wsa), new XAttribute(XNamespace.Xmlns + "tns1", Tns1),
                new XAttribute(XNamespace.Xmlns + "xs", "http://www.w3.org/2001/XMLSchema"),
                new XElement(Env + "Body", body));
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting);
        }

        #endregion helpers
    }
}
