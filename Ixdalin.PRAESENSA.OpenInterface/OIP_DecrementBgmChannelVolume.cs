/*
 * Command that carries one BGM channel name. Marshal writes it after the base fields as a single
 * length-prefixed string, and Unmarshal reads it back in the same place.
 */
using System;
using System.IO;


namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485174)]
    public class OIP_DecrementBgmChannelVolume : OpenInterfaceCommandMessage
    {
        private String m_sChannel = string.Empty;
        
        public OIP_DecrementBgmChannelVolume()
        {
            
        }

        public OIP_DecrementBgmChannelVolume(String channel)
        {
            // Stored as given, with no null check.
            m_sChannel = channel;
        }

        public String Channel { get { return m_sChannel; } }

        /// <summary>
        /// Adds 4 for the length prefix plus the StringLength. This must equal the bytes Marshal
        /// writes.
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
