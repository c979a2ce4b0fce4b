/*
 * Checks the protocol itself rather than the fixture's features. The reconnect test has a
 * PanelConnection of its own, because it drops every connection and waits for the client's retry,
 * which would disrupt a shared fixture. The other two tests need no connection at all: one
 * round-trips a PanelStatusMessage with three item kinds through Marshal and Unmarshal, and the
 * other checks that ParseCommand recognises a raw history request and marshals it back byte for
 * byte.
 */
using Ixdalin.BGSeriesControlPanel.OpenInterface;
using Ixdalin.BGSeriesControlPanel.OpenInterface.Commands;

namespace Program.Tests.BGPanel;

public class BGSeriesControlPanelProtocolTests
{
    [Fact]
    public void ReconnectsAfterThePanelDropsTheConnection()
    {
        // Disposing at the end of the test terminates this client and stops this panel.
        using var c = new PanelConnection();

        c.Panel.DropConnections();

        // The disconnect event must come first; only then is Connected expected to be false.
        Assert.NotNull(c.Connections.WaitFor(e => !e.Connected));
        Assert.False(c.Client.Connected);
        // the client tries again 10 s after losing the connection
        Assert.NotNull(c.Connections.WaitFor(e => e.Connected, 15000));
        // After reconnecting, the client has read the configuration again: two areas, Office and
        // Warehouse.
        Assert.Equal(2, c.Client.Areas.Count);
        Assert.True(c.Client.SetOutputState("Siren", OutputStatus.Active));
        // Siren is output 1 on the panel.
        Assert.Equal(OutputStatus.Active, c.Panel.OutputStatusOf(1));
    }

    [Fact]
    public void StatusMessageCarriesSeveralItems()
    {
        var message = new PanelStatusMessage();
        // Point 300 does not fit in a byte, so this also checks that point numbers are carried in
        // two bytes.
        message.AddStatusItem(new PointStateStatusItem(new List<PointStateStatusItem.PointStateEntry> { new(300, PointStatus.Open), new(4, PointStatus.Short) }));
        message.AddStatusItem(new AreaOnOffStatusItem(new List<AreaOnOffStatusItem.AreaOnOffStateEntry> { new(2, AreaStatus.AllOn) }));
        message.AddStatusItem(new ConfigurationChangeStatusItem(0xA1B2C3D4));
        byte[] raw = message.Marshal;

        var read = new PanelStatusMessage();
        Assert.True(read.Unmarshal(raw));

        // GetLength reports 3 less than the full marshalled length of the message.
        Assert.Equal(raw.Length - 3, PanelStatusMessage.GetLength(raw));
        Assert.Equal(3, read.StatusItems.Count);
        var points = Assert.IsType<PointStateStatusItem>(read.StatusItems[0]);
        Assert.Equal(new[] { (ushort)300, (ushort)4 }, points.Entries.Select(e => e.PointNumber));
        Assert.Equal(PointStatus.Short, points.Entries[1].PointStatus);
        var area = Assert.Single(Assert.IsType<AreaOnOffStatusItem>(read.StatusItems[1]).Entries);
        Assert.Equal(AreaStatus.AllOn, area.AreaStatus);
        // The 32-bit CRC must come back unchanged, high byte included.
        Assert.Equal(0xA1B2C3D4u, Assert.IsType<ConfigurationChangeStatusItem>(read.StatusItems[2]).Crc);
    }

    [Fact]
    public void PanelSideParsesARawHistoryRequest()
    {
        // 10 events from event 1, as the client asks a polled panel; the panel side had no case for it and threw
        byte[] buffer = new byte[64];
        new byte[] { 0x01, 0x06, 0x15, 10, 0, 0, 0, 1 }.CopyTo(buffer, 0);

        BGSeriesControlPanelCommand cmd = BGSeriesControlPanelCommand.ParseCommand(buffer);

        Assert.Equal(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqRawHistoryEventsType, cmd.CommandType);
        // Marshal must reproduce exactly the 8 request bytes; the zero padding after them is not
        // part of the command.
        Assert.Equal(buffer.Take(8), cmd.Marshal);
    }
}
