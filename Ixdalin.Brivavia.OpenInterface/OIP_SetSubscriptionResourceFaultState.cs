/*
 * Command message pairing a resources string with a subscription flag. After the base fields, the
 * string goes out as an Int32 character count plus characters and the flag as a single byte.
 * Unmarshal mirrors that order, and Size adds 4 + characters + 1 to the base size.
 */
using System;
using System.IO;
using System.Text;

namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x44703Cu )]      // UID equals OIP_SUBSCRIBE_RESOURCE_FAULT_STATE
    public class OIP_SetSubscriptionResourceFaultState : OpenInterfaceCommandMessage
    {
        /// <summary>
        /// Starts empty so that a message built without arguments has a Length for Size and
        /// Marshal.
        /// </summary>
        private string m_sResources = string.Empty;
        /// <summary>
        /// True until the two-argument constructor or Unmarshal sets it.
        /// </summary>
        private bool m_bSubscription = true;
        #region Accessors
        public string Resources
        {
            get
            {
                return m_sResources;
            }
        }
        public bool Subscription
        {
            get
            {
                return m_bSubscription;
            }
        }
        #endregion

        public OIP_SetSubscriptionResourceFaultState()
        {
        }

        /// <summary>
        /// sRes must not be null, because Size and Marshal read its Length.
        /// </summary>
        public OIP_SetSubscriptionResourceFaultState( string sRes, bool bSub )
        {
            m_sResources = sRes;
            m_bSubscription = bSub;
        }

        public override int Size
        {
            get
            {
                // Example: an empty resources string adds 4 + 0 + 1 = 5 bytes.
                return base.Size + 4 + m_sResources.Length + 1;
            }
        }


        public override void Marshal( BinaryWriter w )
        {
            base.Marshal( w );            
            w.Write( m_sResources.Length );
            w.Write( m_sResources.ToCharArray(), 0, m_sResources.Length );
            w.Write( m_bSubscription );
        }

        public override void Unmarshal( BinaryReader r )
        {
            base.Unmarshal( r );            
            m_sResources = ReadCountedString( r );
            // Read only after the counted characters are consumed, so a bad string count also
            // corrupts the flag.
            m_bSubscription = r.ReadBoolean();
        }

        private static string ReadCountedString( BinaryReader r )
        {
            int length = r.ReadInt32();
            if( length <= 0 )
            {
                return new string( r.ReadChars( length ) );
            }
            StringBuilder sb = new StringBuilder();
            int remaining = length;
            while( remaining > 0 )
            {
                int count = Math.Min( remaining, 4096 );
                char[] chunk = r.ReadChars( count );
                sb.Append( chunk );
                if( chunk.Length < count )
                {
                    break;
                }
                remaining -= chunk.Length;
            }
            return sb.ToString();
        }

    }
}
