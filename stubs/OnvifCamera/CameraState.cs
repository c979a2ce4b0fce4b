// Stands in for an ONVIF camera: the state the stand-in camera keeps and answers from
// (device information, one media profile, PTZ position, presets and home position, relay outputs,
// a digital input, auxiliary commands, a motion alarm, an analytics rule and the processor usage).
// Every change of an event property is handed on as a notification.
using System.Globalization;

namespace OnvifCameraStandIn
{
    /// <summary>A pan, tilt and zoom position.</summary>
    public readonly record struct PtzPosition(float Pan, float Tilt, float Zoom)
    {
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", Pan, Tilt, Zoom);
    }

    /// <summary>A preset: token, name and position.</summary>
    public sealed record PtzPreset(string Token, string Name, PtzPosition Position);

    /// <summary>One event message: topic, property operation, source and data items.</summary>
    public sealed record Notification(DateTime UtcTime, string Topic, string PropertyOperation,
        IReadOnlyList<KeyValuePair<string, string>> Source, KeyValuePair<string, string> Data);

    /// <summary>The state of the stand-in camera.</summary>
    public sealed class CameraState
    {
        public const string MotionAlarmTopic = "tns1:VideoSource/MotionAlarm";
        public const string RelayTopic = "tns1:Device/Trigger/Relay";
        public const string DigitalInputTopic = "tns1:Device/Trigger/DigitalInput";
        public const string ProcessorUsageTopic = "tns1:Monitoring/ProcessorUsage";
        public const string CellMotionTopic = "tns1:RuleEngine/CellMotionDetector/Motion";

        private readonly object m_lock = new();
        private readonly Dictionary<string, bool> m_relays = new() { { "Relay_1", false }, { "Relay_2", false } };
        private readonly Dictionary<string, string> m_auxiliaryStates = new();
        private PtzPosition m_position = new(0.25f, -0.1f, 0.5f);
        private bool m_digitalInput;
        private bool m_motion;
        private bool m_ruleActive;
        private float m_processorUsage = 12.5f;

        public string Manufacturer => "Stand-in";
        public string Model => "OnvifCamera";
        public string FirmwareVersion => "1.0.0";
        public string SerialNumber => "SI-0001";
        public string HardwareId => "standin-1";
        public string Hostname => "onvif-standin";
        public string VideoSourceToken => "VideoSource_1";
        public string VideoSourceConfigurationToken => "VideoSourceConfig_1";
        public string ProfileToken => "Profile_1";
        public string ProfileName => "MainStream";
        public string PtzNodeToken => "PTZNode_1";
        public string AnalyticsConfigurationToken => "VideoAnalyticsConfig_1";
        public string DigitalInputToken => "DigitalInput_1";
        public string RuleName => "MotionRule_1";
        public string RuleType => "tt:CellMotionDetector";
        public PtzPosition HomePosition => new(0f, 0f, 0f);

        /// <summary>
        /// The presets are fixed here, and no operation adds, renames or removes one, while a
        /// camera stores presets with SetPreset and drops them with RemovePreset.
        /// </summary>
        public IReadOnlyList<PtzPreset> Presets { get; } = new[]
        {
            new PtzPreset("Preset_1", "Entrance", new PtzPosition(0.5f, 0.2f, 0f)),
            new PtzPreset("Preset_2", "Parking", new PtzPosition(-0.5f, -0.1f, 0.3f)),
        };

        /// <summary>The auxiliary commands (device Misc capabilities and PTZ node), "tt:Name|State".</summary>
        public IReadOnlyList<string> AuxiliaryCommands { get; } = new[] { "tt:Wiper|On", "tt:Wiper|Off", "tt:IRLamp|On", "tt:IRLamp|Off" };

        /// <summary>An event property changed.</summary>
        public event Action<Notification>? Changed;

        public PtzPosition Position { get { lock (m_lock) { return m_position; } } }
        public bool Motion { get { lock (m_lock) { return m_motion; } } }
        public bool DigitalInput { get { lock (m_lock) { return m_digitalInput; } } }
        public IReadOnlyList<string> RelayTokens { get { lock (m_lock) { return m_relays.Keys.ToList(); } } }

        public bool? GetRelay(string token)
        {
            lock (m_lock)
            {
                return m_relays.TryGetValue(token, out bool active) ? active : null;
            }
        }

        /// <summary>State of an auxiliary (e.g. "Wiper" → "On"); null if never set.</summary>
        public string? GetAuxiliary(string name)
        {
            lock (m_lock)
            {
                return m_auxiliaryStates.TryGetValue(name, out string? state) ? state : null;
            }
        }

