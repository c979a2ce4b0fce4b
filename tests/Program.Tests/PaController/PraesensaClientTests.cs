/*
 * Drives the second open-interface client against the local controller server over TLS on its
 * fixed port, starting a new controller per test in the constructor and stopping it in Dispose.
 * Beyond login and the name lists, the tests follow calls through their state events, virtual
 * control inputs, background-music volume and routing, a fault through report, resolve,
 * acknowledge and reset, and an evacuation alarm. Notifications are read through Inbox queues.
 * Most calls are made with the CreateCall helper at the end, which fixes every argument except
 * routing, output handling, priority and repeat.
 */
using Ixdalin.PRAESENSA.OpenInterface;
using PaController;

namespace Program.Tests.PaController;

/// <summary>The PRAESENSA open-interface client (016) against the stand-in controller over TLS on localhost:9403.</summary>
[Collection(PaPorts.Name)]
public sealed class PraesensaClientTests : IDisposable
{
    private const int Port = 9403;
    private readonly PaControllerServer m_controller;
    private readonly OpenInterfaceNetClient m_client = new();

    public PraesensaClientTests()
    {
        // Tls is left at the controller's default here, unlike the plain-TCP setup of the other
        // client's tests.
        m_controller = new PaControllerServer(new ControllerOptions { Mode = ControllerMode.Praesensa, User = "oi", Password = "secret" });
        m_controller.State.PhaseDuration = TimeSpan.FromMilliseconds(50);
        m_controller.Start(Port);
    }

    public void Dispose()
    {
        m_client.Disconnect();
        m_client.Dispose();
        m_controller.Stop();
    }

