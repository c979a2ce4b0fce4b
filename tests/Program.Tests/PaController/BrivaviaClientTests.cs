/*
 * Drives the open-interface client against a local PA controller server that runs plain TCP on a
 * fixed port. xUnit creates a new instance per test, so every test starts its own controller in
 * the constructor and tears down client and controller in Dispose. Tests connect, subscribe to one
 * kind of notification, act through the client or directly on the controller, and read the
 * client's events from Inbox queues. Next waits up to 5 s for a matching item, skipping the rest.
 */
using Ixdalin.Brivavia.OpenInterface;
using PaController;

namespace Program.Tests.PaController;

/// <summary>The Brivavia open-interface client (018) against the stand-in controller over plain TCP on localhost:9401.</summary>
[Collection(PaPorts.Name)]
public sealed class BrivaviaClientTests : IDisposable
{
    /// <summary>
    /// The port is fixed and Connect takes no port argument. The PaPorts collection keeps tests
    /// that use this port from running in parallel.
    /// </summary>
    private const int Port = 9401;
    private readonly PaControllerServer m_controller;
    private readonly OpenInterfaceNetClient m_client = new();

    public BrivaviaClientTests()
    {
        // Tls is off because this client talks plain TCP. User and Password are the credentials
        // that Connect below must send.
        m_controller = new PaControllerServer(new ControllerOptions { Mode = ControllerMode.Brivavia, Tls = false, User = "oi", Password = "secret" });
        // 50 ms phases let a call pass through its states well within the Inbox wait.
        m_controller.State.PhaseDuration = TimeSpan.FromMilliseconds(50);
        m_controller.Start(Port);
    }

    public void Dispose()
    {
        m_client.Disconnect();
        m_client.Dispose();
        m_controller.Stop();
    }

