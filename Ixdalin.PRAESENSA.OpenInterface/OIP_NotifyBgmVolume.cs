using System;
using System.IO;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    /// <summary>
    /// Message class for OpenInterface notify message for BGM volume change.
    /// </summary>
    [ClassId((uint)TOIClassId.OIPID_NOTIFY_BGM_VOLUME)]
    public class OIP_NotifyBgmVolume : OpenInterfaceNotifyMessage
    {
        private String m_sZone = String.Empty;
        /// <summary>
        /// Int32.MaxValue marks an undefined volume, so an unfilled message reports no volume
        /// rather than zero.
        /// </summary>
        private Int32 m_iVolume = Int32.MaxValue;

        /// <summary>
        /// Property for zone. 
        /// </summary>
        public String Zone
        {
            get
            {
                return m_sZone;
            }
        }

        /// <summary>
        /// Property for BGM volume. Int32.MaxValue when undefined.
        /// </summary>
        public Int32 Volume
        {
            get
            {
                return m_iVolume;
            }
        }

        /// <inheritdoc />
        public override Int32 Size
        {
            get
            {
                // The zone takes a 4-byte length plus its content, and the volume a fixed 4 bytes.
                return base.Size +
                                4 + OpenInterfaceMessage.StringLength(m_sZone) + // zone length and zone
                                4; // volume
            }
        }


        /// <summary>
        /// The Default constructor.
        /// </summary>
        public OIP_NotifyBgmVolume() { }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="zone">The zone.</param>
        /// <param name="volume">The volume. Int32.MaxValue when undefined.</param>
        public OIP_NotifyBgmVolume (String zone, Int32 volume)
        {
            m_sZone = zone;
            m_iVolume = volume;
        }

        /// <inheritdoc />
        public override void Marshal (BinaryWriter w)
        {
            base.Marshal(w);
            // The zone goes before the volume, and Unmarshal must read them in that order.
            OpenInterfaceMessage.WriteString(w, m_sZone);
            w.Write((Int32)m_iVolume);
        }

        /// <inheritdoc />
        public override void Unmarshal (BinaryReader r)
        {
            base.Unmarshal(r);
            m_sZone = OpenInterfaceMessage.ReadString(r);
            // Int32.MaxValue passes through unchanged, so the receiver still sees the volume as
            // undefined.
            m_iVolume = r.ReadInt32();
        }
    }
}
