/*
 * Command with one subscription flag, sent as a single byte after the base fields and read back
 * from the same place.
 */
using System.IO;


namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485185)]
    public class OIP_SetSubscriptionUnitCount : OpenInterfaceCommandMessage
    {
        /// <summary>
        /// Defaults to true. Only the bool constructor or Unmarshal changes it.
        /// </summary>
        private bool m_bSubscription = true;
        
        public OIP_SetSubscriptionUnitCount()
        {
            
        }

        public OIP_SetSubscriptionUnitCount(bool bSub)
        {
            m_bSubscription = bSub;
        }

        public bool Subscription { get { return m_bSubscription; } }

        /// <summary>
        /// One byte for the flag, matching BinaryWriter.Write(bool).
        /// </summary>
        public override int Size { get { return base.Size + 1; } }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_bSubscription);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_bSubscription = r.ReadBoolean();

        }
    }
}
