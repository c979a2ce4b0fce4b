/*
 * Command that carries a subscription flag and a virtual control input string. On the wire the
 * string comes first and the flag second, the reverse of the constructor's argument order, and
 * Unmarshal follows the wire order.
 */
using System;
using System.IO;


namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485186)]
    public class OIP_SetSubscriptionVirtualControlInputs : OpenInterfaceCommandMessage
    {
        private bool m_bSubscription = true;
        private String m_sVirtualControlInputs= string.Empty;

        public OIP_SetSubscriptionVirtualControlInputs()
        {
            
        }
        public OIP_SetSubscriptionVirtualControlInputs(bool bSub, String sVCI)
        {
            m_bSubscription = bSub;
            m_sVirtualControlInputs = sVCI;
        }

        public bool Subscription { get { return m_bSubscription; } }
        public String VirtualControlInput { get { return m_sVirtualControlInputs; } }

        /// <summary>
        /// Size is a plain sum, so the order of its terms does not matter: 1 flag byte, the
        /// string's StringLength and its 4-byte prefix. For example, a StringLength of 12 gives
        /// base.Size + 17.
        /// </summary>
        public override int Size { get { return base.Size + 1 + OpenInterfaceMessage.StringLength(m_sVirtualControlInputs) + 4; } }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            // The string goes before the flag, and Unmarshal depends on this order.
            OpenInterfaceMessage.WriteString(w, m_sVirtualControlInputs);
            w.Write(m_bSubscription);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sVirtualControlInputs = OpenInterfaceMessage.ReadString(r);
            m_bSubscription = r.ReadBoolean();

        }
    }
}
