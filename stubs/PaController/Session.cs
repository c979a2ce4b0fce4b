// Stands in for a PRAESENSA / Brivavia controller: one open-interface client connection. Frames are
// little-endian "classId, length, session, sequence, payload"; commands are handled one at a time and each is
// answered exactly once, in order; keepalives are sent every few seconds and never answered; notifications go
// out for what the client subscribed to.
using System.Text;

namespace PaController;

public abstract class Session
{
    private const int HeaderSize = 8;
    private const int MaxFrameSize = 128 * 1024;
    private const uint NotifyDiagEventClassId = 0x447026;
    private const uint UserInjectedFaultClassId = 0x467320;
    private const uint NoEventOriginatorClassId = 0x477002;

    private readonly Stream m_stream;
    private readonly object m_sendLock = new();
    private readonly CancellationTokenSource m_closed = new();
    private Timer? m_keepAlive;
    private long m_lastReceived = Environment.TickCount64;

    protected Session(int id, Stream stream, ControllerState state, ControllerOptions options, Action<IReadOnlyList<Note>> publish)
    {
        Id = id;
        m_stream = stream;
        State = state;
        Options = options;
        PublishNotes = publish;
    }

    public int Id { get; }
    public Subscriptions Subscriptions { get; } = new();
    protected ControllerState State { get; }
    protected ControllerOptions Options { get; }
    protected bool LoggedIn { get; private set; }
    private Action<IReadOnlyList<Note>> PublishNotes { get; }

    /// <summary>Reads and handles commands until the client goes or the session is closed.</summary>
    public async Task RunAsync(CancellationToken stop)
    {
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(stop, m_closed.Token);
        var tick = Options.KeepAliveInterval > TimeSpan.Zero ? Options.KeepAliveInterval : TimeSpan.FromSeconds(1);
        m_keepAlive = new Timer(_ => OnTick(), null, tick, tick);
        var header = new byte[HeaderSize];
        try
        {
            while (!linked.IsCancellationRequested)
            {
                await m_stream.ReadExactlyAsync(header, linked.Token);
                uint classId = BitConverter.ToUInt32(header, 0);
                uint length = BitConverter.ToUInt32(header, 4);
                if (length < HeaderSize || length > MaxFrameSize)
                {
                    Options.Log?.Invoke($"session {Id}: bad frame length {length}, closing");
                    break;
                }
                var body = new byte[length - HeaderSize];
                await m_stream.ReadExactlyAsync(body, linked.Token);
                Interlocked.Exchange(ref m_lastReceived, Environment.TickCount64);
                Handle(classId, body);
            }
        }
        catch (Exception e) when (e is IOException or OperationCanceledException or ObjectDisposedException or EndOfStreamException)
        {
        }
        finally
        {
            Close();
        }
    }

    public void Close()
    {
        m_keepAlive?.Dispose();
        if (!m_closed.IsCancellationRequested)
        {
            m_closed.Cancel();
        }
        m_stream.Dispose();
    }

    /// <summary>Sends the client the part of a change it subscribed to.</summary>
    public void Deliver(Note note)
    {
        if (!LoggedIn) return;
        var mine = Subscriptions.Filter(note, Id);
        if (mine == null) return;
        Send(mine is FaultEventNote fault ? FaultEventFrame(fault) : EncodeNote(mine));
    }

    private void Handle(uint classId, byte[] body)
    {
        var command = Decode(classId, body);
        if (command != null && IsKeepAlive(command))
        {
            return; // keepalives are never answered
        }
        var notes = new List<Note>();
        Reply reply;
        if (command == null)
        {
            reply = Reply.Fail(OiError.InvalidMessageType);
        }
        else if (!LoggedIn && !IsLogin(command))
        {
            reply = Reply.Fail(OiError.MustLoginFirst);
        }
        else
        {
            reply = Execute(command, notes);
        }
        Options.Log?.Invoke($"session {Id}: {command?.GetType().Name ?? $"class 0x{classId:X}"} -> {reply.Error}");
        Send(EncodeReply(reply));
        if (notes.Count > 0)
        {
            PublishNotes(notes);
        }
    }

