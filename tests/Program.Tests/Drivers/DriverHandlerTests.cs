/*
 * Tests the DriverHandler program's start and its Intrusion and MQTT device jobs over the broker;
 * the other partial files add the camera and PA jobs. The DriverHandlerProgram fixture is shared
 * by every test in the class. Each test names its systems with its own prefix plus m_program.Run,
 * and disconnects a system by publishing an empty payload on its connection topic. Requests go out
 * on S2S/Connection, S2S/TestConnection and S2S/Actions topics. Results are read back from trigger
 * and result topics or from the panel's state.
 */
using System.Text.Json;
using Ixdalin.BGSeriesControlPanel.OpenInterface;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;
using DoorState = Ixdalin.BGSeriesControlPanel.OpenInterface.Commands.DoorState;
using Program.Tests.PaController;

namespace Program.Tests.Drivers;

/// <summary>
/// The DriverHandler program's jobs, driven over the real broker as S2SAdapterService drives it (behind the licence check:
/// the tests publish the requests themselves) against one stand-in of each kind. The PA controllers need the fixed
/// ports 9401/9403, so these tests share the collection of the PA controller tests, which runs alone.
/// </summary>
[Collection(PaPorts.Name)]
public sealed partial class DriverHandlerTests : IClassFixture<DriverHandlerProgram>
{
    private readonly DriverHandlerProgram m_program;

    public DriverHandlerTests(DriverHandlerProgram program)
    {
        m_program = program;
    }

    [Fact]
    public void Start_PublishesPresence_AndTheConnectionPropertiesOfAllFiveDrivers()
    {
        // Presence is checked first. Then each of the five driver types must have published a
        // connection description with at least one property.
        m_program.WaitForMessage("S2S/Clients/Ixdalin.S2SAdapter.DriverHandler", p => p == "{\"Value\":\"online\"}");
        foreach (var type in new[] { DriverHandlerProgram.Intrusion, DriverHandlerProgram.Camera, DriverHandlerProgram.Brivavia, DriverHandlerProgram.Praesensa, DriverHandlerProgram.MqttDevice })
        {
            var description = JsonDocument.Parse(m_program.WaitForMessage("S2S/Connection/" + type)).RootElement;
            Assert.NotEqual(0, description.GetProperty("ConnectionProperties").GetArrayLength());
        }
        // the password travels wrapped: S2SAdapterService wraps what is described as an encoded string
        var intrusion = JsonDocument.Parse(m_program.WaitForMessage("S2S/Connection/Intrusion")).RootElement.GetProperty("ConnectionProperties");
        // Single also fails when the list holds no Password property or more than one.
        Assert.Equal("valueEncodedString", intrusion.EnumerateArray().Single(p => p.GetProperty("Name").GetString() == "Password").GetProperty("ValueType").GetString());
    }

