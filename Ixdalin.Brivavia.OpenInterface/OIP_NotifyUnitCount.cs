/*
 * Carries the number of registered units as one 4-byte value after the base header.
 */
using System.IO;

namespace Ixdalin.Brivavia.OpenInterface;

[ClassId(OpenInterfaceMessageClassConstants.CLASSID_OIP_NotifyUnitCount)]
public class OIP_NotifyUnitCount : OpenInterfaceNotifyMessage
{
    private uint m_unitCount;

    public uint UnitCount => m_unitCount;

    public override int Size => base.Size + sizeof(uint);

    public OIP_NotifyUnitCount()
    {
        // nothing to do
    }
    public OIP_NotifyUnitCount(uint unitCount)
    {
        m_unitCount = unitCount;
    }

    public override void Marshal(BinaryWriter w)
    {
        base.Marshal(w);
        // The count is written through an int cast but read as a UInt32. The bits are the same, so
        // in an unchecked context 3000000000 goes out as -1294967296 and comes back as 3000000000.
        w.Write((int)m_unitCount);
    }

    public override void Unmarshal(BinaryReader r)
    {
        base.Unmarshal(r);
        m_unitCount = r.ReadUInt32();
    }
}