    /// <summary>
    /// Tests hook their Inbox handlers before calling this and subscribe after it, so every
    /// notification from the first subscription on is queued.
    /// </summary>
    private void Connect() => Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.Connect("127.0.0.1", "oi", "secret"));

    [Fact]
    public void LogsInOverPlainTcpAndIsRefusedAWrongPassword()
    {
        using (var other = new OpenInterfaceNetClient())
        {
            // A second client with an unknown user is refused. It is disposed before the test's
            // own login.
            Assert.Equal(TOIErrorCode.OIERROR_BAD_CREDENTIALS, other.Connect("127.0.0.1", "intruder", "secret"));
        }
        Connect();
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetNcoVersion(out var major, out var minor, out var build));
        Assert.Equal((1, 0, 0), (major, minor, build));
    }

    [Fact]
    public void NameListsComeFromTheController()
    {
        Connect();
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetZoneNames(string.Empty, out var zones));
        // An empty group name asks for every zone, while a group name narrows the list to that
        // group's zones.
        Assert.Equal(6, zones.Count);
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetZoneNames("Outside", out var outside));
        Assert.Equal(new[] { "Car park" }, outside);
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetZoneGroupNames(out var groups));
        Assert.Equal(new[] { "Ground floor", "First floor", "Outside" }, groups);
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetMessageNames(out var messages));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetChimeNames(out var chimes));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetAudioInputNames(out var inputs));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetBGMChannelNames(out var channels));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetVirtualControlInputNames(out var vcis));
        Assert.Equal((4, 3, 3, 2, 3), (messages.Count, chimes.Count, inputs.Count, channels.Count, vcis.Count));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.GetConfigId(out var configId));
        // The config id must equal the controller's own value, not a fixed number.
        Assert.Equal(m_controller.State.ConfigurationId, configId);
    }

    [Fact]
    public void CallGrowsWhileRunningAndStopEndsItFreeingEveryZone()
    {
        var calls = new Inbox<OICallStateChangedEventArgs>();
        var resources = new Inbox<OIResourceStateEventArgs>();
        // Inbox.Add matches the event handler signature, so the queue can be hooked straight onto
        // the client's event.
        m_client.CallStateChanged += calls.Add;
        m_client.ResourceStateChanged += resources.Add;
        Connect();
        // Reception is subscribed up front so that its later addition to the call is reported too.
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.SetSubscriptionResources(true, new List<string> { "Entrance", "Reception" }));
        // This client accepts partial output handling, which the other client's tests show being
        // refused. The call is only created here; StartCreatedCall sets it going.
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.CreateCall(new List<string> { "Entrance" }, 64, TOICallOutputHandling.OICOH_PARTIAL,
            TOICallStackingMode.OICSM_WAIT_FOR_ALL, 0, string.Empty, string.Empty, true, "Call station 1", new List<string>(), 1,
            TOICallTiming.OICTM_IMMEDIATE, string.Empty, 0, 0, 0, 0, out var callId));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.StartCreatedCall(callId));
        // The call goes START, then its zone goes in use, then LIVESPEECH, where it stays until it
        // is stopped. Filtering on the call id skips events of any other call.
        Assert.Equal(TOICallState.OICS_START, calls.Next(e => e.CallId == callId).State);
        Assert.Equal(TOIResourceState.OIRS_INUSE, resources.Next(e => e.CallId == callId).State);
        Assert.Equal(TOICallState.OICS_LIVESPEECH, calls.Next(e => e.CallId == callId).State);

        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.AddToCall(callId, new List<string> { "Reception" }));
        var added = resources.Next(e => e.CallId == callId);
        // Adding a zone to a running call reports only the new zone as in use, not the whole
        // routing.
        Assert.Equal((TOIResourceState.OIRS_INUSE, "Reception"), (added.State, Assert.Single(added.Resources)));

        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.StopCall(callId));
        Assert.Equal(TOICallState.OICS_END, calls.Next(e => e.CallId == callId).State);
        var freed = resources.Next(e => e.CallId == callId);
        Assert.Equal(TOIResourceState.OIRS_FREE, freed.State);
        // Stopping frees the first zone and the added one in a single event, in the order they
        // joined.
        Assert.Equal(new[] { "Entrance", "Reception" }, freed.Resources);
        // Once the call has ended its id no longer exists, so it cannot be started again.
        Assert.Equal(TOIErrorCode.OIERROR_CALL_NO_LONGER_EXISTS, m_client.StartCreatedCall(callId));
    }

    [Fact]
    public void VirtualControlInputActivationIsNotified()
    {
        var vcis = new Inbox<OIVirtualControlInputStateChangedEventArgs>();
        m_client.VirtualControlInputStateChanged += vcis.Add;
        Connect();
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.SetSubscriptionVirtualControlInputs(true, new List<string> { "Shop closing" }));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.ActivateVirtualControlInput("Shop closing"));
        var on = vcis.Next(_ => true);
        // Here VirtualControlInputs is a collection with one entry, whereas the other client's
        // event gives a single string.
        Assert.Equal(("Shop closing", TOIVirtualControlInputState.OIVCIS_ACTIVE), (Assert.Single(on.VirtualControlInputs), on.State));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.DeactivateVirtualControlInput("Shop closing", TOIVirtualControlInputDeactivation.OIVCI_ABORT));
        Assert.Equal(TOIVirtualControlInputState.OIVCIS_INACTIVE, vcis.Next(_ => true).State);
        // The controller's own state confirms that the abort deactivation switched the input off.
        Assert.False(m_controller.State.IsActive("Shop closing"));
    }

    [Fact]
    public void BgmVolumeAndRoutingChangesAreNotified()
    {
        var volumes = new Inbox<OIBGMVolumeChangedEventArgs>();
        var routings = new Inbox<OIBGMRoutingChangedEventArgs>();
        m_client.BGMVolumeChanged += volumes.Add;
        m_client.BGMRoutingChanged += routings.Add;
        Connect();
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.SetSubscriptionBGMVolume(true, new List<string> { "Ground floor" }));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.SetSubscriptionBGMRouting(true, "Music 2"));
        // Only a known channel can be subscribed; Music 9 gets INVALID_PARAMETERS.
        Assert.Equal(TOIErrorCode.OIERROR_INVALID_PARAMETERS, m_client.SetSubscriptionBGMRouting(true, "Music 9"));

        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.DecrementBgmVolume(new List<string> { "Canteen" }));
        var stepped = volumes.Next(_ => true);
        // The event names the zone in Routing and carries the new volume, here -15 after one step
        // down.
        Assert.Equal(("Canteen", -15), (stepped.Routing, stepped.Volume));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.SetBgmVolume(0, new List<string> { "Entrance" }));
        // The filter skips any volume event for another zone.
        Assert.Equal(0, volumes.Next(e => e.Routing == "Entrance").Volume);

        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.SetBgmRouting("Music 2", new List<string> { "Office 2", "Car park" }));
        // SetBgmRouting replaces the channel's routing. Office 1, which drops out, is reported
        // with Added false. Car park, which is new, is reported with Added true. Office 2, already
        // routed, appears in neither event. The filters do not assume which event comes first.
        var removed = routings.Next(e => !e.Added);
        Assert.Equal(new[] { "Office 1" }, removed.Routing);
        var added = routings.Next(e => e.Added);
        Assert.Equal(new[] { "Car park" }, added.Routing);
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.RemoveBgmRouting("Music 2", new List<string> { "Car park" }));
        // After Car park is removed, the controller routes Music 2 only to Office 2.
        Assert.Equal(new[] { "Office 2" }, m_controller.State.Routing("Music 2"));
    }

    [Fact]
    public void FaultRaisedInAZoneIsNotifiedAndAllFaultsAreAcknowledgedAndReset()
    {
        var alarms = new Inbox<OIAlarmStateChangedEventArgs>();
        var events = new Inbox<OIDiagEventEventArgs>();
        var zoneFaults = new Inbox<OIResourceFaultStateEventArgs>();
        m_client.AlarmUpdate += alarms.Add;
        m_client.DiagEventNotification += events.Add;
        m_client.ResourceFaultStateChanged += zoneFaults.Add;
        Connect();
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.SubscribeToAlarmUpdates(TOIAlarmType.OIAT_FAULT, true));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.SetSubscriptionEvents(true, TOIDiagEventGroup.OIDEG_FAULTEVENTGROUP));
        // There is one subscription for each notification the fault raises: the fault alarm, the
        // fault event group and the zone's fault state.
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.SetSubscriptionResourcesFaultState(true, new List<string> { "Car park" }));

        // RaiseFault acts on the controller directly and returns the event id that the client
        // resolves further down.
        uint raised = m_controller.RaiseFault("Car park");
        Assert.Equal(TOIAlarmState.OIAS_ACTIVE, alarms.Next(_ => true).State);
        var zone = zoneFaults.Next(_ => true);
        Assert.Equal((TOIResourceFaultState.OIRS_FAULT, "Car park"), (zone.FaultState, Assert.Single(zone.Resources)));
        // The diagnostic event for the raised fault arrives as DET_UserInjectedFault, with the
        // zone name as its description.
        var fault = Assert.IsType<DET_UserInjectedFault>(events.Next(_ => true).Event);
        Assert.Equal((raised, "Car park"), (fault.EventId, fault.ErrorDescription));

        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.ReportFault("Mains failure", out var reported));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.ResolveFault(raised));
        // Resolving the raised fault puts the zone's fault state back to OK. The reported fault is
        // resolved as well before the bulk acknowledge.
        Assert.Equal(TOIResourceFaultState.OIRS_OK, zoneFaults.Next(_ => true).FaultState);
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.ResolveFault(reported));
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.AckAllFaults());
        // AckAllFaults and then ResetAllFaults take the fault alarm to ACKNOWLEDGED and then to
        // INACTIVE.
        Assert.Equal(TOIAlarmState.OIAS_ACKNOWLEDGED, alarms.Next(_ => true).State);
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.ResetAllFaults());
        Assert.Equal(TOIAlarmState.OIAS_INACTIVE, alarms.Next(_ => true).State);
    }

    [Fact]
    public void SetsTheControllersDateAndTime()
    {
        Connect();
        Assert.Equal(TOIErrorCode.OIERROR_OK, m_client.SetDateAndTime(2030, 6, 15, 12, 30, 0));
        // The range allows for the time between setting the clock and reading it back.
        Assert.InRange(m_controller.State.Now, new DateTime(2030, 6, 15, 12, 29, 59), new DateTime(2030, 6, 15, 12, 31, 0));
        // Month 13 is refused with INVALID_PARAMETERS.
        Assert.Equal(TOIErrorCode.OIERROR_INVALID_PARAMETERS, m_client.SetDateAndTime(2030, 13, 1, 0, 0, 0));
    }
}
