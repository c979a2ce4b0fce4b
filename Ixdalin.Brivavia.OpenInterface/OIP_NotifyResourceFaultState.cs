/*
 * Reports a fault state for a set of resources as a binary message. Marshal writes the base
 * header, the state as a UInt32, and then the resource text as an Int32 char count followed by its
 * chars. Unmarshal reads them in the same order and casts the UInt32 back to the enum.
 */
using System.IO;
using System.Text;

namespace Ixdalin.Brivavia.OpenInterface;

[ClassId(OpenInterfaceMessageClassConstants.CLASSID_OIP_NotifyResourceFaultState)]
public class OIP_NotifyResourceFaultState : OpenInterfaceNotifyMessage
{
    public TOIResourceFaultState ResourceFaultState => m_resourceFaultState;
    public string Resources => m_sResources;

    /// <summary>
    /// The two sizeof(int) terms are the state and the count prefix; resources "A,B" give 4 + 3 + 4
    /// = 11 over base.Size.
    /// </summary>
    public override int Size => base.Size + sizeof(int) + m_sResources.Length + sizeof(int);

    public OIP_NotifyResourceFaultState()
    {
        // nothing to do
    }
    public OIP_NotifyResourceFaultState(TOIResourceFaultState faultState, string resources)
    {
        m_resourceFaultState = faultState;
        m_sResources = resources;
    }

    public override void Marshal(BinaryWriter w)
    {
        base.Marshal(w);
        // The state is written as a uint and read with ReadUInt32, so the enum's four bytes come
        // back unchanged.
        w.Write((uint)m_resourceFaultState);
        w.Write(m_sResources.Length);
        w.Write(m_sResources.ToCharArray(), 0, m_sResources.Length);
    }

    public override void Unmarshal(BinaryReader r)
    {
        base.Unmarshal(r);
        m_resourceFaultState = (TOIResourceFaultState)r.ReadUInt32();
        m_sResources = ReadCountedString(r);
    }

    /// <summary>
    /// Reads the count, rejects a negative one, and collects chars in chunks of at most 4096 until
    /// the count is met or the stream runs out.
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

    private TOIResourceFaultState m_resourceFaultState;
    private string m_sResources = string.Empty;
}
