// Stands in for a PRAESENSA / Brivavia controller: the system it controls (zones, zone groups, messages, chimes,
// audio inputs, BGM channels with per-zone volume and routing, virtual control inputs, units, calls, faults and
// alarms) and the rules by which open-interface commands change it. Every change is handed out as a Note;
// the sessions pass on to each client what it subscribed to.
namespace PaController;

public sealed class ControllerState
{
    public const int MinimumVolume = -96;
    public const int MaximumVolume = 0;
    public const int VolumeStep = 3;
    private const uint MinimumCallPriority = 32;
    private const uint MaximumCallPriority = 255;
    private const uint MinimumAlarmPriority = 224;

    private readonly object m_lock = new();
    /// <summary>
    /// The zones, zone groups, messages, chimes, audio inputs, background music channels, virtual
    /// control inputs and units below are a fixed set built into this stub, whereas a real
    /// controller takes these names from the configuration loaded into it.
    /// </summary>
    private readonly List<string> m_zones = new() { "Entrance", "Reception", "Office 1", "Office 2", "Canteen", "Car park" };
    private readonly Dictionary<string, List<string>> m_zoneGroups = new()
    {
        ["Ground floor"] = new() { "Entrance", "Reception", "Canteen" },
        ["First floor"] = new() { "Office 1", "Office 2" },
        ["Outside"] = new() { "Car park" },
    };
    private readonly List<string> m_messages = new() { "Evacuation", "Alert", "Test tone", "Closing time" };
    private readonly List<string> m_chimes = new() { "Chime up", "Chime down", "Attention" };
    private readonly List<string> m_audioInputs = new() { "Call station 1", "Music input 1", "Music input 2" };
    private readonly Dictionary<string, List<string>> m_bgmRouting = new()
    {
        ["Music 1"] = new() { "Entrance", "Reception", "Canteen" },
        ["Music 2"] = new() { "Office 1", "Office 2" },
    };
    private readonly Dictionary<string, int> m_volume = new();
    private readonly Dictionary<string, bool> m_vcis = new() { ["Fire detected"] = false, ["Doors open"] = false, ["Shop closing"] = false };
    private readonly List<string> m_units = new() { "PRA-SCL Controller", "PRA-AMP8 Amplifier 1", "PRA-CSLD Call station 1" };
    private readonly HashSet<string> m_connectedUnits;
    private readonly Dictionary<uint, Call> m_calls = new();
    private readonly SortedDictionary<uint, Fault> m_faults = new();
    private readonly HashSet<string> m_faultyZones = new();
    private uint m_nextCallId = 1;
    private uint m_nextEventId = 1;
    private AlarmLevel m_evacuation = AlarmLevel.Inactive;
    private AlarmLevel m_faultAlarm = AlarmLevel.Inactive;
    private TimeSpan m_clockOffset = TimeSpan.Zero;

    public ControllerState()
    {
        foreach (var zone in m_zones)
        {
            m_volume[zone] = -12;
        }
        m_connectedUnits = new HashSet<string>(m_units);
    }

    /// <summary>Hands out changes that no command caused (call progress, tester input).</summary>
    public Action<IReadOnlyList<Note>>? Publish { get; set; }

    /// <summary>How long a chime, a message or a call's start takes.</summary>
    public TimeSpan PhaseDuration { get; set; } = TimeSpan.FromMilliseconds(500);

    /// <summary>
    /// The configuration id, release and protocol version are fixed values in this stub, whereas a
    /// real controller reports those of its own configuration and software.
    /// </summary>
    public uint ConfigurationId { get; } = 1;
    public string Release { get; } = "1.0.0";
    public string ProtocolVersion { get; } = "1.0";

    /// <summary>The controller's clock, as last set through the open interface.</summary>
    public DateTime Now { get { lock (m_lock) { return DateTime.Now + m_clockOffset; } } }

