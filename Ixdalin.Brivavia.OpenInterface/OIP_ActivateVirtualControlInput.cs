/*
 * Wraps one virtual control input name in a command message. Marshal writes the base fields first,
 * then the name as an Int32 character count followed by its characters. Unmarshal must read them
 * back in that same order, and Size adds the 4-byte count and the character count to the base
 * size.
 */
using System;
using System.IO;
using System.Text;

namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x44703Fu )]  // UID equals OIP_ACTIVATE_VCI
    public class OIP_ActivateVirtualControlInput : OpenInterfaceCommandMessage
    {
        /// <summary>
        /// Starts empty so that Size and Marshal can read Length on a message built with the
        /// parameterless constructor.
        /// </summary>
        private string m_sVirtualControlInput = string.Empty;

        #region Accessors

        public string VirtualControlInput
        {
            get
            {
                return m_sVirtualControlInput;
            }
        }

        #endregion // Accessors

        public OIP_ActivateVirtualControlInput() { }
        /// <summary>
        /// sVCI must not be null, because Size and Marshal read its Length.
        /// </summary>
        public OIP_ActivateVirtualControlInput( string sVCI )
        {
            m_sVirtualControlInput = sVCI;
        }

        public override void Marshal( BinaryWriter w )
        {
            if( w == null ) throw new ArgumentNullException( "w" );
            base.Marshal( w );
            w.Write( m_sVirtualControlInput.Length );
            w.Write( m_sVirtualControlInput.ToCharArray(), 0, m_sVirtualControlInput.Length );
        }

        public override void Unmarshal( BinaryReader r )
        {
            if( r == null ) throw new ArgumentNullException( "r" );
            base.Unmarshal( r );
            m_sVirtualControlInput = ReadCountedString( r );
        }

        private static string ReadCountedString( BinaryReader r )
        {
            // A count of zero gives an empty string, and a negative count makes ReadChars throw.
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

        public override int Size
        {
            get
            {
                return base.Size + m_sVirtualControlInput.Length + sizeof( int );
            }
        }
    }
}
