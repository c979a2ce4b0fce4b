// Stands in for a Brivavia controller: one open-interface client, spoken to with the Brivavia library's own
// message classes (Ixdalin.Brivavia.OpenInterface).
using Ixdalin.Brivavia.OpenInterface;

namespace PaController;

/// <summary>
/// Fits the generic Session to the open-interface library's message classes. Decode turns a class
/// id and body into a library command, passing the body length plus 8 as the message size; anything
/// that is not a command message gives null. Execute maps each command type onto a ControllerState
/// or subscription call and returns a Reply; an unknown command gives InvalidMessageType.
/// EncodeReply, EncodeNote and KeepAliveFrame marshal replies, notes and keep-alives into frames,
/// with Frame sizing each buffer from the message's Size. Any reply carrying an error goes out as a
/// plain response with that error, whatever its kind, and a note of an unknown type throws. The old
/// start command first creates the call and then starts it. If starting fails it returns that
/// error; otherwise it returns the reply from creating the call.
/// </summary>
public sealed class BrivaviaSession : Session
{
    public BrivaviaSession(int id, Stream stream, ControllerState state, ControllerOptions options, Action<IReadOnlyList<Note>> publish)
        : base(id, stream, state, options, publish)
    {
    }

    protected override object? Decode(uint classId, byte[] body) =>
        OpenInterfaceClassMarshaller.GetMessage(classId, (uint)body.Length + 8, new BinaryReader(new MemoryStream(body))) as OpenInterfaceCommandMessage;

    protected override bool IsKeepAlive(object command) => command is OIP_KeepAlive;

    protected override bool IsLogin(object command) => command is OIP_Login;

    protected override Reply Execute(object command, List<Note> notes)
    {
        var s = State;
        switch (command)
        {
            case OIP_Login m: return Login(m.Username, m.Password);
            case OIP_GetNcoVersion: return new Reply(ReplyKind.NcoVersion, OiError.Ok, Text: s.Release);
            case OIP_GetConfigId: return new Reply(ReplyKind.ConfigId, OiError.Ok, s.ConfigurationId);
            case OIP_GetZoneNames m: return s.ZoneNames(m.ZoneGroupName);
            case OIP_GetZoneGroupNames: return s.ZoneGroupNames();
            case OIP_GetMessageNames: return s.MessageNames();
            case OIP_GetChimeNames: return s.ChimeNames();
            case OIP_GetAudioInputNames: return s.AudioInputNames();
            case OIP_GetBGMChannelNames: return s.BgmChannelNames();
            case OIP_GetVirtualControlInputNames: return s.VirtualControlInputNames();
            case OIP_GetConfiguredUnits: return s.ConfiguredUnits();
            case OIP_GetConnectedUnits: return s.ConnectedUnits();

            case OIP_CreateCall m: return s.CreateCall(Id, new CallRequest(m.Routing, m.Priority, m.StartChime, m.EndChime, m.LiveSpeech, m.AudioInput, m.Messages, m.Repeat));
            case OIP_CreateCallEx m: return s.CreateCall(Id, new CallRequest(m.Routing, m.Priority, m.StartChime, m.EndChime, m.LiveSpeech, m.AudioInput, m.Messages, m.Repeat));
            case OIP_CreateCallEx2 m: return s.CreateCall(Id, new CallRequest(m.Routing, m.Priority, m.StartChime, m.EndChime, m.LiveSpeech, m.AudioInput, m.Messages, m.Repeat));
            case OIP_StartCreatedCall m: return s.StartCall(m.CallId, notes);
            case OIP_StartCall m: return CreateAndStart(new CallRequest(m.Routing, m.Priority, m.StartChime, m.EndChime, m.LiveSpeech, m.AudioInput, m.Messages, m.Repeat), notes);
            case OIP_AbortCall m: return s.AbortCall(m.CallId, notes); // before StopCall: it derives from it
            case OIP_StopCall m: return s.StopCall(m.CallId, notes);
            case OIP_AddToCall m: return s.AddToCall(m.CallId, m.Routing, notes);
            case OIP_RemoveFromCall m: return s.RemoveFromCall(m.CallId, m.Routing, notes);
            case OIP_CancelAll: return s.CancelAll(Id, notes);
            case OIP_CancelLast: return s.CancelLast(Id, notes);

            case OIP_ReportFault m: return s.ReportFault(m.FaultDescription, notes);
            case OIP_ResolveFault m: return s.ResolveFault(m.EventId, notes);
            case OIP_AckFault m: return s.AcknowledgeFault(m.EventId, notes);
            case OIP_ResetFault m: return s.ResetFault(m.EventId, notes);
            case OIP_AckAllFaults: return s.AcknowledgeAllFaults(notes);
            case OIP_ResetAllFaults: return s.ResetAllFaults(notes);
            case OIP_AckEvacAlarm: return s.AcknowledgeEvacuation(notes);
            case OIP_ResetEvacAlarmEx m: return s.ResetEvacuation(m.AbortEvacCalls, notes);
            case OIP_ResetEvacAlarm: return s.ResetEvacuation(false, notes);

            case OIP_SetBgmVolume m: return s.SetBgmVolume(m.Volume, m.Routing, notes);
            case OIP_DecrementBgmVolume m: return s.StepBgmVolume(-ControllerState.VolumeStep, m.Resources, notes); // before Increment: it derives from it
            case OIP_IncrementBgmVolume m: return s.StepBgmVolume(ControllerState.VolumeStep, m.Resources, notes);
            case OIP_IncrementBgmChannelVolume m: return s.StepBgmChannelVolume(ControllerState.VolumeStep, m.Channel, notes);
            case OIP_DecrementBgmChannelVolume m: return s.StepBgmChannelVolume(-ControllerState.VolumeStep, m.Channel, notes);
            case OIP_AddBgmRouting m: return s.AddBgmRouting(m.Channel, m.Resources, notes);
            case OIP_RemoveBgmRouting m: return s.RemoveBgmRouting(m.Channel, m.Resources, notes);
            case OIP_SetBgmRouting m: return s.SetBgmRouting(m.Channel, m.Resources, notes);
            case OIP_ToggleBgmRouting m: return s.ToggleBgmRouting(m.Channel, m.Resources, notes);

            case OIP_ActivateVirtualControlInput m: return s.SetVirtualControlInput(m.VirtualControlInput, true, notes);
            case OIP_DeactivateVirtualControlInput m: return s.SetVirtualControlInput(m.VirtualControlInput, false, notes);
            case OIP_SetDateAndTime m: return s.SetDateAndTime(m.Year, m.Month, m.Day, m.Hour, m.Minute, m.Second);

            case OIP_SetSubscriptionResources m: return Subscribe(s.Zones(m.Resources), z => Subscriptions.SetResources(m.Subscription, z));
            case OIP_SetSubscriptionResourceFaultState m: return Subscribe(s.Zones(m.Resources), z => Subscriptions.SetResourceFaults(m.Subscription, z));
            case OIP_SetSubscriptionBGMVolume m: return Subscribe(s.Zones(m.Resources), z => Subscriptions.SetBgmVolume(m.Subscription, z));
            case OIP_SetSubscriptionBGMRouting m: return Subscribe(s.IsBgmChannel(m.Channel) ? new List<string> { m.Channel } : null, _ => Subscriptions.SetBgmRouting(m.Subscription, m.Channel));
            case OIP_SetSubscriptionVirtualControlInputs m: return Subscribe(s.VirtualControlInputs(m.VirtualControlInput), v => Subscriptions.SetVcis(m.Subscription, v));
            case OIP_SetSubscriptionEvents m: return SubscribeEvents((int)m.DiagEventGroup, m.Subscription);
            case OIP_SetSubscriptionAlarm m: return SubscribeAlarm((int)m.AlarmType, m.Subscription);
            case OIP_SetSubscriptionUnitCount m: Subscriptions.SetUnitCount(m.Subscription); return Reply.Ok;
            default: return Reply.Fail(OiError.InvalidMessageType);
        }
    }