    #region names
    public Reply ZoneNames(string group)
    {
        lock (m_lock)
        {
            if (string.IsNullOrEmpty(group)) return Names(m_zones);
            return m_zoneGroups.TryGetValue(group, out var zones) ? Names(zones) : Reply.Fail(OiError.InvalidParameters);
        }
    }
    public Reply ZoneGroupNames() { lock (m_lock) { return Names(m_zoneGroups.Keys); } }
    public Reply MessageNames() { lock (m_lock) { return Names(m_messages); } }
    public Reply ChimeNames() { lock (m_lock) { return Names(m_chimes); } }
    public Reply AudioInputNames() { lock (m_lock) { return Names(m_audioInputs); } }
    public Reply BgmChannelNames() { lock (m_lock) { return Names(m_bgmRouting.Keys); } }
    public Reply VirtualControlInputNames() { lock (m_lock) { return Names(m_vcis.Keys); } }
    public Reply ConfiguredUnits() { lock (m_lock) { return new Reply(ReplyKind.Units, OiError.Ok, Text: string.Join(",", m_units)); } }
    public Reply ConnectedUnits() { lock (m_lock) { return new Reply(ReplyKind.Units, OiError.Ok, Text: string.Join(",", m_units.Where(m_connectedUnits.Contains))); } }

    private static Reply Names(IEnumerable<string> names) => new(ReplyKind.Names, OiError.Ok, Text: string.Join(",", names));
    #endregion

    #region subscriptions
    /// <summary>The zones named (zone groups stand for their zones), or null when a name is unknown.</summary>
    public List<string>? Zones(string csv)
    {
        lock (m_lock)
        {
            return ExpandZones(csv);
        }
    }
    public bool IsBgmChannel(string channel) { lock (m_lock) { return m_bgmRouting.ContainsKey(channel); } }
    public List<string>? VirtualControlInputs(string csv)
    {
        lock (m_lock)
        {
            var names = Split(csv);
            return names.Count > 0 && names.All(m_vcis.ContainsKey) ? names : null;
        }
    }
    #endregion

    #region calls
    public Reply CreateCall(int owner, CallRequest request)
    {
        lock (m_lock)
        {
            var zones = ExpandZones(request.Routing);
            var messages = Split(request.Messages);
            bool valid = zones != null
                && request.Priority >= MinimumCallPriority && request.Priority <= MaximumCallPriority
                && (request.StartChime.Length == 0 || m_chimes.Contains(request.StartChime))
                && (request.EndChime.Length == 0 || m_chimes.Contains(request.EndChime))
                && (request.AudioInput.Length == 0 ? !request.LiveSpeech : m_audioInputs.Contains(request.AudioInput))
                && messages.All(m_messages.Contains)
                && (messages.Count > 0 || request.LiveSpeech || request.StartChime.Length > 0 || request.EndChime.Length > 0);
            if (!valid)
            {
                return Reply.Fail(OiError.InvalidParameters);
            }
            var call = new Call(m_nextCallId++, owner, request, zones!, messages);
            m_calls.Add(call.Id, call);
            return new Reply(ReplyKind.CallId, OiError.Ok, call.Id);
        }
    }

    public Reply StartCall(uint callId, List<Note> notes)
    {
        lock (m_lock)
        {
            if (!m_calls.TryGetValue(callId, out var call)) return Reply.Fail(OiError.CallNoLongerExists);
            if (call.Phase != CallPhase.Idle) return Reply.Fail(OiError.InvalidParameters);
            call.PlaysLeft = call.Request.Repeat;
            Enter(call, CallPhase.Start, notes);
            notes.Add(new ResourcesNote(true, call.Request.Priority, call.Id, call.Zones.ToList()));
            return Reply.Ok;
        }
    }

    public Reply StopCall(uint callId, List<Note> notes)
    {
        lock (m_lock)
        {
            if (!m_calls.TryGetValue(callId, out var call)) return Reply.Fail(OiError.CallNoLongerExists);
            Stop(call, notes);
            return Reply.Ok;
        }
    }

    public Reply AbortCall(uint callId, List<Note> notes)
    {
        lock (m_lock)
        {
            if (!m_calls.TryGetValue(callId, out var call)) return Reply.Fail(OiError.CallNoLongerExists);
            Enter(call, CallPhase.Abort, notes);
            return Reply.Ok;
        }
    }

    public Reply CancelAll(int owner, List<Note> notes)
    {
        lock (m_lock)
        {
            foreach (var call in m_calls.Values.Where(c => c.Owner == owner).ToList())
            {
                Stop(call, notes);
            }
            return Reply.Ok;
        }
    }

    public Reply CancelLast(int owner, List<Note> notes)
    {
        lock (m_lock)
        {
            var last = m_calls.Values.Where(c => c.Owner == owner && !c.Stopping).OrderBy(c => c.Id).LastOrDefault();
            if (last == null) return Reply.Fail(OiError.CallNoLongerExists);
            Stop(last, notes);
            return Reply.Ok;
        }
    }

