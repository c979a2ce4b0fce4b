/*
 * Command message carrying two strings, a channel and resources. Marshal writes each after the
 * base fields as an Int32 character count followed by its characters, channel first. Unmarshal
 * reads them in the same order, and Size adds a 4-byte count and the character count for each.
 */
using System;
using System.IO;
using System.Text;

namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x44703Au )]  // UID equals OIP_TOGGLE_BGM_ROUTING
    public class OIP_ToggleBgmRouting : OpenInterfaceCommandMessage
    {
        /// <summary>
        /// Both strings start empty so that Size and Marshal work on a message built without
        /// arguments.
        /// </summary>
        private string m_sChannel = string.Empty;
        private string m_sResources = string.Empty;

        #region Accessors
        public string Channel
        {
            get
            {
                return m_sChannel;
            }
        }

        public string Resources
        {
            get
            {
                return m_sResources;
            }
        }

        #endregion
                public OIP_ToggleBgmRouting()
        {
        }
        
        /// <summary>
        /// Neither argument may be null, because Size and Marshal read both lengths.
        /// </summary>
        public OIP_ToggleBgmRouting( string channel, string sRes )
        {
            m_sChannel = channel;
            m_sResources = sRes;
        }
        
        public override int Size
        {
            get
            {
                // Example: a 5-character channel and 10 characters of resources add 4 + 5 + 4 + 10
                // = 23 to base.Size.
                return base.Size + 4 + m_sChannel.Length + 4 + m_sResources.Length;
            }
        }
        
        public override void Marshal( BinaryWriter w )
        {
            base.Marshal( w );    
            w.Write( m_sChannel.Length );
            w.Write( m_sChannel.ToCharArray(), 0, m_sChannel.Length );
            w.Write( m_sResources.Length );
            w.Write( m_sResources.ToCharArray(), 0, m_sResources.Length );
        }
        
        public override void Unmarshal( BinaryReader r )
        {
            base.Unmarshal( r );
            // The second read starts where the channel's counted characters end, so a wrong
            // channel count corrupts the resources string too.
            m_sChannel = ReadCountedString( r );
            m_sResources = ReadCountedString( r );
        }

        /// <summary>
        /// Reads in passes of up to 4096 characters and stops early when ReadChars comes back
        /// short; a negative count makes ReadChars throw.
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
