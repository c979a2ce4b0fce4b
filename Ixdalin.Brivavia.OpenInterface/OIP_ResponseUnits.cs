/*
 * Response message carrying one units string. It is marshalled after the base fields as an Int32
 * character count followed by the characters and unmarshalled in the same order. Size adds the
 * count's 4 bytes to the character count.
 */
using System;
using System.IO;
using System.Text;

namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x447048u )]
    public class OIP_ResponseUnits : OpenInterfaceResponseMessage
    {
        /// <summary>
        /// Empty by default so that Size and Marshal have a Length on a message built without
        /// arguments.
        /// </summary>
        private string m_units = string.Empty;

        #region Accessors
        public string Units
        {
            get
            {
                return m_units;
            }
        }
        #endregion

        public OIP_ResponseUnits()
        {
        }
        /// <summary>
        /// sNames must not be null, because Size and Marshal read its Length.
        /// </summary>
        public OIP_ResponseUnits( string sNames )
        {
            m_units = sNames;
        }
        public override int Size
        {
            get
            {
                return base.Size + 4 + m_units.Length;
            }
        }

        public override void Marshal( BinaryWriter w )
        {
            base.Marshal( w );
            w.Write( m_units.Length );
            w.Write( m_units.ToCharArray(), 0, m_units.Length );
        }

        public override void Unmarshal( BinaryReader r )
        {
            base.Unmarshal( r );
            m_units = ReadCountedString( r );
        }

        /// <summary>
        /// Loops in passes of up to 4096 characters, and stops early with a partial string when
        /// ReadChars comes back short.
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
