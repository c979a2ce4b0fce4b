/*
 * Carries a background-music routing change as a binary message: whether routing was added or
 * removed, the channel name and the routing text. Marshal writes the base header, then a one-byte
 * flag, then two strings, each preceded by its Int32 char count. Unmarshal reads the fields back
 * in the same order through ReadCountedString.
 */
using System.IO;
using System.Text;

namespace Ixdalin.Brivavia.OpenInterface;

[ClassId(OpenInterfaceMessageClassConstants.CLASSID_OIP_NotifyBGMRouting)]
public class OIP_NotifyBGMRouting : OpenInterfaceNotifyMessage
{
    public bool Added => m_bAdded;
    public string Channel => m_sChannel;
    public string Routing => m_sRouting;

    /// <summary>
    /// sizeof(bool) is 1 and string lengths are counted in chars, so channel "PM1" with routing
    /// "Z2" adds 1 + 4 + 3 + 4 + 2 = 14 to base.Size.
    /// </summary>
    public override int Size => base.Size + sizeof(bool) + sizeof(int) + m_sChannel.Length + sizeof(int) + m_sRouting.Length;

    public OIP_NotifyBGMRouting()
    {
        // nothing to do
    }
    public OIP_NotifyBGMRouting(bool add, string channel, string routing)
    {
        m_bAdded = add;
        m_sChannel = channel;
        m_sRouting = routing;
    }

    public override void Marshal(BinaryWriter w)
    {
        base.Marshal(w);
        w.Write(m_bAdded);
        w.Write(m_sChannel.Length);
        w.Write(m_sChannel.ToCharArray(), 0, m_sChannel.Length);
        w.Write(m_sRouting.Length);
        w.Write(m_sRouting.ToCharArray(), 0, m_sRouting.Length);
    }

    public override void Unmarshal(BinaryReader r)
    {
        base.Unmarshal(r);
        m_bAdded = r.ReadBoolean();
        m_sChannel = ReadCountedString(r);
        m_sRouting = ReadCountedString(r);
    }

    /// <summary>
    /// Reads an Int32 char count, then reads that many chars in chunks of at most 4096; a count of
    /// 5000 is read as 4096 and then 904. A negative count throws. An empty chunk means the stream
    /// ended, so the string comes back shorter instead of throwing.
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

    /// <summary>
    /// These defaults hold until Unmarshal or the full constructor sets the fields; the empty
    /// strings let Size and Marshal work on a freshly built instance.
    /// </summary>
    private bool m_bAdded = true;
    private string m_sChannel = string.Empty;
    private string m_sRouting = string.Empty;
}
