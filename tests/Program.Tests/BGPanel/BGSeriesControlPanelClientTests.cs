/*
 * Drives a BGSeriesControlPanelOpenInterfaceClient against an in-process BGPanelStandIn through
 * the PanelConnection fixture. Each test sends a command through the client, checks the result in
 * the panel's own state through its accessors, and then waits on the fixture's event queues for
 * the matching client event. Because IClassFixture gives each test class its own fixture instance,
 * each class has its own panel and connection, so the renames made by
 * BGSeriesControlPanelTextTests are never seen by the first class. Tests within a class share one
 * panel, so the tests that fault a point or change an area put it back afterwards. SetsADoorText
 * bypasses the client: it uses a BGPanelSession and the Send helper, which marshal, parse and
 * answer commands directly.
 */
using BGPanel;
using Ixdalin.BGSeriesControlPanel.OpenInterface;
using Ixdalin.BGSeriesControlPanel.OpenInterface.Commands;

namespace Program.Tests.BGPanel;

/// <summary>001's client against 001's own panel side (the stand-in panel) over loopback TLS; one connection for the class.</summary>
public class BGSeriesControlPanelClientTests : IClassFixture<PanelConnection>
{
    /// <summary>
    /// One fixture instance is shared by every test in this class, so panel state left by one test
    /// is seen by the next.
    /// </summary>
    private readonly PanelConnection m_c;

    public BGSeriesControlPanelClientTests(PanelConnection connection)
    {
        m_c = connection;
    }

    [Fact]
    public void ConnectsIdentifiesLogsInAndReadsTheConfiguration()
    {
        // The fixture constructor has already waited for the Connected event, so identification,
        // login and the configuration read are done by now.
        BGSeriesControlPanelOpenInterfaceClient client = m_c.Client;

        Assert.True(client.Connected);
        Assert.Equal(PanelId.B9512G, client.PanelType);
        Assert.Equal("3.10", client.FirmwareVersion);
        Assert.Equal("5.02.00", client.AutomationProtocol);
        // OrderBy makes these checks independent of the order in which the client lists the names;
        // the expected arrays are given in sorted order.
        Assert.Equal(new[] { "Office", "Warehouse" }, client.Areas.OrderBy(s => s));
        Assert.Equal(new[] { "Dock Door", "Front Door Contact", "Hall PIR", "Office PIR", "Office Window", "Warehouse PIR" }, client.Points.OrderBy(s => s));
        Assert.Equal(new[] { "Dock Entrance", "Main Entrance" }, client.Doors.OrderBy(s => s));
        Assert.Equal(new[] { "Gate Relay", "Siren", "Strobe" }, client.Outputs.OrderBy(s => s));
    }

    [Fact]
    public void RefusesAWrongPasscode()
    {
        // Two extra clients on the fixture's panel port. Only the passcode differs, and "999999"
        // is not PanelConnection.Passcode; both are disposed at the end of the test.
        using var wrong = new BGSeriesControlPanelOpenInterfaceClient("wrong", new BGSeriesControlPanelConnectionProperties("localhost", m_c.Panel.Port, "999999"));
        using var right = new BGSeriesControlPanelOpenInterfaceClient("right", new BGSeriesControlPanelConnectionProperties("localhost", m_c.Panel.Port, PanelConnection.Passcode));

        Assert.False(wrong.TestConnection());
        // The correct passcode still succeeds, which shows that the false above comes from the
        // passcode and not from the panel refusing new connections.
        Assert.True(right.TestConnection());
    }