    [Fact]
    public void Intrusion_ConnectsByRequest_RunsItsActions_PublishesPanelChanges_AndClearsItsValuesOnDisconnect()
    {
        string name = "panel" + m_program.Run;
        string triggers = $"S2S/Triggers/Intrusion/{name}";
        m_program.Connect(DriverHandlerProgram.Intrusion, name, PanelAddress("123456"));

        // Names from the panel's configuration must appear in both descriptions: Main Entrance
        // among the actions, Hall PIR among the triggers.
        var actions = JsonDocument.Parse(m_program.WaitForMessage($"S2S/Actions/Intrusion/{name}", p => p.Length > 0)).RootElement.ToString();
        Assert.Contains("ArmDisarmArea", actions);
        Assert.Contains("Main Entrance", actions);
        Assert.Contains("Hall PIR", JsonDocument.Parse(m_program.WaitForMessage(triggers, p => p.Length > 0)).RootElement.ToString());

        // The three requests go out together, and the wait below checks all three results at once.
        m_program.Request($"S2S/Actions/Intrusion/{name}/ArmDisarmArea/arm", m_program.Property("AreaName", "Warehouse"), m_program.Property("AreaState", nameof(ArmingType.MasterInstantArm)));
        m_program.Request($"S2S/Actions/Intrusion/{name}/SetDoorState/unlock", m_program.Property("DoorName", "Main Entrance"), m_program.Property("DoorState", nameof(DoorState.UnlockDoor)));
        m_program.Request($"S2S/Actions/Intrusion/{name}/SetOutputState/siren", m_program.Property("OutputName", "Siren"), m_program.Property("OutputState", nameof(OutputStatus.Active)));
        // The test relies on Warehouse being area 2, Main Entrance door 1 and Siren output 1 on
        // the panel. The door status is a set of bits, so only the unlocked bit is tested.
        TestPrograms.WaitUntil(() => m_program.Panel.AreaStatusOf(2) == AreaStatus.AllOnInstantArmed
                                             && (m_program.Panel.DoorStatusOf(1) & (byte)DoorStatusBitmasks.DoorUnlocked) != 0
                                             && m_program.Panel.OutputStatusOf(1) == OutputStatus.Active,
            TimeSpan.FromSeconds(10), () => "the panel did not follow the actions:\n" + m_program.Panel.Describe());
        m_program.WaitForValue($"{triggers}/Area/Warehouse", nameof(AreaStatus.AllOnInstantArmed));
        m_program.WaitForValue($"{triggers}/Output/Siren", nameof(OutputStatus.Active));

        // Point 2 is changed on the panel itself and must arrive as the value of Hall PIR.
        m_program.Panel.SetPointState(2, PointStatus.Open);
        m_program.WaitForValue($"{triggers}/Point/Hall PIR", nameof(PointStatus.Open));

        m_program.Publish($"S2S/Connection/Intrusion/{name}", string.Empty);
        m_program.WaitForValue($"{triggers}/Connection/Connected", "False");
        // After the disconnect, both the point's value and the action description are expected as
        // empty messages.
        m_program.WaitForMessage($"{triggers}/Point/Hall PIR", p => p.Length == 0);
        m_program.WaitForMessage($"S2S/Actions/Intrusion/{name}", p => p.Length == 0);
        // The panel side must see its connection closed as well, not only the broker topics.
        TestPrograms.WaitUntil(() => m_program.Panel.ConnectionCount == 0, TimeSpan.FromSeconds(10), () => "the panel connection stayed open");
    }

    [Fact]
    public void Intrusion_TestConnection_AnswersTrueForTheRightPasscodeOnly_AndAWrongPasscodeNeverConnects()
    {
        string test = "test" + m_program.Run;
        m_program.Request($"S2S/TestConnection/Intrusion/{test}", PanelAddress("123456"));
        m_program.WaitForValue($"S2S/TestConnection/Intrusion/{test}/TestConnectionResult", "True");
        // The "-wrong" suffix keeps the second result on a topic of its own.
        m_program.Request($"S2S/TestConnection/Intrusion/{test}-wrong", PanelAddress("654321"));
        m_program.WaitForValue($"S2S/TestConnection/Intrusion/{test}-wrong/TestConnectionResult", "False");

        string name = "wrong" + m_program.Run;
        m_program.Request($"S2S/Connection/Intrusion/{name}", PanelAddress("654321"));
        // the panel refuses the passcode: the system is reported disconnected, never connected
        m_program.WaitForValue($"S2S/Triggers/Intrusion/{name}/Connection/Connected", "False");
        // This checks every message the fixture has received, so Connected must never have carried
        // True, not just ended as False.
        Assert.DoesNotContain(m_program.Messages, m => m.Topic == $"S2S/Triggers/Intrusion/{name}/Connection/Connected" && m.Payload.Contains("True", StringComparison.Ordinal));
        // Removes the refused system from the shared program.
        m_program.Publish($"S2S/Connection/Intrusion/{name}", string.Empty);
    }

