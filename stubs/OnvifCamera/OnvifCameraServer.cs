// Stands in for an ONVIF camera: the HTTP side. Serves the SOAP services on http://localhost:<port>/onvif/...
// (device service /onvif/device_service; the other services and the pull points under /onvif/ too).
// Start(port)/Stop let tests run the camera in-process; Program runs it from the command line.
// The camera's state and SOAP answers live in CameraState and OnvifSoapService, so another front
// (e.g. a WS-Discovery responder on UDP 239.255.255.250:3702) can be added beside the HTTP one.
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace OnvifCameraStandIn
{
    public sealed class OnvifCameraServer : IDisposable
    {
        private readonly OnvifSoapService m_service;
        private WebApplication? m_app;

        public OnvifCameraServer(string user = "admin", string password = "admin", TimeSpan clockOffset = default)
        {
            State = new CameraState();
            m_service = new OnvifSoapService(State, user, password, clockOffset, () => BaseUrl);
            m_service.Log += line => Log?.Invoke(line);
        }

        /// <summary>The camera's state.</summary>
        public CameraState State { get; }

        /// <summary>A line for the console (operations that change the camera).</summary>
        public event Action<string>? Log;

        public int Port { get; private set; }

        public string BaseUrl => "http://localhost:" + Port;

        /// <summary>The address of the device service, which a client is configured with.</summary>
        public Uri DeviceServiceUrl => new(BaseUrl + "/onvif/device_service");

        /// <summary>The number of pull point subscriptions.</summary>
        public int SubscriptionCount => m_service.SubscriptionCount;

        /// <summary>Start serving on localhost:<paramref name="port"/> (and on <paramref name="alsoOnAddress"/> if given); 0 takes a free port.</summary>
        public void Start(int port, string? alsoOnAddress = null)
        {
            if (port == 0)
            {
                using var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;

            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(alsoOnAddress == null ? new[] { BaseUrl } : new[] { BaseUrl, $"http://{alsoOnAddress}:{port}" });
            m_app = builder.Build();
            m_app.MapPost("/onvif/{**path}", HandleAsync);
            m_app.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>Runs until the host is stopped (Ctrl+C, SIGTERM or <see cref="Stop"/>).</summary>
        public Task WaitForShutdownAsync() => m_app?.WaitForShutdownAsync() ?? Task.CompletedTask;

        public void Stop()
        {
            if (m_app != null)
            {
                m_app.StopAsync(TimeSpan.FromSeconds(2)).GetAwaiter().GetResult();
                m_app.DisposeAsync().AsTask().GetAwaiter().GetResult();
                m_app = null;
            }
        }

        public void Dispose() => Stop();

        private async Task HandleAsync(HttpContext context)
        {
            // the raw bytes, as a camera's XML parser sees them (an encoding declaration that does not fit them is an error)
            using var request = new MemoryStream();
            await context.Request.Body.CopyToAsync(request, context.RequestAborted);
            request.Position = 0;
            (int status, string body) = await m_service.HandleAsync(request, context.RequestAborted);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/soap+xml; charset=utf-8";
            await context.Response.WriteAsync(body, context.RequestAborted);
        }
    }
}