    private void Connect() => Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.Connect("localhost", "oi", "secret"));

    [Fact]
    public void LogsInOverTlsAndIsRefusedAWrongPassword()
    {
        using (var other = new OpenInterfaceNetClient())
        {
            Assert.Equal(TOIErrorCode.OIERROR_BAD_CREDENTIALS, other.Connect("localhost", "oi", "wrong"));
            // A failed login leaves the client unconnected, so later requests get NO_CONNECTION.
            Assert.Equal(TOIErrorCode.OIERROR_NO_CONNECTION, other.GetConfigId(out _));
        }
        Connect();
        // A second Connect on a logged-in client is refused with ALREADY_LOGGED_IN.
        Assert.Equal(TOIErrorCode.OIERROR_ALREADY_LOGGED_IN, m_client.Connect("localhost", "oi", "secret"));
    }

    [Fact]
    public void NameListsVersionsAndUnitsComeFromTheController()
    {
        Connect();
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetZoneNames(string.Empty, out var zones));
        // With an empty group name every zone is listed, in the controller's order.
        Assert.Equal(new[] { "Entrance", "Reception", "Office 1", "Office 2", "Canteen", "Car park" }, zones);
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetZoneGroupNames(out var groups));
        Assert.Contains("First floor", groups);
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetZoneNames("First floor", out var firstFloor));
        Assert.Equal(new[] { "Office 1", "Office 2" }, firstFloor);
        // An unknown group gives an error; which code is not checked.
        Assert.NotEqual(TOIErrorCode.OIERROR_OK, m_client.GetZoneNames("No such group", out _));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetMessageNames(out var messages));
        Assert.Contains("Evacuation", messages);
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetChimeNames(out var chimes));
        Assert.Contains("Chime up", chimes);
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetAudioInputNames(out var inputs));
        Assert.Contains("Call station 1", inputs);
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetBgmChannelNames(out var channels));
        Assert.Equal(new[] { "Music 1", "Music 2" }, channels);
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetVirtualControlInputNames(out var vcis));
        Assert.Contains("Doors open", vcis);
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetConfigId(out var configId));
        Assert.Equal(m_controller.State.ConfigurationId, configId);
        // This client gets the release as one string, where the other client gets three numbers.
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetNcoVersion(out var release));
        Assert.Equal("1.0.0", release);
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetProtocolVersion(out var major, out var minor));
        Assert.Equal((1, 0), (major, minor));
        Assert.True(m_controller.ToggleUnit("PRA-AMP8 Amplifier 1"));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetConfiguredUnits(out var configured));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetConnectedUnits(out var connected));
        // After the toggle, all three units are still configured but the amplifier is no longer
        // among the connected ones.
        Assert.Equal(3, configured.Count);
        Assert.Equal(new[] { "PRA-SCL Controller", "PRA-CSLD Call station 1" }, connected);
    }

    [Fact]
    public void CallRunsFromStartThroughItsPhasesToEndAndFreesItsZones()
    {
        var calls = new Inbox<OICallStateChangedEventArgs>();
        var resources = new Inbox<OIResourceStateEventArgs>();
        m_client.CallStateChanged += calls.Add;
        m_client.ResourceStateChanged += resources.Add;
        Connect();
        // A zone group is subscribed, and the call's resource events then list that group's zones,
        // Office 1 and Office 2.
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.SetSubscriptionResources(true, new List<string> { "First floor" }));

        // the client accepts only synchronous output handling, started now and ended as planned
        Assert.Equal(TOIErrorCode.OIERROR_INVALID_PARAMETERS, CreateCall(new List<string> { "Office 1" }, TOICallOutputHandling.OICOH_PARTIAL, out _));
        // the controller refuses a zone it does not have
        Assert.NotEqual(TOIErrorCode.OIERROR_OK, CreateCall(new List<string> { "Office 9" }, TOICallOutputHandling.OI_OUTPUT_HANDLING_SYNCHRONOUS, out _));

        Assert.Equal(TOIErrorCode.OIERROR_OK, CreateCall(new List<string> { "First floor" }, TOICallOutputHandling.OI_OUTPUT_HANDLING_SYNCHRONOUS, out var callId));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.StartCreatedCall(callId));

        Assert.Equal(TOICallState.OICS_START, calls.Next(e => e.CallId == callId).State);
        var inUse = resources.Next(e => e.CallId == callId);
        // The in-use event carries the call's priority, which is CreateCall's default of 200.
        Assert.Equal((TOIResourceState.OIRS_INUSE, 200u), (inUse.State, inUse.Priority));
        Assert.Equal(new[] { "Office 1", "Office 2" }, inUse.Resources);
        // With the helper's chime and message, the call runs START, STARTCHIME and MESSAGES and
        // then reaches END on its own, without a StopCall.
        Assert.Equal(TOICallState.OICS_STARTCHIME, calls.Next(e => e.CallId == callId).State);
        Assert.Equal(TOICallState.OICS_MESSAGES, calls.Next(e => e.CallId == callId).State);
        Assert.Equal(TOICallState.OICS_END, calls.Next(e => e.CallId == callId).State);
        var freed = resources.Next(e => e.CallId == callId);
        Assert.Equal(TOIResourceState.OIRS_FREE, freed.State);
        Assert.Equal(new[] { "Office 1", "Office 2" }, freed.Resources);
        // The call has already ended, so its id no longer exists.
        Assert.Equal(TOIErrorCode.OIERROR_CALL_NO_LONGER_EXISTS, m_client.StopCall(callId));
    }

    [Fact]
    public void LiveSpeechCallRunsUntilStoppedAndAbortEndsACallAtOnce()
    {
        var calls = new Inbox<OICallStateChangedEventArgs>();
        m_client.CallStateChanged += calls.Add;
        Connect();
        // This call has no message list and takes Call station 1 as its audio input, so it stays
        // in LIVESPEECH until it is stopped.
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.CreateCallEx3(new List<string> { "Canteen" }, 100, TOICallOutputHandling.OI_OUTPUT_HANDLING_SYNCHRONOUS,
            TOICallStackingMode.OICSM_WAIT_FOR_ALL, 0, string.Empty, "Chime down", true, "Call station 1", new List<string>(), 1,
            TOICallTiming.OI_CALL_TIMING_NOW_END_OF_PLANNED, string.Empty, 0, 0, 0, 0, false, out var live));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.StartCreatedCall(live));
        // START is excluded by the filter, so the next state of this call must be LIVESPEECH.
        Assert.Equal(TOICallState.OICS_LIVESPEECH, calls.Next(e => e.CallId == live && e.State != TOICallState.OICS_START).State);
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.StopCall(live));
        // StopCall does not end the call at once: the end chime state comes first, then END.
        Assert.Equal(TOICallState.OICS_ENDCHIME, calls.Next(e => e.CallId == live).State);
        Assert.Equal(TOICallState.OICS_END, calls.Next(e => e.CallId == live).State);

        Assert.Equal(TOIErrorCode.OIERROR_OK, CreateCall(new List<string> { "Car park" }, TOICallOutputHandling.OI_OUTPUT_HANDLING_SYNCHRONOUS, out var aborted, repeat: 0));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.StartCreatedCall(aborted));
        // The filter waits for MESSAGES, so the abort arrives while the messages are playing.
        Assert.Equal(TOICallState.OICS_MESSAGES, calls.Next(e => e.CallId == aborted && e.State == TOICallState.OICS_MESSAGES).State);
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.AbortCall(aborted));
        Assert.Equal(TOICallState.OICS_ABORT, calls.Next(e => e.CallId == aborted).State);
    }

    [Fact]
    public void VirtualControlInputActivationIsNotified()
    {
        var vcis = new Inbox<OIVirtualControlInputStateChangedEventArgs>();
        m_client.VirtualControlInputStateChanged += vcis.Add;
        Connect();
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.SetSubscriptionVirtualControlInputs(true, new List<string> { "Doors open" }));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.ActivateVirtualControlInput("Doors open"));
        var on = vcis.Next(_ => true);
        // Here VirtualControlInputs is a single string and is compared directly.
        Assert.Equal(("Doors open", TOIVirtualControlInputState.OIVCIS_ACTIVE), (on.VirtualControlInputs, on.State));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.DeactivateVirtualControlInput("Doors open", TOIVirtualControlInputDeactivation.OIVCI_STOP));
        Assert.Equal(TOIVirtualControlInputState.OIVCIS_INACTIVE, vcis.Next(_ => true).State);
        // An input name the controller does not know is refused with INVALID_PARAMETERS.
        Assert.Equal(TOIErrorCode.OIERROR_INVALID_PARAMETERS, m_client.ActivateVirtualControlInput("No such input"));
    }

    [Fact]
    public void BgmVolumeAndRoutingChangesAreNotified()
    {
        var volumes = new Inbox<OIBgmVolumeChangedEventArgs>();
        var routings = new Inbox<OIBgmRoutingChangedEventArgs>();
        m_client.BgmVolumeChanged += volumes.Add;
        m_client.BgmRoutingChanged += routings.Add;
        Connect();
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.SetSubscriptionBgmVolume(true, new List<string> { "Office 1" }));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.SetSubscriptionBgmRouting(true, "Music 1"));

        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.SetBgmVolume(-30, new List<string> { "Office 1" }));
        var set = volumes.Next(_ => true);
        Assert.Equal(("Office 1", -30), (set.Routing, set.Volume));
        // -30 is accepted and -97 is refused with INVALID_PARAMETERS.
        Assert.Equal(TOIErrorCode.OIERROR_INVALID_PARAMETERS, m_client.SetBgmVolume(-97, new List<string> { "Office 1" }));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.IncrementBgmChannelVolume("Music 2"));
        Assert.Equal(-27, volumes.Next(_ => true).Volume);

        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.AddBgmRouting("Music 1", new List<string> { "Office 1" }));
        var added = routings.Next(_ => true);
        // The added event names the channel and only the zones just added, and the controller's
        // routing for Music 2 is left unchanged.
        Assert.Equal(("Music 1", true), (added.Channel, added.Added));
        Assert.Equal(new[] { "Office 1" }, added.Routing);
        Assert.Equal(new[] { "Office 2" }, m_controller.State.Routing("Music 2"));
        // Toggling a zone that the channel already routes removes it, so the event comes with
        // Added false.
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.ToggleBgmRouting("Music 1", new List<string> { "Office 1" }));
        Assert.False(routings.Next(_ => true).Added);
    }

    [Fact]
    public void ReportedFaultIsNotifiedResolvedAndResetOnlyOnceAcknowledged()
    {
        var alarms = new Inbox<OIAlarmStateChangedEventArgs>();
        var events = new Inbox<OIDiagEventEventArgs>();
        m_client.AlarmUpdate += alarms.Add;
        m_client.DiagEventNotification += events.Add;
        Connect();
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.SetSubscriptionAlarm(TOIAlarmType.OIAT_FAULT, true));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.SetSubscriptionEvents(true, TOIDiagEventGroup.OIDEG_FAULTEVENTGROUP));

        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.ReportFault("Amplifier 2 overheated", out var eventId));
        // ReportFault returns the new event id. The fault alarm goes active, and then a NEW
        // diagnostic event arrives carrying that id, the text and the fault group.
        Assert.Equal((TOIAlarmType.OIAT_FAULT, TOIAlarmState.OIAS_ACTIVE), Alarm(alarms.Next(_ => true)));
        var reported = events.Next(_ => true);
        Assert.Equal(TOIActionType.OIACT_NEW, reported.ActionType);
        var fault = Assert.IsType<DET_UserInjectedFault>(reported.Event);
        Assert.Equal((eventId, "Amplifier 2 overheated", TOIDiagEventGroup.OIDEG_FAULTEVENTGROUP), (fault.EventId, fault.ErrorDescription, fault.EventGroup));

        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.ResolveFault(eventId));
        Assert.Equal(TOIActionType.OIACT_RESOLVED, events.Next(_ => true).ActionType);
        // A resolved fault that is not yet acknowledged cannot be reset; this fails until
        // AckFault.
        Assert.Equal(TOIErrorCode.OIERROR_INVALID_PARAMETERS, m_client.ResetFault(eventId));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.AckFault(eventId));
        Assert.Equal(TOIAlarmState.OIAS_ACKNOWLEDGED, alarms.Next(_ => true).State);
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.ResetFault(eventId));
        Assert.Equal(TOIAlarmState.OIAS_INACTIVE, alarms.Next(_ => true).State);
        // After the reset the fault is gone, so resolving it again fails.
        Assert.Equal(TOIErrorCode.OIERROR_INVALID_PARAMETERS, m_client.ResolveFault(eventId));
    }

    [Fact]
    public void EvacuationRaisedByHandIsAcknowledgedAndResetAbortingAlarmCalls()
    {
        var alarms = new Inbox<OIAlarmStateChangedEventArgs>();
        var calls = new Inbox<OICallStateChangedEventArgs>();
        m_client.AlarmUpdate += alarms.Add;
        m_client.CallStateChanged += calls.Add;
        Connect();
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.SetSubscriptionAlarm(TOIAlarmType.OIAT_EVAC, true));
        // RaiseEvacuation acts on the controller directly; the client learns of it only through
        // its EVAC alarm subscription.
        m_controller.RaiseEvacuation();
        Assert.Equal((TOIAlarmType.OIAT_EVAC, TOIAlarmState.OIAS_ACTIVE), Alarm(alarms.Next(_ => true)));
        Assert.Equal(TOIErrorCode.OIERROR_OK, CreateCall(new List<string> { "Ground floor" }, TOICallOutputHandling.OI_OUTPUT_HANDLING_SYNCHRONOUS, out var evac, priority: 240, repeat: 0));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.StartCreatedCall(evac));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.AckEvacAlarm());
        Assert.Equal(TOIAlarmState.OIAS_ACKNOWLEDGED, alarms.Next(_ => true).State);
        // Resetting the evacuation alarm with true is followed by the call made above ending in
        // ABORT. The filter picks that state out from the call's other state events.
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.ResetEvacAlarmEx(true));
        Assert.Equal(TOIAlarmState.OIAS_INACTIVE, alarms.Next(_ => true).State);
        Assert.Equal(TOICallState.OICS_ABORT, calls.Next(e => e.CallId == evac && e.State == TOICallState.OICS_ABORT).State);
    }

    /// <summary>
    /// Pairs type and state so that a single Assert.Equal checks both.
    /// </summary>
    private static (TOIAlarmType, TOIAlarmState) Alarm(OIAlarmStateChangedEventArgs e) => (e.Type, e.State);

    /// <summary>
    /// Shared call setup. Routing, output handling, priority (default 200) and repeat (default 1)
    /// vary, and every other argument is fixed.
    /// </summary>
    private TOIErrorCode CreateCall(List<string> routing, TOICallOutputHandling handling, out uint callId, uint priority = 200, uint repeat = 1) =>
        m_client.CreateCallEx2(routing, priority, handling, TOICallStackingMode.OICSM_WAIT_FOR_ALL, 0, "Chime up", string.Empty, false, string.Empty,
            new List<string> { "Alert" }, repeat, TOICallTiming.OI_CALL_TIMING_NOW_END_OF_PLANNED, string.Empty, 0, 0, 0, 0, out callId);
}
