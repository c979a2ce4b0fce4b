/*
 * Command that carries a resources string and a subscription flag. Marshal writes the string with
 * its length prefix and then the flag byte, and Unmarshal reads them in the same order.
 */
using System;
using System.IO;


namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485169)]
    public class OIP_SetSubscriptionBgmVolume : OpenInterfaceCommandMessage
    {
        private String m_sResources = string.Empty;
        /// <summary>
        /// True by default, so an instance built with the parameterless constructor sends true
        /// until Unmarshal overwrites it.
        /// </summary>
        private bool m_bSubscription = true;
        
        public OIP_SetSubscriptionBgmVolume()
        {
            
        }

        public OIP_SetSubscriptionBgmVolume(String sRes, bool bSub)
        {
            m_sResources = sRes;
            m_bSubscription = bSub;
        }

        public String Resources { get { return m_sResources; } }
        public bool Subscription { get { return m_bSubscription; } }

        /// <summary>
        /// 4 prefix bytes, the string's StringLength and 1 flag byte. For example, a StringLength
        /// of 10 gives base.Size + 15.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_sResources) + 1; } }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            OpenInterfaceMessage.WriteString(w, m_sResources);
            w.Write(m_bSubscription);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sResources = OpenInterfaceMessage.ReadString(r);
            m_bSubscription = r.ReadBoolean();

        }
    }
}
