/*
 * Carries one amplifier zone's background-music volume as a binary message. Marshal writes the
 * base header, the zone as an Int32 char count plus its chars, and then the volume as an Int32.
 * Unmarshal reads the same fields in that order, using its own copy of the counted-string reader.
 */
using System.IO;
using System.Text;

namespace Ixdalin.Brivavia.OpenInterface;

[ClassId(OpenInterfaceMessageClassConstants.CLASSID_OIP_NotifyBGMVolume)]
public class OIP_NotifyBGMVolume : OpenInterfaceNotifyMessage
{
    /// <summary>
    /// Routing name of amplifier.
    /// </summary>
    public string Zone => m_sZone;
    /// <summary>
    /// Volume: [0..118] dB.
    /// </summary>
    public int Volume => m_iVolume;

    /// <summary>
    /// Adds the zone's count prefix, its chars and the Int32 volume to base.Size; zone "Z1" adds 4
    /// + 2 + 4 = 10.
    /// </summary>
    public override int Size => base.Size + sizeof(int) + m_sZone.Length + sizeof(int);

    public OIP_NotifyBGMVolume()
    {
        // nothing to do
    }
    public OIP_NotifyBGMVolume(string zone, int volume)
    {
        m_sZone = zone;
        m_iVolume = volume;
    }

    public override void Marshal(BinaryWriter w)
    {
        base.Marshal(w);
        w.Write(m_sZone.Length);
        w.Write(m_sZone.ToCharArray(), 0, m_sZone.Length);
        w.Write(m_iVolume);
    }

    public override void Unmarshal(BinaryReader r)
    {
        base.Unmarshal(r);
        m_sZone = ReadCountedString(r);
        m_iVolume = r.ReadInt32();
    }

    /// <summary>
    /// Works like the other notify messages' reader: a negative count throws, and an early end of
    /// stream yields a shorter string.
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

    private string m_sZone = string.Empty;
    /// <summary>
    /// int.MaxValue lies outside the documented 0..118 range, so a volume that was never set or
    /// read stands apart from any real one.
    /// </summary>
    private int m_iVolume = int.MaxValue;
}
