/*
 * Command that carries a BGM channel name and a resources string. Both are length-prefixed and the
 * channel is written first. Unmarshal reads them in the same order, so changing the order on only
 * one side would swap the two values.
 */
using System;
using System.IO;


namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485178)]
    public class OIP_ToggleBgmRouting : OpenInterfaceCommandMessage
    {
        private String m_sChannel = string.Empty;
        private String m_sResources = string.Empty;

        
        public OIP_ToggleBgmRouting()
        {
            
        }

        public OIP_ToggleBgmRouting(String channel, String sRes)
        {
            m_sChannel = channel;
            m_sResources = sRes;
        }

        public String Channel { get { return m_sChannel; } }
        public String Resources { get { return m_sResources; } }

        /// <summary>
        /// Two 4-byte prefixes plus both StringLength values. For example, lengths of 4 and 7 give
        /// base.Size + 19.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_sChannel) + 4 +  OpenInterfaceMessage.StringLength(m_sResources) ; } }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            OpenInterfaceMessage.WriteString(w, m_sChannel);
            OpenInterfaceMessage.WriteString(w, m_sResources);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sChannel = OpenInterfaceMessage.ReadString(r);
            m_sResources = OpenInterfaceMessage.ReadString(r);

        }
    }
}
