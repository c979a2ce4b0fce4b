/*
 * Command message carrying only a subscription bool, written as one byte after the base fields, so
 * Size adds 1.
 */
using System.IO;

namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x447041u )]                      // UID equals OIP_SUBSCRIBE_UNIT_COUNT
    public class OIP_SetSubscriptionUnitCount : OpenInterfaceCommandMessage
    {
        /// <summary>
        /// True when the message is built with the parameterless constructor, until the bool
        /// constructor or Unmarshal changes it.
        /// </summary>
        private bool m_bSubscription = true;

        #region Accessors
        public bool Subscription
        {
            get
            {
                return m_bSubscription;
            }
        }
        #endregion

        public OIP_SetSubscriptionUnitCount()
        {
        }

        public OIP_SetSubscriptionUnitCount( bool bSub )
        {
            m_bSubscription = bSub;
        }

        public override int Size
        {
            get
            {
                return base.Size + 1;
            }
        }


        public override void Marshal( BinaryWriter w )
        {
            base.Marshal( w );            
            // Written last and read last, with no count or padding after it.
            w.Write( m_bSubscription );
        }

        public override void Unmarshal( BinaryReader r )
        {
            base.Unmarshal( r );                        
            // ReadBoolean maps any nonzero byte to true.
            m_bSubscription = r.ReadBoolean();
        }
    }
}
