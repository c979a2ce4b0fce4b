/*
 * Tests a camera against a server held by CameraConnection, covering authentication, connecting
 * with a shifted camera clock, the pull point's long wait, unsubscribing and losing the server.
 * Each test builds its own connection and disposes it through using, so no server or subscription
 * carries over between tests. The pull-point test skips the Camera and sends the event messages
 * itself, in order: create a subscription, pull twice, then unsubscribe. The server's
 * SubscriptionCount confirms that shutdown or unsubscribe removed the subscription.
 */
using Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary;
using Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Events;

namespace Program.Tests.OnvifCamera
{
    /// <summary>
    /// The rules the connection rests on: WS-UsernameToken digest, the clock taken from the camera,
    /// the long pull of the pull point, and a lost camera.
    /// </summary>
    public class ConnectionRulesTests
    {
        [Fact]
        public void TestConnection_SucceedsWithTheRightPassword_AndAWrongOneFailsWithAnAuthorisationError()
        {
            // The password sent matches cameraPassword, while the second connection sends "admin"
            // against "secret".
            using var right = new CameraConnection("admin", "secret", TimeSpan.Zero, cameraPassword: "secret");
            Assert.True(right.Camera.TestConnection());

            using var wrong = new CameraConnection("admin", "admin", TimeSpan.Zero, cameraPassword: "secret");
            Assert.False(wrong.Camera.TestConnection());
            // TestConnection only gives a bool, so TestConnectionNEW is used to tell an
            // authorisation failure apart from other errors.
            Assert.Equal(OnvifCommunicationError.AuthorizationFailure, wrong.Camera.TestConnectionNEW());
        }

        [Fact]
        public void Connect_WithAWrongPassword_ReportsNotConnectedWithAnAuthorisationFailure()
        {
            using var wrong = new CameraConnection("admin", "admin", TimeSpan.Zero, cameraPassword: "secret");
            OnvifCameraConnectionChangedEventArgs e = wrong.Connect();
            Assert.False(e.Connected);
            Assert.Equal(OnvifCommunicationError.AuthorizationFailure, e.ErrorCode);
            // The camera's own Connected flag has to agree with the event it raised.
            Assert.False(wrong.Camera.Connected);
        }

        [Fact]
        public void Connect_TakesTheClockFromTheCamera_SoTheDigestIsFreshOnACameraTwoHoursAhead()
        {
            using var connection = new CameraConnection("admin", "admin", TimeSpan.FromHours(2));
            OnvifCameraConnectionChangedEventArgs e = connection.Connect();
            // ErrorCode is the assertion message, so a failed connect shows which error occurred.
            Assert.True(e.Connected, e.ErrorCode.ToString());
        }

        [Fact]
        public void PullMessages_WaitsOnTheCameraForItsWholeTimeout_WithinTheHttpTimeout()
        {
            using var connection = new CameraConnection();
            var logger = new OnvifLogger();
            using var tokens = new CancellationTokenHelper();
            // A local function builds new credentials for each request instead of reusing one set.
            OnvifUserCredentials Credentials() => OnvifAuthentication.Authenticate("admin", "admin", TimeSpan.Zero);
            var events = new Uri(connection.Server.BaseUrl + "/onvif/event_service");

            // "PT60S" is an ISO 8601 duration of sixty seconds for the subscription.
            OnvifCreatePullPointSubscriptionResponse subscription = OnvifCreatePullPointSubscriptionRequest.SendMessage(logger, tokens, Credentials(), events, "PT60S");
            Assert.NotNull(subscription);
            // Later pulls and the unsubscribe go to the address the camera returned, not to the
            // event service address.
            var pullPoint = new Uri(subscription.SubscriptionReferenceAddress);

            // the first pull takes the initial states, the second waits out its two seconds: longer than the message timeout of one second
            Assert.NotEmpty(OnvifPullMessagesRequest.SendMessage(logger, tokens, Credentials(), pullPoint, subscription.SubscriptionReferenceId, "PT2S", out _, 1).Notifications);
            OnvifPullMessagesResponse idle = OnvifPullMessagesRequest.SendMessage(logger, tokens, Credentials(), pullPoint, subscription.SubscriptionReferenceId, "PT2S", out OnvifCommunicationError error, 1);
            // NoError together with an empty list means the wait ran its full length and was not
            // cut off.
            Assert.Equal(OnvifCommunicationError.NoError, error);
            Assert.Empty(idle.Notifications);

            Assert.NotNull(OnvifPullPointUnsubscribeRequest.SendMessage(logger, tokens, Credentials(), pullPoint, subscription.SubscriptionReferenceId));
            // Unsubscribing removed the only subscription this test created.
            Assert.Equal(0, connection.Server.SubscriptionCount);
        }

        [Fact]
        public void Shutdown_UnsubscribesThePullPointOnTheCamera()
        {
            using var connection = new CameraConnection();
            Assert.True(connection.Connect().Connected);
            // Connect leaves exactly one subscription on the server.
            Assert.Equal(1, connection.Server.SubscriptionCount);

            connection.Camera.Shutdown();
            Assert.Equal(0, connection.Server.SubscriptionCount);
        }

        [Fact]
        public async Task CameraGone_ThePullPointFails_AndTheCameraReportsDisconnected()
        {
            using var connection = new CameraConnection();
            Assert.True(connection.Connect().Connected);
            // The task is taken before the server stops, so the disconnect event cannot slip past
            // unobserved.
            Task<OnvifCameraConnectionChangedEventArgs> lost = connection.NextConnectionEvent();

            connection.Server.Stop();

            // Bounding the wait makes a missing event fail the test instead of hanging it.
            OnvifCameraConnectionChangedEventArgs e = await lost.WaitAsync(CameraConnection.Wait);
            Assert.False(e.Connected);
            Assert.False(connection.Camera.Connected);
        }
    }
}
