using System;
using System.IO;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    /// <summary>
    /// Message class for OpenInterface notify message for unit count changed event.
    /// </summary>
    [ClassId((uint)TOIClassId.OIPID_NOTIFY_UNIT_COUNT)]
    public class OIP_NotifyUnitCount : OpenInterfaceNotifyMessage
    {
        private UInt32 m_unitCount;

        /// <summary>
        /// Property for unit count.
        /// </summary>
        public UInt32 UnitCount
        {
            get
            {
                return m_unitCount;
            }
        }

        /// <inheritdoc />
        public override Int32 Size
        {
            get
            {
                // The body is a single 4-byte count.
                return base.Size +
                                4;  // m_unitCount
            }
        }


        /// <summary>
        /// The Default constructor.
        /// </summary>
        public OIP_NotifyUnitCount() { }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="unitCount">Unit count.</param>
        public OIP_NotifyUnitCount (UInt32 unitCount)
        {
            m_unitCount = unitCount;
        }

        /// <inheritdoc />
        public override void Marshal (BinaryWriter w)
        {
            base.Marshal(w);
            // The count is written through an Int32 cast but read back with ReadUInt32. Both are 4
            // bytes, so the field size is the same either way.
            w.Write((Int32)m_unitCount);
        }

        /// <inheritdoc />
        public override void Unmarshal (BinaryReader r)
        {
            base.Unmarshal(r);
            m_unitCount = r.ReadUInt32();
        }
    }
}
