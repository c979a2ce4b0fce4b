/*
 * Response message with one names string. After the base fields, the string is written as an Int32
 * character count and then the characters. Unmarshal reads the pair back through
 * ReadCountedString, and Size counts 4 plus the characters.
 */
using System;
using System.IO;
using System.Text;

namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x447033u )]
    public class OIP_ResponseNames : OpenInterfaceResponseMessage
    {
        /// <summary>
        /// Empty by default so that Size and Marshal can read Length on a message built without
        /// arguments.
        /// </summary>
        private string m_sNames = string.Empty;

        #region Accessors
        public string Names
        {
            get
            {
                return m_sNames;
            }
        }
        #endregion

        public OIP_ResponseNames()
        {

        }
        /// <summary>
        /// sNames must not be null, because Size and Marshal read its Length.
        /// </summary>
        public OIP_ResponseNames( string sNames )
        {
            m_sNames = sNames;
        }
        public override int Size
        {
            get
            {
                return base.Size + 4 + m_sNames.Length;
            }
        }

        public override void Marshal( BinaryWriter w )
        {
            base.Marshal( w );
            w.Write( m_sNames.Length );
            w.Write( m_sNames.ToCharArray(), 0, m_sNames.Length );
        }

        public override void Unmarshal( BinaryReader r )
        {
            base.Unmarshal( r );
            m_sNames = ReadCountedString( r );
        }

        /// <summary>
        /// A count of 9000 is read as 4096, 4096 and 808 characters, and a count of zero returns an
        /// empty string.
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