    public Reply AddToCall(uint callId, string routing, List<Note> notes)
    {
        lock (m_lock)
        {
            if (!m_calls.TryGetValue(callId, out var call)) return Reply.Fail(OiError.CallNoLongerExists);
            var zones = ExpandZones(routing);
            if (zones == null) return Reply.Fail(OiError.InvalidParameters);
            var added = zones.Where(z => !call.Zones.Contains(z)).ToList();
            call.Zones.AddRange(added);
            if (call.Phase != CallPhase.Idle && added.Count > 0)
            {
                notes.Add(new ResourcesNote(true, call.Request.Priority, call.Id, added));
            }
            return Reply.Ok;
        }
    }

    public Reply RemoveFromCall(uint callId, string routing, List<Note> notes)
    {
        lock (m_lock)
        {
            if (!m_calls.TryGetValue(callId, out var call)) return Reply.Fail(OiError.CallNoLongerExists);
            var zones = ExpandZones(routing);
            if (zones == null) return Reply.Fail(OiError.InvalidParameters);
            var removed = zones.Where(call.Zones.Contains).ToList();
            call.Zones.RemoveAll(removed.Contains);
            if (call.Phase != CallPhase.Idle && removed.Count > 0)
            {
                notes.Add(new ResourcesNote(false, call.Request.Priority, call.Id, removed));
            }
            if (call.Zones.Count == 0)
            {
                Enter(call, CallPhase.End, notes);
            }
            return Reply.Ok;
        }
    }

    private void Stop(Call call, List<Note> notes)
    {
        if (call.Stopping) return;
        call.Stopping = true;
        if (call.Phase == CallPhase.Idle || call.Request.EndChime.Length == 0)
        {
            Enter(call, CallPhase.End, notes);
        }
        else if (call.Phase != CallPhase.EndChime)
        {
            Enter(call, CallPhase.EndChime, notes);
        }
    }

    /// <summary>Moves a call on once its current phase has taken its time.</summary>
    private void Advance(Call call)
    {
        var notes = new List<Note>();
        lock (m_lock)
        {
            if (!m_calls.ContainsKey(call.Id)) return;
            switch (call.Phase)
            {
                case CallPhase.Start:
                    Enter(call, call.Request.StartChime.Length > 0 ? CallPhase.StartChime : Body(call), notes);
                    break;
                case CallPhase.StartChime:
                    Enter(call, Body(call), notes);
                    break;
                case CallPhase.Messages:
                    if (call.PlaysLeft == 0 || --call.PlaysLeft > 0)
                    {
                        Schedule(call, call.Messages.Count); // 0: played until stopped
                    }
                    else
                    {
                        Enter(call, call.Request.LiveSpeech ? CallPhase.LiveSpeech : Ending(call), notes);
                    }
                    break;
                case CallPhase.EndChime:
                    Enter(call, CallPhase.End, notes);
                    break;
            }
        }
        Publish?.Invoke(notes);
    }

    private static CallPhase Body(Call call) =>
        call.Messages.Count > 0 ? CallPhase.Messages : call.Request.LiveSpeech ? CallPhase.LiveSpeech : Ending(call);

    private static CallPhase Ending(Call call) => call.Request.EndChime.Length > 0 ? CallPhase.EndChime : CallPhase.End;

    private void Enter(Call call, CallPhase phase, List<Note> notes)
    {
        bool started = call.Phase != CallPhase.Idle;
        call.Phase = phase;
        notes.Add(new CallNote(call.Id, phase, call.Owner));
        switch (phase)
        {
            case CallPhase.Start:
            case CallPhase.StartChime:
            case CallPhase.EndChime:
                Schedule(call, 1);
                break;
            case CallPhase.Messages:
                // A message phase lasts one PhaseDuration for each message, so a call with two
                // messages plays for two phases whatever the messages hold, whereas a real
                // controller plays each message for as long as its recording lasts.
                Schedule(call, call.Messages.Count);
                break;
            case CallPhase.End:
            case CallPhase.Abort:
                call.Timer?.Dispose();
                m_calls.Remove(call.Id);
                if (started && call.Zones.Count > 0)
                {
                    notes.Add(new ResourcesNote(false, call.Request.Priority, call.Id, call.Zones.ToList()));
                }
                break;
        }
    }

    private void Schedule(Call call, int phases)
    {
        call.Timer ??= new Timer(_ => Advance(call));
        // Each phase here is only a timer running for a set multiple of PhaseDuration, and no
        // audio plays at all, whereas a real controller moves a call on as its chimes, messages
        // and speech actually finish playing.
        call.Timer.Change(PhaseDuration * phases, Timeout.InfiniteTimeSpan);
    }
    #endregion

