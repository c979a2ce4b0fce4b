/*
 * Command message that carries one channel string after the base fields. The string is written as
 * an Int32 character count followed by the characters and read back through ReadCountedString.
 */
using System;
using System.IO;
using System.Text;

namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x447035u )]  // UID equals OIP_INC_BGM_CHANNEL_VOLUME
    public class OIP_IncrementBgmChannelVolume : OpenInterfaceCommandMessage
    {
        /// <summary>
        /// Initialized to empty so that a message built with no arguments still has a Length for
        /// Size and Marshal.
        /// </summary>
        private string m_sChannel = string.Empty;

        #region Accessors
        public string Channel
        {
            get
            {
                return m_sChannel;
            }
        }
        #endregion

        public OIP_IncrementBgmChannelVolume()
        {
        }

        /// <summary>
        /// channel must be non-null, because Size and Marshal read its Length.
        /// </summary>
        public OIP_IncrementBgmChannelVolume( string channel )
        {
            m_sChannel = channel;
        }

        public override int Size
        {
            get
            {
                // Adds the 4-byte Int32 count plus one per character, so an empty channel adds
                // just 4.
                return base.Size + 4 + m_sChannel.Length;
            }
        }


        public override void Marshal( BinaryWriter w )
        {
            base.Marshal( w );            
            w.Write( m_sChannel.Length );
            w.Write( m_sChannel.ToCharArray(), 0, m_sChannel.Length );
        }

        public override void Unmarshal( BinaryReader r )
        {
            base.Unmarshal( r );            
            m_sChannel = ReadCountedString( r );
        }

        /// <summary>
        /// Reads at most 4096 characters per pass, and returns what it has without throwing if the
        /// stream ends early.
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
