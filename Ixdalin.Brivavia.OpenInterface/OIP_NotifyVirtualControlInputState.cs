/*
 * Reports a new state for one or more virtual control inputs as a binary message. Here the counted
 * name string comes before the Int32 state, the reverse of the resource fault message. Marshal and
 * Unmarshal both check their stream argument for null before touching the base header.
 */
using System.IO;
using System.Text;

namespace Ixdalin.Brivavia.OpenInterface;

[ClassId(OpenInterfaceMessageClassConstants.CLASSID_OIP_NotifyVirtualControlInputState)]
public class OIP_NotifyVirtualControlInputState : OpenInterfaceNotifyMessage
{
    private string m_sVirtualControlInputs = string.Empty;
    private TOIVirtualControlInputState m_VirtualControlInputState;

    public string VirtualControlInputs => m_sVirtualControlInputs;

    public TOIVirtualControlInputState VirtualControlInputState => m_VirtualControlInputState;

    /// <summary>
    /// Adds the chars of the names, the count prefix and the state to base.Size; "VCI1" adds 4 + 4
    /// + 4 = 12.
    /// </summary>
    public override int Size => base.Size + m_sVirtualControlInputs.Length + sizeof(int) + sizeof(int);

    public OIP_NotifyVirtualControlInputState()
    {
        // Nothing to do
    }

    public OIP_NotifyVirtualControlInputState(string sVCI, TOIVirtualControlInputState state)
    {
        m_sVirtualControlInputs = sVCI;
        m_VirtualControlInputState = state;
    }

    public override void Marshal(BinaryWriter w)
    {
        if (null == w)
        {
            throw new ArgumentNullException("w");
        }

        base.Marshal(w);
        w.Write(m_sVirtualControlInputs.Length);
        w.Write(m_sVirtualControlInputs.ToCharArray(), 0, m_sVirtualControlInputs.Length);
        // The state goes last to match Unmarshal, which reads the string first and the state after
        // it.
        w.Write((int)m_VirtualControlInputState);
    }

    public override void Unmarshal(BinaryReader r)
    {
        if (null == r)
        {
            throw new ArgumentNullException("r");
        }

        base.Unmarshal(r);
        m_sVirtualControlInputs = ReadCountedString(r);
        m_VirtualControlInputState = (TOIVirtualControlInputState)r.ReadInt32();
    }

    /// <summary>
    /// A negative count throws. Reading stops early with a shorter string once the stream yields no
    /// more chars, so a truncated message cannot keep the loop running.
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
}
