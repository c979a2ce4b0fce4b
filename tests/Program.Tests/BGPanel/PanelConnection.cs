using System.Collections.Concurrent;
using BGPanel;
using Ixdalin.BGSeriesControlPanel.OpenInterface;

namespace Program.Tests.BGPanel;

/// <summary>
/// The stand-in panel started in-process on a free localhost port, and 001's client connected to it over TLS.
/// The client makes its first attempt at a random moment within 5 s, so connecting may take that long.
/// </summary>
public sealed class PanelConnection : IDisposable
{
    public const string Passcode = "246810";

    public BGPanelStandIn Panel { get; } = new BGPanelStandIn(Passcode);
    public BGSeriesControlPanelOpenInterfaceClient Client { get; }
    public EventQueue<ConnectionChangedEventArgs> Connections { get; } = new EventQueue<ConnectionChangedEventArgs>();
    public EventQueue<AreaStatusEventArgs> Areas { get; } = new EventQueue<AreaStatusEventArgs>();
    public EventQueue<PointStateEventArgs> Points { get; } = new EventQueue<PointStateEventArgs>();
    public EventQueue<DoorStateEventArgs> Doors { get; } = new EventQueue<DoorStateEventArgs>();
    public EventQueue<OutputStateEventArgs> Outputs { get; } = new EventQueue<OutputStateEventArgs>();
    public EventQueue<EventArgs> ConfigurationChanges { get; } = new EventQueue<EventArgs>();

    public PanelConnection()
    {
        // Port 0 leaves the choice of port to the system, so Panel.Port is read only after Start.
        Panel.Start(0);
        Client = new BGSeriesControlPanelOpenInterfaceClient("intrusion", new BGSeriesControlPanelConnectionProperties("localhost", Panel.Port, Passcode));
        // All handlers are attached before Initialize, so no event from the first connection is
        // missed.
        Client.ConnectionChanged += (s, e) => Connections.Add(e);
        Client.OnAreaStateChanged += (s, e) => Areas.Add(e);
        Client.OnPointStateChanged += (s, e) => Points.Add(e);
        Client.OnDoorStateChanged += (s, e) => Doors.Add(e);
        Client.OnOutputStateChanged += (s, e) => Outputs.Add(e);
        Client.ConfigurationChanged += (s, e) => ConfigurationChanges.Add(e);
        Client.Initialize();
        // 10 s covers the random first attempt within 5 s plus the login and configuration read.
        Assert.NotNull(Connections.WaitFor(e => e.Connected, 10000));
    }

    public void Dispose()
    {
        Client.Terminate();
        Client.Dispose();
        Panel.Stop();
    }
}

/// <summary>
/// Collects events raised on the client's threads. WaitFor consumes them, so each event can satisfy
/// only one wait.
/// </summary>
public sealed class EventQueue<T>
{
    private readonly BlockingCollection<T> m_events = new BlockingCollection<T>();

    public void Add(T e) => m_events.Add(e);

    /// <summary>The first event (older ones are dropped) that matches, or default after the timeout.</summary>
    public T? WaitFor(Func<T, bool> match, int timeoutMs = 5000)
    {
        // The deadline is fixed once, so events that don't match don't extend the wait. Each
        // TryTake waits only for the time left.
        DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (true)
        {
            TimeSpan left = end - DateTime.UtcNow;
            // This check comes first because TryTake throws for a negative timeout other than -1
            // ms, and -1 ms would wait forever.
            if (left <= TimeSpan.Zero || !m_events.TryTake(out T? e, left))
            {
                // All types used here are classes, so a timeout gives null, which the tests assert
                // against.
                return default;
            }
            if (match(e))
            {
                return e;
            }
        }
    }
}