    [Fact]
    public void ActionSwitchedOff_IsNotRun_AndATestOfAnUnknownTypeAnswersFalse()
    {
        string name = "switch" + m_program.Run;
        string root = m_program.RootTopic + "/switch";
        m_program.Connect(DriverHandlerProgram.MqttDevice, name, m_program.Property("RootTopic", root));
        // The switched-off request is sent before the enabled one. Waiting for "on" gives "off"
        // time to appear if it were run, assuming requests are handled in order.
        m_program.Request($"S2S/Actions/Mqtt Device/{name}/PublishMessage/off", m_program.Property("Topic", "out"), m_program.Property("Message", "off"),
            m_program.Property("EnableAction", "False"));
        m_program.Request($"S2S/Actions/Mqtt Device/{name}/PublishMessage/on", m_program.Property("Topic", "out"), m_program.Property("Message", "on"),
            m_program.Property("EnableAction", "True"));
        m_program.WaitForMessage(root + "/out", p => p == "on");
        Assert.DoesNotContain(m_program.Messages, m => m.Topic == root + "/out" && m.Payload == "off");

        // A test of a type with no driver must still be answered, with False.
        m_program.Request($"S2S/TestConnection/NoSuchType/{name}", m_program.Property("HostOrIp", "localhost"));
        m_program.WaitForValue($"S2S/TestConnection/NoSuchType/{name}/TestConnectionResult", "False");
    }

    [Fact]
    public void DiagnosticsUdpLogging_SendsTheLogToTheAnnouncedReceiver_UntilItIsWithdrawn()
    {
        // Port 0 lets the operating system choose a free loopback port; it is read back and
        // announced in the JSON receiver.
        using var receiver = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0));
        int port = ((System.Net.IPEndPoint)receiver.Client.LocalEndPoint!).Port;
        m_program.Publish("S2S/Diagnostics/UdpLogging", MqttClient.SerializeObject(new JsonUdpReceiver("localhost", port)));
        string marker = "NoSuchType" + m_program.Run;
        var received = new List<string>();
        // Each attempt sends a new connection request of the unknown type and waits up to one
        // second for a datagram. This keeps producing log lines until one carrying the marker
        // arrives.
        TestPrograms.WaitUntil(() =>
        {
            // an unknown system type is logged as an error
            m_program.Request($"S2S/Connection/{marker}/x", m_program.Property("HostOrIp", "localhost"));
            var datagram = receiver.ReceiveAsync(new CancellationTokenSource(1000).Token).AsTask();
            try
            {
                // A timed-out receive surfaces as an AggregateException from Result; it ends the
                // attempt without adding a line.
                received.Add(System.Text.Encoding.UTF8.GetString(datagram.Result.Buffer));
            }
            catch (AggregateException)
            {
            }
            return received.Any(r => r.Contains(marker, StringComparison.Ordinal));
        }, TimeSpan.FromSeconds(10), () => "no log line by UDP: " + string.Join("\n", received));

        // An empty payload on the same topic withdraws the receiver.
        m_program.Publish("S2S/Diagnostics/UdpLogging", string.Empty);
        // The pause lets datagrams already in flight arrive, and the loop drains them so they are
        // not taken for logging after the withdrawal.
        Thread.Sleep(500);
        while (receiver.Available > 0)
        {
            receiver.ReceiveAsync().Wait();
        }
        m_program.Request($"S2S/Connection/{marker}/y", m_program.Property("HostOrIp", "localhost"));
        // A new error line, for system y, must not reach the receiver within 1.5 seconds.
        Assert.False(receiver.ReceiveAsync().Wait(1500), "the log still goes to the withdrawn receiver");
    }

    /// <summary>
    /// The port is formatted with the invariant culture. The passcode goes as a wrapped property,
    /// matching the Password that the description marks as valueEncodedString.
    /// </summary>
    private SystemProperty[] PanelAddress(string passcode) => new[]
    {
        m_program.Property("HostOrIp", "localhost"),
        m_program.Property("Port", m_program.Panel.Port.ToString(System.Globalization.CultureInfo.InvariantCulture)),
        m_program.Wrapped("Password", passcode),
    };
}