        /// <summary>
        /// The position is stored at once as given, with no range check, unlike a camera, which
        /// moves over time and keeps to the ranges of its PTZ spaces.
        /// </summary>
        public void MoveTo(PtzPosition position)
        {
            lock (m_lock)
            {
                m_position = position;
            }
        }

        /// <returns>False if there is no such relay.</returns>
        public bool SetRelay(string token, bool active)
        {
            bool changed;
            lock (m_lock)
            {
                if (!m_relays.TryGetValue(token, out bool old))
                {
                    return false;
                }
                m_relays[token] = active;
                changed = old != active;
            }
            if (changed)
            {
                Raise(RelayTopic, "RelayToken", token, "LogicalState", active ? "active" : "inactive");
            }
            return true;
        }

        /// <returns>False if the camera does not know the command.</returns>
        public bool RunAuxiliaryCommand(string command)
        {
            if (!AuxiliaryCommands.Contains(command))
            {
                return false;
            }
            string[] parts = command.Substring(command.IndexOf(':') + 1).Split('|');
            lock (m_lock)
            {
                m_auxiliaryStates[parts[0]] = parts.Length > 1 ? parts[1] : string.Empty;
            }
            return true;
        }

        public void SetMotion(bool on)
        {
            bool changed;
            lock (m_lock) { changed = m_motion != on; m_motion = on; }
            if (changed)
            {
                Raise(MotionAlarmTopic, "Source", VideoSourceToken, "State", Bool(on));
            }
        }

        public void SetDigitalInput(bool on)
        {
            bool changed;
            lock (m_lock) { changed = m_digitalInput != on; m_digitalInput = on; }
            if (changed)
            {
                Raise(DigitalInputTopic, "InputToken", DigitalInputToken, "LogicalState", Bool(on));
            }
        }

        public void SetRule(bool on)
        {
            bool changed;
            lock (m_lock) { changed = m_ruleActive != on; m_ruleActive = on; }
            if (changed)
            {
                Changed?.Invoke(RuleNotification("Changed", on));
            }
        }

        public void SetProcessorUsage(float percent)
        {
            lock (m_lock) { m_processorUsage = percent; }
            Changed?.Invoke(new Notification(DateTime.UtcNow, ProcessorUsageTopic, "Changed",
                Array.Empty<KeyValuePair<string, string>>(), new("Value", percent.ToString(CultureInfo.InvariantCulture))));
        }

        /// <summary>The current value of every event property, as sent to a new pull point ("Initialized").</summary>
        public List<Notification> InitialNotifications()
        {
            // Processor usage gets no Initialized message here, although GetEventProperties
            // declares it a property, while a camera sends one for each property topic when a pull
            // point is created; m_processorUsage is only ever written.
            var list = new List<Notification>();
            DateTime now = DateTime.UtcNow;
            lock (m_lock)
            {
                list.Add(new Notification(now, MotionAlarmTopic, "Initialized", new[] { Item("Source", VideoSourceToken) }, Item("State", Bool(m_motion))));
                list.Add(new Notification(now, DigitalInputTopic, "Initialized", new[] { Item("InputToken", DigitalInputToken) }, Item("LogicalState", Bool(m_digitalInput))));
                foreach (var relay in m_relays)
                {
                    list.Add(new Notification(now, RelayTopic, "Initialized", new[] { Item("RelayToken", relay.Key) }, Item("LogicalState", relay.Value ? "active" : "inactive")));
                }
                list.Add(RuleNotification("Initialized", m_ruleActive));
            }
            return list;
        }

        private Notification RuleNotification(string operation, bool on) =>
            new(DateTime.UtcNow, CellMotionTopic, operation,
                new[] { Item("VideoSourceConfigurationToken", VideoSourceConfigurationToken), Item("VideoAnalyticsConfigurationToken", AnalyticsConfigurationToken), Item("Rule", RuleName) },
                Item("IsMotion", Bool(on)));

        private void Raise(string topic, string sourceName, string sourceValue, string dataName, string dataValue)
        {
            Changed?.Invoke(new Notification(DateTime.UtcNow, topic, "Changed", new[] { Item(sourceName, sourceValue) }, Item(dataName, dataValue)));
        }

        private static KeyValuePair<string, string> Item(string name, string value) => new(name, value);

        private static string Bool(bool value) => value ? "true" : "false";
    }
}