    [Fact]
    public void ArmsAndDisarmsAnArea()
    {
        // Warehouse is area 2 on the panel (see AreaStatusOf(2) and AreaNumber == 2), and a master
        // delay arm leaves it AllOn.
        Assert.True(m_c.Client.ArmPanelArea("Warehouse", ArmingType.MasterDelayArm));
        Assert.Equal(AreaStatus.AllOn, m_c.Panel.AreaStatusOf(2));
        // WaitFor drops any non-matching events before the match, so events left in the queue by
        // earlier tests in this class are skipped.
        Assert.NotNull(m_c.Areas.WaitFor(e => e.AreaName == "Warehouse" && e.AreaNumber == 2 && e.Status == AreaStatus.AllOn));

        Assert.True(m_c.Client.ArmPanelArea("Warehouse", ArmingType.Disarm));
        Assert.Equal(AreaStatus.Disarmed, m_c.Panel.AreaStatusOf(2));
        Assert.NotNull(m_c.Areas.WaitFor(e => e.AreaName == "Warehouse" && e.Status == AreaStatus.Disarmed));

        // an area the panel does not have is never sent
        Assert.False(m_c.Client.ArmPanelArea("Garage", ArmingType.MasterDelayArm));
    }

    [Fact]
    public void RefusedCommandReturnsFalse()
    {
        // the panel answers with a NAK (a faulted point and no force), the client reads it as refused
        m_c.Panel.SetPointState(6, PointStatus.Missing);
        // The finally block clears point 6 even if an assertion fails, so that later tests in this
        // class can still arm Warehouse.
        try
        {
            // Point 6 is Missing and this arm does not force it, so the panel refuses.
            // ArmPanelArea returns false and area 2 keeps its state.
            Assert.False(m_c.Client.ArmPanelArea("Warehouse", ArmingType.AwayArm));
            Assert.Equal(AreaStatus.Disarmed, m_c.Panel.AreaStatusOf(2));
        }
        finally
        {
            m_c.Panel.SetPointState(6, PointStatus.Normal);
        }
    }

    [Fact]
    public void SetsAnOutput()
    {
        // Strobe is output 2 on the panel; the event must carry the name, the number and the new
        // state.
        Assert.True(m_c.Client.SetOutputState("Strobe", OutputStatus.Active));

        Assert.Equal(OutputStatus.Active, m_c.Panel.OutputStatusOf(2));
        Assert.NotNull(m_c.Outputs.WaitFor(e => e.OutputName == "Strobe" && e.OutputNumber == 2 && e.OutputState == OutputStatus.Active));
    }

    [Fact]
    public void SetsADoorState()
    {
        // Main Entrance is door 1 on the panel.
        Assert.True(m_c.Client.SetDoorState("Main Entrance", DoorState.UnlockDoor));

        // DoorStatusOf returns a byte, so the bitmask is cast to match. The check requires that
        // exactly the unlocked bit is set and no other bit.
        Assert.Equal((byte)DoorStatusBitmasks.DoorUnlocked, m_c.Panel.DoorStatusOf(1));
        // UnlockedChanged limits the match to events in which the unlocked bit flipped, not to any
        // door event.
        DoorStateEventArgs? e = m_c.Doors.WaitFor(d => d.DoorName == "Main Entrance" && d.UnlockedChanged);
        Assert.NotNull(e);
        Assert.True(e.Unlocked);
    }

    [Fact]
    public void PanelSideChangesReachTheClient()
    {
        // HandleLine takes a text command on the panel side and returns it normalised: "open" is
        // echoed as the enum name "Open".
        Assert.Equal("point 3 Open", m_c.Panel.HandleLine("point 3 open"));
        Assert.Equal("area 1 PartOnDelay", m_c.Panel.HandleLine("area 1 PartOnDelay"));

        // Point 3 is Office Window in area 1; both changes were made on the panel side and must
        // arrive at the client as pushed events.
        Assert.NotNull(m_c.Points.WaitFor(e => e.PointNumber == 3 && e.PointName == "Office Window" && e.AreaNumber == 1 && e.PointState == PointStatus.Open));
        Assert.NotNull(m_c.Areas.WaitFor(e => e.AreaNumber == 1 && e.Status == AreaStatus.PartOnDelay));
        // Reset directly on the panel, because the next test in this class sees the same point and
        // area.
        m_c.Panel.SetPointState(3, PointStatus.Normal);
        m_c.Panel.SetAreaState(1, AreaStatus.Disarmed);
    }
}

