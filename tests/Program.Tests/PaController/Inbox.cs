using System.Collections.Concurrent;

namespace Program.Tests.PaController;

/// <summary>The open-interface clients' PRAESENSA and Brivavia ports are fixed (9403, 9401), so these tests run one at a time.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class PaPorts
{
    /// <summary>
    /// The collection name is referenced by the [Collection] attribute on each test class that
    /// binds these ports.
    /// </summary>
    public const string Name = "PA controller ports";
}

/// <summary>Collects a client's events so that a test can wait for the next one it expects.</summary>
internal sealed class Inbox<T>
{
    /// <summary>
    /// The default BlockingCollection is a FIFO queue. Add is called on the client's event thread,
    /// while Next runs on the test thread.
    /// </summary>
    private readonly BlockingCollection<T> m_items = new();

    public void Add(object? sender, T e) => m_items.Add(e);

    /// <summary>
    /// Items that don't match are taken and dropped, so a later Next can't see them.
    /// </summary>
    public T Next(Func<T, bool> match, int timeoutMs = 5000)
    {
        // A single deadline covers the whole search, so events that don't match cannot stretch the
        // wait past timeoutMs.
        var deadline = Environment.TickCount64 + timeoutMs;
        // Once the deadline has passed, the clamp to 0 stops TryTake from getting -1 (wait
        // forever) or another negative value (which throws).
        while (m_items.TryTake(out var item, (int)Math.Max(0, deadline - Environment.TickCount64)))
        {
            if (match(item)) return item;
        }
        throw new TimeoutException($"no matching {typeof(T).Name} within {timeoutMs} ms");
    }
}