    protected override byte[] EncodeReply(Reply reply) => Frame(reply.Error != OiError.Ok ? new OIP_Response((OI_ERROR)reply.Error) : reply.Kind switch
    {
        ReplyKind.CallId => new OIP_ResponseCallId(reply.Value),
        ReplyKind.Names => new OIP_ResponseNames(reply.Text),
        ReplyKind.Units => new OIP_ResponseUnits(reply.Text),
        ReplyKind.ConfigId => new OIP_ResponseGetConfigId(reply.Value),
        ReplyKind.NcoVersion => new OIP_ResponseGetNcoVersion(reply.Text),
        ReplyKind.FaultId => new OIP_ResponseReportFault(reply.Value),
        _ => new OIP_Response(OI_ERROR.ERROR_OK),
    });

    protected override byte[] EncodeNote(Note note) => Frame(note switch
    {
        CallNote n => new OIP_NotifyCall(n.CallId, (TOICallState)n.Phase),
        ResourcesNote n => new OIP_NotifyResources(n.InUse ? TOIResourceState.OIRS_INUSE : TOIResourceState.OIRS_FREE, n.Priority, n.CallId, string.Join(",", n.Zones)),
        ResourceFaultNote n => new OIP_NotifyResourceFaultState(n.Faulty ? TOIResourceFaultState.OIRS_FAULT : TOIResourceFaultState.OIRS_OK, string.Join(",", n.Resources)),
        BgmVolumeNote n => new OIP_NotifyBGMVolume(n.Zone, n.Volume),
        BgmRoutingNote n => new OIP_NotifyBGMRouting(n.Added, n.Channel, string.Join(",", n.Zones)),
        VciNote n => new OIP_NotifyVirtualControlInputState(n.Name, n.Active ? TOIVirtualControlInputState.OIVCIS_ACTIVE : TOIVirtualControlInputState.OIVCIS_INACTIVE),
        AlarmNote n => new OIP_NotifyAlarm((TOIAlarmType)n.Kind, (TOIAlarmState)n.Level),
        UnitCountNote n => new OIP_NotifyUnitCount(n.Count),
        _ => throw new ArgumentOutOfRangeException(nameof(note)),
    });

    protected override byte[] KeepAliveFrame() => Frame(new OIP_KeepAlive());

    /// <summary>The old start-call command: creates the call and starts it at once.</summary>
    private Reply CreateAndStart(CallRequest request, List<Note> notes)
    {
        var created = State.CreateCall(Id, request);
        if (created.Error != OiError.Ok) return created;
        var started = State.StartCall(created.Value, notes);
        return started.Error != OiError.Ok ? started : created;
    }

    private static byte[] Frame(OpenInterfaceMessage message)
    {
        var buffer = new byte[message.Size];
        using var w = new BinaryWriter(new MemoryStream(buffer));
        message.Marshal(w);
        return buffer;
    }
}