/// <summary>Text changes alter the configuration that the client reads: on a connection of their own.</summary>
public class BGSeriesControlPanelTextTests : IClassFixture<PanelConnection>
{
    /// <summary>
    /// A separate fixture, so the renames below stay on this class's own panel.
    /// </summary>
    private readonly PanelConnection m_c;

    public BGSeriesControlPanelTextTests(PanelConnection connection)
    {
        m_c = connection;
    }

    [Fact]
    public void SetsTextsAndThePanelClock()
    {
        // Office is area 1, Hall PIR is point 2 and Gate Relay is output 3 (see the panel reads
        // below).
        Assert.True(m_c.Client.SetAreaText("Office", "Front Office"));
        Assert.True(m_c.Client.SetPointText("Hall PIR", "Hall Motion"));
        Assert.True(m_c.Client.SetOutputText("Gate Relay", "Gate Opener"));
        // The arguments are month, day, two-digit year, hour and minute: (12, 24, 26, 18, 30)
        // becomes 2026-12-24 18:30. Month 13 is rejected, so the second call returns false.
        Assert.True(m_c.Client.SetPanelDateTime(12, 24, 26, 18, 30));
        Assert.False(m_c.Client.SetPanelDateTime(13, 24, 26, 18, 30));

        Assert.Equal("Front Office", m_c.Panel.AreaText(1));
        Assert.Equal("Hall Motion", m_c.Panel.PointText(2));
        Assert.Equal("Gate Opener", m_c.Panel.OutputText(3));
        DateTime panelTime = m_c.Panel.PanelTime;
        Assert.Equal("2026-12-24 18:30", panelTime.ToString("yyyy-MM-dd HH:mm"));

        // the panel pushes each configuration change; the client reads the configuration again on its next heartbeat
        Assert.NotNull(m_c.ConfigurationChanges.WaitFor(e => m_c.Client.Outputs.Contains("Gate Opener"), 12000));
        // These two are checked only after Gate Opener appears; their renames were pushed before
        // the output rename, so the same re-read already holds them.
        Assert.Contains("Front Office", m_c.Client.Areas);
        Assert.Contains("Hall Motion", m_c.Client.Points);
        Assert.Contains("Gate Opener", m_c.Client.Outputs);
    }

    [Fact]
    public void SetsADoorText()
    {
        // the client has no call for door texts: send 001's own command to the panel side as the server parses it
        var session = new BGPanelSession(m_c.Panel);
        // The finally block closes the hand-made session even if an assertion fails.
        try
        {
            // Log in first, as the client does. The property pattern checks both the response type
            // and Authorized in a single expression.
            Assert.True(Send(session, new Mode2Passcode(PanelConnection.Passcode)) is Mode2PasscodeResponse { Authorized: true });

            // Door 2 is Dock Entrance; it is renamed through the raw command.
            BGSeriesControlPanelResponse response = Send(session, new Mode2SetDoorText(2, "Dock Gate"));

            Assert.IsType<Mode2SetDoorTextResponse>(response);
            Assert.Equal(ResponseType.Ack, response.Type);
            Assert.Equal("Dock Gate", m_c.Panel.DoorText(2));
        }
        finally
        {
            session.Close();
        }
    }

    /// <summary>Marshals the command, parses it as the panel side does, and reads the answer as the client does.</summary>
    private static BGSeriesControlPanelResponse Send(IBGSeriesControlPanel panel, BGSeriesControlPanelCommand cmd)
    {
        // A 2048-byte zero-filled buffer, into which the marshalled command is copied at offset 0,
        // is what ParseCommand reads.
        byte[] buffer = new byte[2048];
        cmd.Marshal.CopyTo(buffer, 0);
        BGSeriesControlPanelResponse response = panel.HandleCommand(BGSeriesControlPanelCommand.ParseCommand(buffer));
        // CreateResponse is given the original command so that it can pick the response class; the
        // test then checks that this is Mode2SetDoorTextResponse.
        return BGSeriesControlPanelResponse.CreateResponse(cmd, response.Marshal);
    }
}