    #region faults and alarms
    /// <summary>A fault reported through the open interface or by hand; a zone's name as text puts that zone in fault.</summary>
    public Reply ReportFault(string description, List<Note> notes)
    {
        lock (m_lock)
        {
            if (string.IsNullOrWhiteSpace(description)) return Reply.Fail(OiError.InvalidParameters);
            var fault = new Fault(m_nextEventId++, description, DateTime.Now + m_clockOffset);
            m_faults.Add(fault.Id, fault);
            notes.Add(FaultNote(FaultStep.New, fault));
            if (m_zones.Contains(description) && m_faultyZones.Add(description))
            {
                notes.Add(new ResourceFaultNote(true, new[] { description }));
            }
            UpdateFaultAlarm(notes);
            return new Reply(ReplyKind.FaultId, OiError.Ok, fault.Id);
        }
    }

    public Reply AcknowledgeFault(uint eventId, List<Note> notes)
    {
        lock (m_lock)
        {
            if (!m_faults.TryGetValue(eventId, out var fault)) return Reply.Fail(OiError.InvalidParameters);
            Acknowledge(fault, notes);
            UpdateFaultAlarm(notes);
            return Reply.Ok;
        }
    }

    public Reply ResolveFault(uint eventId, List<Note> notes)
    {
        lock (m_lock)
        {
            if (!m_faults.TryGetValue(eventId, out var fault)) return Reply.Fail(OiError.InvalidParameters);
            if (fault.Resolved == null)
            {
                fault.Resolved = DateTime.Now + m_clockOffset;
                notes.Add(FaultNote(FaultStep.Resolved, fault));
                if (m_faultyZones.Contains(fault.Description)
                    && !m_faults.Values.Any(f => f.Resolved == null && f.Description == fault.Description))
                {
                    m_faultyZones.Remove(fault.Description);
                    notes.Add(new ResourceFaultNote(false, new[] { fault.Description }));
                }
            }
            UpdateFaultAlarm(notes);
            return Reply.Ok;
        }
    }

    /// <summary>A fault can be reset once it is acknowledged and resolved.</summary>
    public Reply ResetFault(uint eventId, List<Note> notes)
    {
        lock (m_lock)
        {
            if (!m_faults.TryGetValue(eventId, out var fault) || !Reset(fault, notes)) return Reply.Fail(OiError.InvalidParameters);
            UpdateFaultAlarm(notes);
            return Reply.Ok;
        }
    }

    public Reply AcknowledgeAllFaults(List<Note> notes)
    {
        lock (m_lock)
        {
            foreach (var fault in m_faults.Values)
            {
                Acknowledge(fault, notes);
            }
            UpdateFaultAlarm(notes);
            return Reply.Ok;
        }
    }

    public Reply ResetAllFaults(List<Note> notes)
    {
        lock (m_lock)
        {
            foreach (var fault in m_faults.Values.ToList())
            {
                Reset(fault, notes);
            }
            UpdateFaultAlarm(notes);
            return Reply.Ok;
        }
    }

    /// <summary>Raises the evacuation alarm (by hand).</summary>
    public void RaiseEvacuation(List<Note> notes)
    {
        lock (m_lock)
        {
            SetEvacuation(AlarmLevel.Active, notes);
        }
    }

    public Reply AcknowledgeEvacuation(List<Note> notes)
    {
        lock (m_lock)
        {
            if (m_evacuation == AlarmLevel.Active) SetEvacuation(AlarmLevel.Acknowledged, notes);
            return Reply.Ok;
        }
    }

    /// <summary>Acknowledges and resets the evacuation alarm; optionally aborts the alarm-priority calls.</summary>
    public Reply ResetEvacuation(bool abortEvacuationCalls, List<Note> notes)
    {
        lock (m_lock)
        {
            SetEvacuation(AlarmLevel.Inactive, notes);
            if (abortEvacuationCalls)
            {
                foreach (var call in m_calls.Values.Where(c => c.Request.Priority >= MinimumAlarmPriority && c.Phase != CallPhase.Idle).ToList())
                {
                    Enter(call, CallPhase.Abort, notes);
                }
            }
            return Reply.Ok;
        }
    }

    private void SetEvacuation(AlarmLevel level, List<Note> notes)
    {
        if (m_evacuation == level) return;
        m_evacuation = level;
        notes.Add(new AlarmNote(AlarmKind.Evacuation, level));
    }

