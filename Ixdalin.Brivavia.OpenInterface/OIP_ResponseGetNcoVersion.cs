/*
 * Response message carrying one version string. Marshal writes it after the base fields as an
 * Int32 character count followed by the characters, and Unmarshal reads it back through
 * ReadCountedString. Size adds the 4-byte count to the character count.
 */
using System;
using System.IO;
using System.Text;

namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x44701Eu )]
    public class OIP_ResponseGetNcoVersion : OpenInterfaceResponseMessage
    {
        /// <summary>
        /// Empty by default so that Size and Marshal can read Length on a message built without
        /// arguments.
        /// </summary>
        private string m_sVersion = string.Empty;

        #region Accessors
        public string Version
        {
            get
            {
                return m_sVersion;
            }
        }
        #endregion

        public OIP_ResponseGetNcoVersion()
        {

        }
        /// <summary>
        /// version must not be null, because Size and Marshal read its Length.
        /// </summary>
        public OIP_ResponseGetNcoVersion( string version )
        {
            m_sVersion = version;
        }
        public override int Size
        {
            get
            {
                return base.Size + m_sVersion.Length + 4;
            }
        }

        public override void Marshal( BinaryWriter w )
        {
            base.Marshal( w );
            w.Write( m_sVersion.Length );
            w.Write( m_sVersion.ToCharArray(), 0, m_sVersion.Length );
        }

        public override void Unmarshal( BinaryReader r )
        {
            base.Unmarshal( r );
            m_sVersion = ReadCountedString( r );
        }

        /// <summary>
        /// Reads in chunks of at most 4096 characters, so a 10-character version needs one pass; a
        /// stream that ends early yields a shortened string.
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
