/*
 * Starts a local ONVIF camera server on a free port and builds the library's camera object pointed
 * at its device service URL, so each test owns one pair and disposes of both together. The helpers
 * subscribe to the camera's connection or trigger events before the test acts, and each returns a
 * task that the test awaits against the shared Wait limit.
 */
using Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary;
using OnvifCameraStandIn;
using Camera = Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifCamera;

namespace Program.Tests.OnvifCamera
{
    /// <summary>
    /// The stand-in camera on a free port and the library's <see cref="Camera"/> connected to it.
    /// </summary>
    public sealed class CameraConnection : IDisposable
    {
        /// <summary>
        /// This is the upper bound for every awaited connection or trigger event, so a missing
        /// event fails the test instead of hanging it.
        /// </summary>
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        public CameraConnection()
            : this("admin", "admin", TimeSpan.Zero)
        {
        }

        /// <summary>
        /// The server always expects the user admin with cameraPassword, while user and password
        /// are what the library sends. Giving differing values therefore produces a
        /// wrong-credentials case. cameraClockOffset is handed to the server; ConnectionRulesTests
        /// uses it for a camera whose clock runs ahead.
        /// </summary>
        public CameraConnection(string user, string password, TimeSpan cameraClockOffset, string cameraPassword = "admin")
        {
            Server = new OnvifCameraServer("admin", cameraPassword, cameraClockOffset);
            // Port 0 lets a free port be chosen, and the camera below takes its address from
            // DeviceServiceUrl.
            Server.Start(0);
            Camera = new Camera("cam1", new OnvifConnectionProperties(Server.DeviceServiceUrl, user, password));
        }

        public OnvifCameraServer Server { get; }

        public Camera Camera { get; }

        /// <summary>Initialize the camera and wait for its first connection event.</summary>
        public OnvifCameraConnectionChangedEventArgs Connect()
        {
            // The subscription is made before Initialize, so an event raised while initialisation
            // runs cannot be missed.
            Task<OnvifCameraConnectionChangedEventArgs> connected = NextConnectionEvent();
            Assert.True(Camera.Initialize(1, 2));
            // WaitAsync throws TimeoutException once Wait has passed, and GetAwaiter().GetResult()
            // rethrows it as is, not wrapped in an AggregateException.
            return connected.WaitAsync(Wait).GetAwaiter().GetResult();
        }

        /// <summary>Start waiting for the next connection event.</summary>
        public Task<OnvifCameraConnectionChangedEventArgs> NextConnectionEvent()
        {
            // RunContinuationsAsynchronously keeps the awaiting test's continuation off the thread
            // that raised the camera event.
            var seen = new TaskCompletionSource<OnvifCameraConnectionChangedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The handler is never removed. Later events call TrySetResult on an already completed
            // source, which does nothing, so only the first event counts.
            Camera.CameraConnected += (_, e) => seen.TrySetResult(e);
            return seen.Task;
        }

        /// <summary>Start waiting for a trigger event that matches.</summary>
        public Task<OnvifTriggerChangedEventArgs> NextTrigger(string type, string name, string value)
        {
            var seen = new TaskCompletionSource<OnvifTriggerChangedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            Camera.OnvifTriggerChanged += (_, e) =>
            {
                // Triggers that differ in any of the three fields are ignored, so the task
                // completes on the first event that matches all of them.
                if (e.TriggerType == type && e.TriggerName == name && e.TriggerValue == value)
                {
                    seen.TrySetResult(e);
                }
            };
            return seen.Task;
        }

        public void Dispose()
        {
            Camera.Shutdown();
            Camera.Dispose();
            Server.Stop();
        }
    }
}
