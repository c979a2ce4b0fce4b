// Stands in for a PRAESENSA / Brivavia controller: the protocol-neutral values that the controller state
// hands to the two open-interface front ends. Numbers are the open interface's wire numbers, which both
// libraries share (OI_ERROR, TOICallState, TOIAlarmType, ...).
namespace PaController;

/// <summary>Result codes on the wire (OI_ERROR).</summary>
public enum OiError : uint
{
    Ok = 0,
    InvalidParameters = 0x44E000,
    Internal = 0x44E001,
    MustLoginFirst = 0x44E005,
    InvalidMessageType = 0x44E006,
    CallNoLongerExists = 0x44E009,
}

/// <summary>Call states on the wire (TOICallState).</summary>
public enum CallPhase { Start = 0, StartChime = 1, Messages = 2, LiveSpeech = 3, EndChime = 4, End = 5, Abort = 6, Idle = 7 }

/// <summary>Alarm types and states on the wire (TOIAlarmType, TOIAlarmState).</summary>
public enum AlarmKind { Evacuation = 0, Fault = 1 }
public enum AlarmLevel { Active = 0, Acknowledged = 1, Inactive = 2 }

/// <summary>Diagnostic event group, state and action on the wire (TOIDiagEventGroup, TOIDiagEventState, TOIActionType).</summary>
public enum EventGroup { Call = 0, General = 1, Fault = 2 }
public enum FaultStep { New = 0, Acknowledged = 1, Resolved = 2, Reset = 3 }

/// <summary>What a command is answered with; any error is answered with a plain response carrying it.</summary>
public enum ReplyKind { Plain, CallId, Names, Units, ConfigId, NcoVersion, ProtocolVersion, FaultId }

public sealed record Reply(ReplyKind Kind, OiError Error, uint Value = 0, string Text = "")
{
    public static readonly Reply Ok = new(ReplyKind.Plain, OiError.Ok);
    public static Reply Fail(OiError error) => new(ReplyKind.Plain, error);
}

/// <summary>A change that subscribed clients are told about.</summary>
public abstract record Note;
/// <summary>Call progress; only the client that created the call (Owner, a session number) hears of it.</summary>
public sealed record CallNote(uint CallId, CallPhase Phase, int Owner) : Note;
public sealed record ResourcesNote(bool InUse, uint Priority, uint CallId, IReadOnlyList<string> Zones) : Note;
public sealed record ResourceFaultNote(bool Faulty, IReadOnlyList<string> Resources) : Note;
public sealed record BgmVolumeNote(string Zone, int Volume) : Note;
public sealed record BgmRoutingNote(bool Added, string Channel, IReadOnlyList<string> Zones) : Note;
public sealed record VciNote(string Name, bool Active) : Note;
public sealed record AlarmNote(AlarmKind Kind, AlarmLevel Level) : Note;
public sealed record UnitCountNote(uint Count) : Note;
public sealed record FaultEventNote(FaultStep Step, uint EventId, string Description, DateTime Added, DateTime? Acknowledged, DateTime? Resolved, DateTime? Reset) : Note;
