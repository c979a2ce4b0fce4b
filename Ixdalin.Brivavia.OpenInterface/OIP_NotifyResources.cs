/*
 * Reports a change in the reservation state of resources for a call, together with the call's
 * priority and id. Marshal writes the base header, the state as an Int32, the priority and call id
 * as UInt32 values, and then the counted resource string. Unmarshal reads each field in the same
 * sequence, so the field order here is the wire format.
 */
using System.IO;
using System.Text;

namespace Ixdalin.Brivavia.OpenInterface;

[ClassId(OpenInterfaceMessageClassConstants.CLASSID_OIP_NotifyResources)]
public class OIP_NotifyResources : OpenInterfaceNotifyMessage
{
    public TOIResourceState State => m_resourceState;
    public uint Priority => m_priority;
    public uint CallId => m_callId;
    public string Resources => m_sResources;

    /// <summary>
    /// Counts three 4-byte fields, the count prefix and one per char; resources "R1" make 12 + 4 +
    /// 2 = 18 over base.Size.
    /// </summary>
    public override int Size => base.Size + sizeof(int) * 3 + sizeof(int) + m_sResources.Length;

    public OIP_NotifyResources()
    {
        // nothing to do
    }
    public OIP_NotifyResources(TOIResourceState state, uint prio, uint id, string resources)
    {
        m_resourceState = state;
        m_priority = prio;
        m_callId = id;
        m_sResources = resources;
    }

    public override void Marshal(BinaryWriter w)
    {
        base.Marshal(w);
        w.Write((int)m_resourceState);
        w.Write(m_priority);
        w.Write(m_callId);
        w.Write(m_sResources.Length);
        w.Write(m_sResources.ToCharArray(), 0, m_sResources.Length);
    }

    public override void Unmarshal(BinaryReader r)
    {
        base.Unmarshal(r);
        m_resourceState = (TOIResourceState)r.ReadInt32();
        m_priority = r.ReadUInt32();
        m_callId = r.ReadUInt32();
        m_sResources = ReadCountedString(r);
    }

    /// <summary>
    /// Reads a counted string in chunks. A count of 0 returns an empty string without reading
    /// further, and a negative count throws.
    /// </summary>
    private static string ReadCountedString(BinaryReader r)
    {
        var count = r.ReadInt32();
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(count));
        }

        var sb = new StringBuilder();
        while (count > 0)
        {
            var chunk = r.ReadChars(Math.Min(count, 4096));
            if (chunk.Length == 0)
            {
                break;
            }
            sb.Append(chunk);
            count -= chunk.Length;
        }
        return sb.ToString();
    }

    private TOIResourceState m_resourceState;
    private uint m_priority;
    private uint m_callId;
    /// <summary>
    /// The parameterless constructor leaves this null until Unmarshal assigns it, so Size and
    /// Marshal need Unmarshal or the full constructor to run first.
    /// </summary>
    private string m_sResources = null!;
}