    private void Acknowledge(Fault fault, List<Note> notes)
    {
        if (fault.Acknowledged != null) return;
        fault.Acknowledged = DateTime.Now + m_clockOffset;
        notes.Add(FaultNote(FaultStep.Acknowledged, fault));
    }

    private bool Reset(Fault fault, List<Note> notes)
    {
        if (fault.Acknowledged == null || fault.Resolved == null) return false;
        fault.Reset = DateTime.Now + m_clockOffset;
        m_faults.Remove(fault.Id);
        notes.Add(FaultNote(FaultStep.Reset, fault));
        return true;
    }

    private void UpdateFaultAlarm(List<Note> notes)
    {
        var level = m_faults.Values.Any(f => f.Acknowledged == null) ? AlarmLevel.Active
            : m_faults.Count > 0 ? AlarmLevel.Acknowledged
            : AlarmLevel.Inactive;
        if (level == m_faultAlarm) return;
        m_faultAlarm = level;
        notes.Add(new AlarmNote(AlarmKind.Fault, level));
    }

    private static FaultEventNote FaultNote(FaultStep step, Fault f) =>
        new(step, f.Id, f.Description, f.Added, f.Acknowledged, f.Resolved, f.Reset);
    #endregion

    #region background music
    public Reply SetBgmVolume(int volume, string routing, List<Note> notes)
    {
        lock (m_lock)
        {
            var zones = ExpandZones(routing);
            if (zones == null || volume < MinimumVolume || volume > MaximumVolume) return Reply.Fail(OiError.InvalidParameters);
            foreach (var zone in zones) SetVolume(zone, volume, notes);
            return Reply.Ok;
        }
    }

    /// <summary>Steps the volume of the zones named (step +3 or -3 dB).</summary>
    public Reply StepBgmVolume(int step, string routing, List<Note> notes)
    {
        lock (m_lock)
        {
            var zones = ExpandZones(routing);
            if (zones == null) return Reply.Fail(OiError.InvalidParameters);
            foreach (var zone in zones) SetVolume(zone, m_volume[zone] + step, notes);
            return Reply.Ok;
        }
    }

    /// <summary>Steps the volume of every zone the channel plays in.</summary>
    public Reply StepBgmChannelVolume(int step, string channel, List<Note> notes)
    {
        lock (m_lock)
        {
            if (!m_bgmRouting.TryGetValue(channel, out var zones)) return Reply.Fail(OiError.InvalidParameters);
            foreach (var zone in zones) SetVolume(zone, m_volume[zone] + step, notes);
            return Reply.Ok;
        }
    }

    public IReadOnlyList<string> Routing(string channel) { lock (m_lock) { return m_bgmRouting[channel].ToList(); } }

    private void SetVolume(string zone, int volume, List<Note> notes)
    {
        volume = Math.Clamp(volume, MinimumVolume, MaximumVolume);
        if (m_volume[zone] == volume) return;
        m_volume[zone] = volume;
        notes.Add(new BgmVolumeNote(zone, volume));
    }

    public Reply AddBgmRouting(string channel, string routing, List<Note> notes) =>
        Route(channel, routing, notes, (routed, zones) => zones.Where(z => !routed.Contains(z)).ToList(), (_, _) => new List<string>());

    public Reply RemoveBgmRouting(string channel, string routing, List<Note> notes) =>
        Route(channel, routing, notes, (_, _) => new List<string>(), (routed, zones) => zones.Where(routed.Contains).ToList());

    public Reply SetBgmRouting(string channel, string routing, List<Note> notes) =>
        Route(channel, routing, notes, (routed, zones) => zones.Where(z => !routed.Contains(z)).ToList(), (routed, zones) => routed.Where(z => !zones.Contains(z)).ToList());

    public Reply ToggleBgmRouting(string channel, string routing, List<Note> notes) =>
        Route(channel, routing, notes, (routed, zones) => zones.Where(z => !routed.Contains(z)).ToList(), (routed, zones) => zones.Where(routed.Contains).ToList());

