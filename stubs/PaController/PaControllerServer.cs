// Stands in for a PRAESENSA / Brivavia controller: listens on localhost (PRAESENSA over TLS with a self-made
// certificate, or plain TCP), runs one session per open-interface client and hands every change in the
// controller's state to the sessions, which pass on what each client subscribed to. Start(port)/Stop() let
// tests run it in-process; Program runs it from the command line.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;

namespace PaController;

public sealed class PaControllerServer : IDisposable
{
    private readonly ControllerOptions m_options;
    private readonly ConcurrentDictionary<int, Session> m_sessions = new();
    private readonly List<TcpListener> m_listeners = new();
    private CancellationTokenSource? m_stop;
    private SelfMadeCertificate? m_certificate;
    private int m_nextSession;

    public PaControllerServer(ControllerOptions options)
    {
        m_options = options;
        State = new ControllerState { Publish = Publish };
    }

    public ControllerState State { get; }

    public void Start(int port)
    {
        if (m_stop != null) throw new InvalidOperationException("already started");
        bool tls = m_options.Mode == ControllerMode.Praesensa && m_options.Tls;
        if (tls)
        {
            m_certificate = new SelfMadeCertificate();
            // Adds the self-made CA to the current user's root store until Stop disposes the
            // certificate, so that local clients accept the server certificate; a real controller
            // presents its own certificate and changes no trust store on the client's machine.
            m_certificate.Trust();
        }
        m_stop = new CancellationTokenSource();
        // Listens only on the IPv4 and IPv6 loopback addresses, so only clients on this machine
        // can connect, unlike a real controller, which is reached over the network.
        var v4 = new TcpListener(IPAddress.Loopback, port);
        v4.Start();
        m_listeners.Add(v4);
        if (Socket.OSSupportsIPv6)
        {
            try
            {
                var v6 = new TcpListener(IPAddress.IPv6Loopback, port);
                v6.Start();
                m_listeners.Add(v6);
            }
            catch (SocketException)
            {
                // no IPv6 loopback here: IPv4 only
            }
        }
        foreach (var listener in m_listeners)
        {
            _ = AcceptAsync(listener, m_stop.Token);
        }
        m_options.Log?.Invoke($"{m_options.Mode} controller listening on localhost:{port} ({(tls ? "TLS" : "plain TCP")}), user '{m_options.User}'");
    }

    public void Stop()
    {
        m_stop?.Cancel();
        foreach (var listener in m_listeners)
        {
            listener.Stop();
        }
        m_listeners.Clear();
        foreach (var session in m_sessions.Values)
        {
            session.Close();
        }
        m_sessions.Clear();
        m_certificate?.Dispose();
        m_certificate = null;
        m_stop = null;
    }

    public void Dispose() => Stop();

    /// <summary>Tester input: raise the evacuation alarm.</summary>
    public void RaiseEvacuation() => Change(notes => State.RaiseEvacuation(notes));

    /// <summary>Tester input: raise a fault (a zone's name puts that zone in fault); returns its event id.</summary>
    public uint RaiseFault(string description)
    {
        uint id = 0;
        Change(notes => id = State.ReportFault(description, notes).Value);
        return id;
    }

    /// <summary>Tester input: connect or disconnect a unit; false when no unit has that name.</summary>
    public bool ToggleUnit(string name)
    {
        bool known = false;
        Change(notes => known = State.ToggleUnit(name, notes));
        return known;
    }

    private void Change(Action<List<Note>> change)
    {
        var notes = new List<Note>();
        change(notes);
        Publish(notes);
    }

    private void Publish(IReadOnlyList<Note> notes)
    {
        foreach (var note in notes)
        {
            foreach (var session in m_sessions.Values)
            {
                session.Deliver(note);
            }
        }
    }

    private async Task AcceptAsync(TcpListener listener, CancellationToken stop)
    {
        while (!stop.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync(stop);
            }
            catch (Exception e) when (e is OperationCanceledException or ObjectDisposedException or SocketException)
            {
                return;
            }
            _ = ServeAsync(client, stop);
        }
    }

    private async Task ServeAsync(TcpClient client, CancellationToken stop)
    {
        int id = Interlocked.Increment(ref m_nextSession);
        Stream stream = client.GetStream();
        try
        {
            if (m_certificate != null)
            {
                var ssl = new SslStream(stream, false);
                stream = ssl;
                using var handshake = CancellationTokenSource.CreateLinkedTokenSource(stop);
                handshake.CancelAfter(TimeSpan.FromSeconds(10));
                await ssl.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
                {
                    ServerCertificate = m_certificate.Server,
                    EnabledSslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13,
                    ClientCertificateRequired = false,
                }, handshake.Token);
            }
            Session session = m_options.Mode == ControllerMode.Praesensa
                ? new PraesensaSession(id, stream, State, m_options, Publish)
                : new BrivaviaSession(id, stream, State, m_options, Publish);
            m_sessions[id] = session;
            m_options.Log?.Invoke($"session {id}: connected from {client.Client.RemoteEndPoint}");
            await session.RunAsync(stop);
        }
        catch (Exception e) when (e is IOException or AuthenticationException or OperationCanceledException or ObjectDisposedException)
        {
            m_options.Log?.Invoke($"session {id}: {e.Message}");
        }
        finally
        {
            m_sessions.TryRemove(id, out _);
            stream.Dispose();
            client.Dispose();
            m_options.Log?.Invoke($"session {id}: closed");
        }
    }
}