    protected Reply Login(string user, string password)
    {
        LoggedIn = user == Options.User && password == Options.Password;
        Options.Log?.Invoke($"session {Id}: login {user} {(LoggedIn ? "accepted" : "refused")}");
        return LoggedIn ? Reply.Ok : Reply.Fail(OiError.InvalidParameters);
    }

    /// <summary>The library message in a frame, or null when the library knows no such class.</summary>
    protected abstract object? Decode(uint classId, byte[] body);
    protected abstract bool IsKeepAlive(object command);
    protected abstract bool IsLogin(object command);
    protected abstract Reply Execute(object command, List<Note> notes);
    protected abstract byte[] EncodeReply(Reply reply);
    protected abstract byte[] EncodeNote(Note note);
    protected abstract byte[] KeepAliveFrame();

    protected static Reply Subscribe(List<string>? names, Action<List<string>> apply)
    {
        if (names == null) return Reply.Fail(OiError.InvalidParameters);
        apply(names);
        return Reply.Ok;
    }

    protected Reply SubscribeEvents(int group, bool on)
    {
        if (!Enum.IsDefined(typeof(EventGroup), group)) return Reply.Fail(OiError.InvalidParameters);
        Subscriptions.SetEvents(on, (EventGroup)group);
        return Reply.Ok;
    }

    protected Reply SubscribeAlarm(int kind, bool on)
    {
        if (!Enum.IsDefined(typeof(AlarmKind), kind)) return Reply.Fail(OiError.InvalidParameters);
        Subscriptions.SetAlarm(on, (AlarmKind)kind);
        return Reply.Ok;
    }

    protected void Send(byte[] frame)
    {
        try
        {
            lock (m_sendLock)
            {
                m_stream.Write(frame, 0, frame.Length);
                m_stream.Flush();
            }
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or NotSupportedException or InvalidOperationException)
        {
            Close();
        }
    }

    private void OnTick()
    {
        if (Environment.TickCount64 - Interlocked.Read(ref m_lastReceived) > Options.SilenceTimeout.TotalMilliseconds)
        {
            Options.Log?.Invoke($"session {Id}: client silent, closing");
            Close();
        }
        else if (Options.KeepAliveInterval > TimeSpan.Zero)
        {
            Send(KeepAliveFrame());
        }
    }

    /// <summary>
    /// A diagnostic-event notification with a user-injected fault event. The libraries can read such events
    /// but not write them (their DiagEvent classes have no Marshal), so the frame is written here in the layout
    /// their Unmarshal methods read: action, then the event with group, id, state, four times, four originators, text.
    /// </summary>
    private static byte[] FaultEventFrame(FaultEventNote note)
    {
        var text = Encoding.UTF8.GetBytes(note.Description);
        int eventLength = 8 + 7 * 4 + 4 * 8 + 4 + text.Length;
        int frameLength = 16 + 4 + eventLength;
        var buffer = new byte[frameLength];
        using var w = new BinaryWriter(new MemoryStream(buffer));
        w.Write(NotifyDiagEventClassId);
        w.Write(frameLength);
        w.Write(0u); // session
        w.Write(0u); // sequence
        w.Write((int)note.Step); // action: new, acknowledged, resolved, reset
        w.Write(UserInjectedFaultClassId);
        w.Write(eventLength);
        w.Write((int)EventGroup.Fault);
        w.Write(note.EventId);
        w.Write((int)note.Step); // state
        foreach (var time in new[] { note.Added, note.Acknowledged, note.Resolved, note.Reset })
        {
            w.Write(time is DateTime t ? (uint)Math.Max(0, (t - DateTime.UnixEpoch).TotalSeconds) : 0u);
        }
        for (int i = 0; i < 4; i++)
        {
            w.Write(NoEventOriginatorClassId);
            w.Write(8);
        }
        w.Write(text.Length);
        w.Write(text);
        return buffer;
    }
}
