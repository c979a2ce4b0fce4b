/*
 * Runs the camera library against one ONVIF server shared by every test in the class.
 * ConnectedCamera connects once, and xUnit hands that fixture to each OnvifCameraTests instance.
 * Tests either drive the camera through the library and check the server's State, or change State
 * and wait for the matching trigger to come back through the library's pull point. The server
 * state is shared and xUnit sets no order among the tests, so the event tests switch motion,
 * relay, input and rule back off after their wait.
 */
using Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary;
using OnvifCameraStandIn;

namespace Program.Tests.OnvifCamera
{
    /// <summary>
    /// Fixture: one stand-in camera with the library connected to it.
    /// </summary>
    public sealed class ConnectedCamera : IDisposable
    {
        public ConnectedCamera()
        {
            Connection = new CameraConnection();
            // Connect runs in the constructor, so an Initialize that returns false fails fixture
            // creation. The connection event is kept rather than asserted here, for the first test
            // to check.
            ConnectedEvent = Connection.Connect();
        }

        public CameraConnection Connection { get; }

        public OnvifCameraConnectionChangedEventArgs ConnectedEvent { get; }

        /// <summary>
        /// xUnit disposes the fixture once, after the class's last test, which shuts down the
        /// camera and stops the server.
        /// </summary>
        public void Dispose() => Connection.Dispose();
    }

    /// <summary>
    /// OnvifCamera (014) against the stand-in camera: reading the camera, the actions and the pull point events.
    /// </summary>
    public class OnvifCameraTests : IClassFixture<ConnectedCamera>
    {
        private readonly CameraConnection m_connection;
        private readonly ConnectedCamera m_fixture;

        public OnvifCameraTests(ConnectedCamera fixture)
        {
            m_fixture = fixture;
            m_connection = fixture.Connection;
        }

        private OnvifCameraServer Server => m_connection.Server;

        [Fact]
        public void Connect_ReadsDeviceServicesProfilesRelaysInputsRulesAndTopics()
        {
            var camera = m_connection.Camera;
            Assert.True(m_fixture.ConnectedEvent.Connected);
            Assert.Equal(OnvifCommunicationError.NoError, m_fixture.ConnectedEvent.ErrorCode);
            Assert.True(camera.Connected);
            // Information is checked only by substring, for the attribute text the server puts
            // into its device information.
            Assert.Contains("Manufacturer=\"Stand-in\"", camera.Information);
            Assert.Contains("SerialNumber=\"SI-0001\"", camera.Information);
            Assert.Equal(new[] { "Profile_1" }, camera.MediaProfiles);
            Assert.True(camera.HomePositionSupported);
            // The presets are sorted before comparing, so the test does not depend on the order in
            // which they come back.
            Assert.Equal(new[] { "Pos1: Entrance", "Pos2: Parking" }, camera.PTZPresets.OrderBy(p => p));
            Assert.Equal(new[] { "Relay_1", "Relay_2" }, camera.RelayOutputs);
            // The expected list is the server's own, so this assertion follows whatever auxiliary
            // commands the server declares.
            Assert.Equal(Server.State.AuxiliaryCommands, camera.AuxiliaryCommands);

            // OnvifTriggers maps a trigger type to a pair: Item1 holds the source names and Item2
            // the value type.
            var triggers = camera.OnvifTriggers;
            Assert.Equal(new[] { "DigitalInput_1" }, triggers["DigitalInputActivated"].Item1);
            Assert.Equal(new[] { "Relay_1", "Relay_2" }, triggers["RelayOutputActivated"].Item1);
            Assert.Equal(new[] { "MotionAlarm" }, triggers["StaticBoolTrigger"].Item1);
            Assert.Equal(("ProcessorUsage", "float"), (triggers["StaticFloatTrigger"].Item1.Single(), triggers["StaticFloatTrigger"].Item2));
            Assert.Equal(("MotionRule_1", "boolean"), (triggers["tt:CellMotionDetector"].Item1.Single(), triggers["tt:CellMotionDetector"].Item2));
            // This is the one pull point the connection created; no test in this class makes
            // another.
            Assert.Equal(1, Server.SubscriptionCount);
        }

        [Fact]
        public void GotoHomePosition_MovesTheCameraHome()
        {
            // Moving the camera away first makes the home check meaningful whatever position an
            // earlier test left behind.
            Server.State.MoveTo(new PtzPosition(0.7f, 0.7f, 0.7f));
            Assert.True(m_connection.Camera.GotoHomePosition());
            Assert.Equal(Server.State.HomePosition, Server.State.Position);
        }

        [Fact]
        public void GotoPreset_MovesTheCameraToThePresetOfThatName_AndRefusesAnUnknownName()
        {
            Assert.True(m_connection.Camera.GotoPreset("Pos2: Parking"));
            // Presets[1] is the server's second preset, which the library lists under that name.
            Assert.Equal(Server.State.Presets[1].Position, Server.State.Position);
            // Only the full listed text is accepted; the name part on its own fails.
            Assert.False(m_connection.Camera.GotoPreset("Parking"));
        }

        [Fact]
        public void ActivateRelayOutput_AndItsStop_SetTheRelay_AndAnUnknownRelayFails()
        {
            Assert.True(m_connection.Camera.ActivateRelayOutput("Relay_1"));
            // GetRelay reads the server's own relay state, so this checks that the command reached
            // the camera and not only the library's return value.
            Assert.True(Server.State.GetRelay("Relay_1"));
            Assert.True(m_connection.Camera.DeactivateRelayOutput("Relay_1"));
            Assert.False(Server.State.GetRelay("Relay_1"));
            // Relay_9 is not among the relay outputs read at connect.
            Assert.False(m_connection.Camera.ActivateRelayOutput("Relay_9"));
        }

        [Fact]
        public void AuxiliaryCommand_ReachesTheCamera_AndAnUnsupportedOneFails()
        {
            Assert.True(m_connection.Camera.SendAuxiliaryCommands("tt:Wiper|On"));
            Assert.Equal("On", Server.State.GetAuxiliary("Wiper"));
            // tt:Heater is not in the server's list of auxiliary commands, so this call fails.
            Assert.False(m_connection.Camera.SendAuxiliaryCommands("tt:Heater|On"));
        }

        [Fact]
        public async Task MotionAlarm_ComesBackThroughThePullPoint()
        {
            // The wait is armed before SetMotion, so the event cannot slip past. The value is
            // matched as the text True.
            var motion = m_connection.NextTrigger("StaticBoolTrigger", "MotionAlarm", "True");
            Server.State.SetMotion(true);
            await motion.WaitAsync(CameraConnection.Wait);
            // Motion is switched back off so later tests start from the same shared state.
            Server.State.SetMotion(false);
        }

        [Fact]
        public async Task RelayChange_DigitalInput_AndAnalyticsRule_ComeBackThroughThePullPoint()
        {
            var relay = m_connection.NextTrigger("RelayOutputActivated", "Relay_2", "True");
            var input = m_connection.NextTrigger("DigitalInputActivated", "DigitalInput_1", "True");
            var rule = m_connection.NextTrigger("tt:CellMotionDetector", "MotionRule_1", "True");
            Server.State.SetRelay("Relay_2", true);
            Server.State.SetDigitalInput(true);
            Server.State.SetRule(true);
            // All three waits are armed before any state changes. WhenAll accepts the three events
            // in any order.
            await Task.WhenAll(relay, input, rule).WaitAsync(CameraConnection.Wait);
            Server.State.SetRelay("Relay_2", false);
            Server.State.SetDigitalInput(false);
            Server.State.SetRule(false);
        }
    }
}
