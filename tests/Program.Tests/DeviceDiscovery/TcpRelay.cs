using System.Net;
using System.Net.Sockets;
using Program.Tests.OmneoHelpers;

namespace Program.Tests.DeviceDiscovery;

/// <summary>
/// Forwards TCP connections made to a port inside a network namespace (all its addresses) to localhost:targetPort of
/// the test's own namespace, e.g. so that a program run in a namespace reaches the broker and nginx on "localhost".
/// </summary>
internal sealed class TcpRelay : IDisposable
{
    private readonly TcpListener m_listener;
    private readonly int m_targetPort;

    public TcpRelay(string ns, int port, int targetPort)
    {
        m_targetPort = targetPort;
        // The listener is made inside the namespace so that it binds there. A socket keeps the
        // namespace it was created in, so accepting may go on from any thread.
        m_listener = NetworkNamespaces.RunIn(ns, () =>
        {
            var listener = TcpListener.Create(port);
            listener.Start();
            return listener;
        });
        // The accept loop is left unobserved. It ends when Dispose stops the listener and the
        // pending accept throws.
        _ = AcceptAsync();
    }

    public void Dispose() => m_listener.Stop();

    private async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient inner;
            try
            {
                inner = await m_listener.AcceptTcpClientAsync();
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                return;
            }
            _ = PumpAsync(inner);
        }
    }

    private async Task PumpAsync(TcpClient inner)
    {
        using (inner)
        using (var outer = new TcpClient(AddressFamily.InterNetwork))
        {
            try
            {
                // This socket is made outside RunIn, in the test's own namespace, so Loopback is
                // the test's localhost.
                await outer.ConnectAsync(IPAddress.Loopback, m_targetPort);
                NetworkStream a = inner.GetStream(), b = outer.GetStream();
                // When either direction ends, both clients are disposed, which also closes the
                // other direction.
                await Task.WhenAny(a.CopyToAsync(b), b.CopyToAsync(a));
            }
            catch (Exception ex) when (ex is SocketException || ex is IOException || ex is ObjectDisposedException)
            {
            }
        }
    }
}
