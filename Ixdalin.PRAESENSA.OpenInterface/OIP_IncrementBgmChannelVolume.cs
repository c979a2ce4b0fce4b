/*
 * Command that carries one BGM channel name, serialized after the base fields as a single
 * length-prefixed string and read back from the same position.
 */
using System;
using System.IO;


namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485173)]
    public class OIP_IncrementBgmChannelVolume : OpenInterfaceCommandMessage
    {
        private String m_sChannel = string.Empty;
        
        public OIP_IncrementBgmChannelVolume()
        {
            
        }

        public OIP_IncrementBgmChannelVolume(String channel)
        {
            // The channel is stored exactly as passed, with no null check.
            m_sChannel = channel;
        }

        public String Channel { get { return m_sChannel; } }

        /// <summary>
        /// The 4-byte prefix plus the StringLength. For example, a StringLength of 5 gives
        /// base.Size + 9.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_sChannel) ; } }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            OpenInterfaceMessage.WriteString(w, m_sChannel);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sChannel = OpenInterfaceMessage.ReadString(r);

        }
    }
}
