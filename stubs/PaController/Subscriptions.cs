// Stands in for a PRAESENSA / Brivavia controller: what one open-interface client has subscribed to.
namespace PaController;

public sealed class Subscriptions
{
    private readonly object m_lock = new();
    private readonly HashSet<string> m_resources = new(StringComparer.Ordinal);
    private readonly HashSet<string> m_resourceFaults = new(StringComparer.Ordinal);
    private readonly HashSet<string> m_bgmVolume = new(StringComparer.Ordinal);
    private readonly HashSet<string> m_bgmRouting = new(StringComparer.Ordinal);
    private readonly HashSet<string> m_vcis = new(StringComparer.Ordinal);
    private readonly HashSet<EventGroup> m_eventGroups = new();
    private readonly HashSet<AlarmKind> m_alarms = new();
    private bool m_unitCount;

    public void SetResources(bool on, IEnumerable<string> zones) => Set(m_resources, on, zones);
    public void SetResourceFaults(bool on, IEnumerable<string> names) => Set(m_resourceFaults, on, names);
    public void SetBgmVolume(bool on, IEnumerable<string> zones) => Set(m_bgmVolume, on, zones);
    public void SetBgmRouting(bool on, string channel) => Set(m_bgmRouting, on, new[] { channel });
    public void SetVcis(bool on, IEnumerable<string> names) => Set(m_vcis, on, names);
    public void SetEvents(bool on, EventGroup group) => Set(m_eventGroups, on, new[] { group });
    public void SetAlarm(bool on, AlarmKind kind) => Set(m_alarms, on, new[] { kind });
    public void SetUnitCount(bool on) { lock (m_lock) { m_unitCount = on; } }

    /// <summary>The part of a change this client subscribed to, or null when none.</summary>
    public Note? Filter(Note note, int session)
    {
        lock (m_lock)
        {
            switch (note)
            {
                case CallNote c:
                    return c.Owner == session ? note : null;
                case ResourcesNote r:
                    var zones = r.Zones.Where(m_resources.Contains).ToList();
                    return zones.Count == 0 ? null : r with { Zones = zones };
                case ResourceFaultNote f:
                    var names = f.Resources.Where(m_resourceFaults.Contains).ToList();
                    return names.Count == 0 ? null : f with { Resources = names };
                case BgmVolumeNote v:
                    return m_bgmVolume.Contains(v.Zone) ? note : null;
                case BgmRoutingNote b:
                    return m_bgmRouting.Contains(b.Channel) ? note : null;
                case VciNote i:
                    return m_vcis.Contains(i.Name) ? note : null;
                case AlarmNote a:
                    return m_alarms.Contains(a.Kind) ? note : null;
                case UnitCountNote:
                    return m_unitCount ? note : null;
                case FaultEventNote:
                    return m_eventGroups.Contains(EventGroup.Fault) ? note : null;
                default:
                    return null;
            }
        }
    }

    private void Set<T>(HashSet<T> set, bool on, IEnumerable<T> items)
    {
        lock (m_lock)
        {
            foreach (var item in items)
            {
                if (on) set.Add(item); else set.Remove(item);
            }
        }
    }
}