    /// <summary>Adds and removes zones of a channel's routing; a zone plays one channel at most, so adding takes it from any other.</summary>
    private Reply Route(string channel, string routing, List<Note> notes,
        Func<List<string>, List<string>, List<string>> toAdd, Func<List<string>, List<string>, List<string>> toRemove)
    {
        lock (m_lock)
        {
            var zones = ExpandZones(routing);
            if (zones == null || !m_bgmRouting.TryGetValue(channel, out var routed)) return Reply.Fail(OiError.InvalidParameters);
            var added = toAdd(routed, zones);
            var removed = toRemove(routed, zones);
            foreach (var other in m_bgmRouting.Where(kv => kv.Key != channel))
            {
                var taken = other.Value.Where(added.Contains).ToList();
                if (taken.Count == 0) continue;
                other.Value.RemoveAll(taken.Contains);
                notes.Add(new BgmRoutingNote(false, other.Key, taken));
            }
            routed.RemoveAll(removed.Contains);
            routed.AddRange(added);
            if (removed.Count > 0) notes.Add(new BgmRoutingNote(false, channel, removed));
            if (added.Count > 0) notes.Add(new BgmRoutingNote(true, channel, added));
            return Reply.Ok;
        }
    }
    #endregion

    #region virtual control inputs, units, clock
    public Reply SetVirtualControlInput(string name, bool active, List<Note> notes)
    {
        lock (m_lock)
        {
            if (!m_vcis.TryGetValue(name, out var current)) return Reply.Fail(OiError.InvalidParameters);
            if (current != active)
            {
                m_vcis[name] = active;
                notes.Add(new VciNote(name, active));
            }
            return Reply.Ok;
        }
    }

    public bool IsActive(string vci) { lock (m_lock) { return m_vcis[vci]; } }

    /// <summary>Connects or disconnects a unit (by hand); false when no unit has that name.</summary>
    public bool ToggleUnit(string name, List<Note> notes)
    {
        lock (m_lock)
        {
            if (!m_units.Contains(name)) return false;
            if (!m_connectedUnits.Remove(name)) m_connectedUnits.Add(name);
            notes.Add(new UnitCountNote((uint)m_connectedUnits.Count));
            return true;
        }
    }

    public Reply SetDateAndTime(uint year, uint month, uint day, uint hour, uint minute, uint second)
    {
        lock (m_lock)
        {
            try
            {
                var time = new DateTime((int)year, (int)month, (int)day, (int)hour, (int)minute, (int)second);
                m_clockOffset = time - DateTime.Now;
                return Reply.Ok;
            }
            catch (ArgumentOutOfRangeException)
            {
                return Reply.Fail(OiError.InvalidParameters);
            }
        }
    }
    #endregion

    /// <summary>Lets the caller of a tester command show what changed.</summary>
    public override string ToString()
    {
        lock (m_lock)
        {
            return $"evacuation {m_evacuation}, fault alarm {m_faultAlarm}, faults [{string.Join("; ", m_faults.Values.Select(f => $"{f.Id} {f.Description}"))}], " +
                   $"calls [{string.Join("; ", m_calls.Values.Select(c => $"{c.Id} {c.Phase}"))}], units connected {m_connectedUnits.Count}/{m_units.Count}";
        }
    }

    private List<string>? ExpandZones(string csv)
    {
        var result = new List<string>();
        var names = Split(csv);
        if (names.Count == 0) return null;
        foreach (var name in names)
        {
            if (m_zoneGroups.TryGetValue(name, out var group)) result.AddRange(group.Where(z => !result.Contains(z)));
            else if (m_zones.Contains(name)) { if (!result.Contains(name)) result.Add(name); }
            else return null;
        }
        return result;
    }

    private static List<string> Split(string csv) =>
        string.IsNullOrEmpty(csv) ? new List<string>() : csv.Split(',').Select(s => s.Trim()).ToList();

    private sealed class Call(uint id, int owner, CallRequest request, List<string> zones, List<string> messages)
    {
        public uint Id { get; } = id;
        public int Owner { get; } = owner;
        public CallRequest Request { get; } = request;
        public List<string> Zones { get; } = zones;
        public List<string> Messages { get; } = messages;
        public CallPhase Phase { get; set; } = CallPhase.Idle;
        public bool Stopping { get; set; }
        public uint PlaysLeft { get; set; }
        public Timer? Timer { get; set; }
    }

    private sealed class Fault(uint id, string description, DateTime added)
    {
        public uint Id { get; } = id;
        public string Description { get; } = description;
        public DateTime Added { get; } = added;
        public DateTime? Acknowledged { get; set; }
        public DateTime? Resolved { get; set; }
        public DateTime? Reset { get; set; }
    }
}

/// <summary>What a create-call command asks for (the fields the controller acts on).</summary>
public sealed record CallRequest(string Routing, uint Priority, string StartChime, string EndChime, bool LiveSpeech, string AudioInput, string Messages, uint Repeat);
