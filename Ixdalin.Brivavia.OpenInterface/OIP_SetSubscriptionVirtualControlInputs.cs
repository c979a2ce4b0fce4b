/*
 * Command message holding a subscription flag and a string of virtual control inputs. The
 * constructor takes the flag first, but Marshal writes the string (Int32 count plus characters)
 * before the flag byte, and Unmarshal reads in that wire order. Size adds 1 + 4 + characters.
 */
using System;
using System.IO;
using System.Text;

namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x447042u )]                      // UID equals OIP_SUBSCRIBE_VCI
    public class OIP_SetSubscriptionVirtualControlInputs : OpenInterfaceCommandMessage
    {
        /// <summary>
        /// True when the message is built with the parameterless constructor.
        /// </summary>
        private bool m_bSubscription = true;
        /// <summary>
        /// Starts empty so that Size and Marshal can read Length on a message built without
        /// arguments.
        /// </summary>
        private string m_sVirtualControlInputs = string.Empty;

        #region Accessors

        public bool Subscription
        {
            get
            {
                return m_bSubscription;
            }
        }

        public string VirtualControlInput
        {
            get
            {
                return m_sVirtualControlInputs;
            }
        }

        #endregion

        public OIP_SetSubscriptionVirtualControlInputs()
        {
        }

        /// <summary>
        /// sVCI must not be null, because Size and Marshal read its Length.
        /// </summary>
        public OIP_SetSubscriptionVirtualControlInputs( bool bSub, string sVCI )
        {
            m_bSubscription = bSub;
            m_sVirtualControlInputs = sVCI;
        }

        public override int Size
        {
            get
            {
                return base.Size + 1 + m_sVirtualControlInputs.Length + sizeof( int );
            }
        }


        public override void Marshal( BinaryWriter w )
        {
            if( w == null ) throw new ArgumentNullException( "w" );
            base.Marshal( w );
            // The string goes before the flag; Unmarshal must mirror this wire order, not the
            // field or parameter order.
            w.Write( m_sVirtualControlInputs.Length );
            w.Write( m_sVirtualControlInputs.ToCharArray(), 0, m_sVirtualControlInputs.Length );
            w.Write( m_bSubscription );
        }

        public override void Unmarshal( BinaryReader r )
        {
            if( r == null ) throw new ArgumentNullException( "r" );
            base.Unmarshal( r );
            m_sVirtualControlInputs = ReadCountedString( r );
            m_bSubscription = r.ReadBoolean();
        }

        /// <summary>
        /// Reads at most 4096 characters per pass, and returns a partial string if the stream ends
        /// before the count is reached.
        /// </summary>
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
