/*
 * Names one virtual control input and a deactivation type in a command message. After the base
 * fields, Marshal writes the name as an Int32 character count plus characters and then the type as
 * an Int32. Unmarshal reads them back in that order, and Size counts both 4-byte integers plus the
 * characters.
 */
using System;
using System.IO;
using System.Text;

namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x447040u )]  // UID equals OIP_DEACTIVATE_VCI
    public class OIP_DeactivateVirtualControlInput : OpenInterfaceCommandMessage
    {
        /// <summary>
        /// Starts empty so that Size and Marshal can read Length on a message built with the
        /// parameterless constructor.
        /// </summary>
        private string m_sVirtualControlInput = string.Empty;
        private TOIVirtualControlInputDeactivation m_deactivationType;

        #region Accessors

        public string VirtualControlInput
        {
            get
            {
                return m_sVirtualControlInput;
            }
        }

        public TOIVirtualControlInputDeactivation DeactivationType
        {
            get
            {
                return m_deactivationType;
            }
        }

        #endregion // Accessors

        public OIP_DeactivateVirtualControlInput() { }
        /// <summary>
        /// sVCI must not be null, because Size and Marshal read its Length.
        /// </summary>
        public OIP_DeactivateVirtualControlInput( string sVCI, TOIVirtualControlInputDeactivation deactivationType )
        {
            m_sVirtualControlInput = sVCI;
            m_deactivationType = deactivationType;
        }

        public override void Marshal( BinaryWriter w )
        {
            if( w == null ) throw new ArgumentNullException( "w" );
            base.Marshal( w );
            w.Write( m_sVirtualControlInput.Length );
            w.Write( m_sVirtualControlInput.ToCharArray(), 0, m_sVirtualControlInput.Length );
            // Written as Int32 and read back with ReadInt32, so any enum value round-trips,
            // including values the enum does not name.
            w.Write( (int)m_deactivationType );
        }

        public override void Unmarshal( BinaryReader r )
        {
            if( r == null ) throw new ArgumentNullException( "r" );
            base.Unmarshal( r );
            m_sVirtualControlInput = ReadCountedString( r );
            m_deactivationType = (TOIVirtualControlInputDeactivation)r.ReadInt32();
        }

        /// <summary>
        /// Reads up to 4096 characters per pass, and returns a shorter string without throwing if
        /// the stream ends before the count is reached.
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

        public override int Size
        {
            get
            {
                return base.Size + m_sVirtualControlInput.Length + sizeof( int ) + sizeof( int );
            }
        }
    }
}
