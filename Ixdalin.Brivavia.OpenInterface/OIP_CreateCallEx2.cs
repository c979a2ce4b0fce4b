/*
 * Carries the same call-creation fields as OIP_CreateCallEx, in the same order, followed by four
 * 4-byte Att values for live speech, start chime, end chime and messages. Marshal writes the base
 * fields and then every field in a fixed sequence, with strings sent as an Int32 character count
 * plus characters, and Unmarshal reads that exact sequence back. Size must change together with
 * any change to that sequence.
 */
using System;
using System.IO;
using System.Text;

namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x44703Eu )]      // UID equals OIP_CREATE_CALL_EX2
    public class OIP_CreateCallEx2 : OpenInterfaceCommandMessage
    {
        /// <summary>
        /// Priority and m_repeat default to 0xFFFFFFFF until the full constructor or Unmarshal
        /// overwrites them.
        /// </summary>
        private uint m_priority = 0xFFFFFFFFu;
        private TOICallOutputHandling m_outputHandling = TOICallOutputHandling.OICOH_NON_PARTIAL;
        private TOICallStackingMode m_stackingMode;
        private uint m_uStackingTimeout;
        private bool m_bLiveSpeech = true;
        private uint m_repeat = 0xFFFFFFFFu;
        private string m_routing = string.Empty;
        private string m_startChime = string.Empty;
        private string m_endChime = string.Empty;
        private string m_audioInput = string.Empty;
        private string m_messages = string.Empty;
        private TOICallTiming m_callTiming;
        private string m_preMonitorDestination = string.Empty;
        /// <summary>
        /// The four Att fields default to zero and are set only by the full constructor or
        /// Unmarshal; on the wire they come after the pre-monitor destination string.
        /// </summary>
        private uint m_liveSpeechAtt;
        private uint m_startChimeAtt;
        private uint m_endChimeAtt;
        private uint m_messageAtt;

        #region Accessors
        public uint Priority
        {
            get
            {
                return m_priority;
            }
        }
        public bool LiveSpeech
        {
            get
            {
                return m_bLiveSpeech;
            }
        }
        public uint Repeat
        {
            get
            {
                return m_repeat;
            }
        }
        public string Routing
        {
            get
            {
                return m_routing;
            }
        }
        public string StartChime
        {
            get
            {
                return m_startChime;
            }
        }
        public string EndChime
        {
            get
            {
                return m_endChime;
            }
        }
        public string AudioInput
        {
            get
            {
                return m_audioInput;
            }
        }
        public string Messages
        {
            get
            {
                return m_messages;
            }
        }
        public TOICallOutputHandling Outputhandling
        {
            get
            {
                return m_outputHandling;
            }
        }
        public TOICallStackingMode StackingMode
        {
            get
            {
                return m_stackingMode;
            }
        }
        public uint StackingTimeout
        {
            get
            {
                return m_uStackingTimeout;
            }
        }
        public TOICallTiming CallTiming
        {
            get
            {
                return m_callTiming;
            }
        }
        public string PremonitorDestination
        {
            get
            {
                return m_preMonitorDestination;
            }
        }
        public uint LiveSpeechAtt
        {
            get
            {
                return m_liveSpeechAtt;
            }
        }
        public uint StartChimeAtt
        {
            get
            {
                return m_startChimeAtt;
            }
        }
        public uint EndChimeAtt
        {
            get
            {
                return m_endChimeAtt;
            }
        }
        public uint MessageAtt
        {
            get
            {
                return m_messageAtt;
            }
        }
        #endregion

        public OIP_CreateCallEx2()
        {
        }

        /// <summary>
        /// Every string argument must be non-null, because Size and Marshal read its Length; no
        /// value is checked here.
        /// </summary>
        public OIP_CreateCallEx2( string sRouting, uint priority, string sStartChime, string sEndChime,
            bool bLiveSpeech, string sAudioInput, string sMessages, uint repeat, TOICallOutputHandling outputhandling,
            TOICallStackingMode stackingmode, uint stackingTimeout, TOICallTiming callTiming, string premonitorDest,
            uint liveSpeechAtt, uint startChimeAtt, uint endChimeAtt, uint messageAtt )
        {
            m_priority = priority;
            m_bLiveSpeech = bLiveSpeech;
            m_repeat = repeat;
            m_routing = sRouting;
            m_startChime = sStartChime;
            m_endChime = sEndChime;
            m_audioInput = sAudioInput;
            m_messages = sMessages;
            m_outputHandling = outputhandling;
            m_stackingMode = stackingmode;
            m_uStackingTimeout = stackingTimeout;
            m_callTiming = callTiming;
            m_preMonitorDestination = premonitorDest;
            m_liveSpeechAtt = liveSpeechAtt;
            m_startChimeAtt = startChimeAtt;
            m_endChimeAtt = endChimeAtt;
            m_messageAtt = messageAtt;
        }

        public override int Size
        {
            get
            {
                // 24 is for the six 4-byte numbers, 16 for the four Att values, 1 for the live
                // speech bool, and the final 24 for the six string counts. Example: with all
                // strings empty, the total is base.Size + 65.
                return base.Size + 24 + 16 + 1 + m_routing.Length + m_startChime.Length + m_endChime.Length
                    + m_audioInput.Length + m_messages.Length + m_preMonitorDestination.Length + 24;
            }
        }

        public override void Marshal( BinaryWriter w )
        {
            base.Marshal( w );
            // The order of writes is the wire layout and must match Unmarshal exactly; moving one
            // write shifts every field after it.
            w.Write( m_priority );
            // Enums go out as Int32 and come back through ReadUInt32; both are 4 bytes wide, so
            // the value round-trips unchanged.
            w.Write( (int)m_outputHandling );
            w.Write( (int)m_stackingMode );
            w.Write( m_uStackingTimeout );
            w.Write( m_bLiveSpeech );
            w.Write( m_repeat );
            w.Write( m_routing.Length );
            w.Write( m_routing.ToCharArray(), 0, m_routing.Length );
            w.Write( m_startChime.Length );
            w.Write( m_startChime.ToCharArray(), 0, m_startChime.Length );
            w.Write( m_endChime.Length );
            w.Write( m_endChime.ToCharArray(), 0, m_endChime.Length );
            w.Write( m_audioInput.Length );
            w.Write( m_audioInput.ToCharArray(), 0, m_audioInput.Length );
            w.Write( m_messages.Length );
            w.Write( m_messages.ToCharArray(), 0, m_messages.Length );
            w.Write( (int)m_callTiming );
            w.Write( m_preMonitorDestination.Length );
            w.Write( m_preMonitorDestination.ToCharArray(), 0, m_preMonitorDestination.Length );
            // Written as raw UInt32 values with no count or tag, so the reader must know to expect
            // exactly four of them here.
            w.Write( m_liveSpeechAtt );
            w.Write( m_startChimeAtt );
            w.Write( m_endChimeAtt );
            w.Write( m_messageAtt );
        }

        public override void Unmarshal( BinaryReader r )
        {
            base.Unmarshal( r );
            m_priority = r.ReadUInt32();
            m_outputHandling = (TOICallOutputHandling)r.ReadUInt32();
            m_stackingMode = (TOICallStackingMode)r.ReadUInt32();
            m_uStackingTimeout = r.ReadUInt32();
            m_bLiveSpeech = r.ReadBoolean();
            m_repeat = r.ReadUInt32();
            // Each string carries its own count, so one bad count misaligns every later field,
            // including the Att values.
            m_routing = ReadCountedString( r );
            m_startChime = ReadCountedString( r );
            m_endChime = ReadCountedString( r );
            m_audioInput = ReadCountedString( r );
            m_messages = ReadCountedString( r );
            m_callTiming = (TOICallTiming)r.ReadUInt32();
            m_preMonitorDestination = ReadCountedString( r );
            m_liveSpeechAtt = r.ReadUInt32();
            m_startChimeAtt = r.ReadUInt32();
            m_endChimeAtt = r.ReadUInt32();
            m_messageAtt = r.ReadUInt32();
        }

        /// <summary>
        /// Reads an Int32 count, then that many characters in chunks of at most 4096; a count of
        /// 5000 reads 4096 and then 904. A short chunk from ReadChars at end of stream ends the
        /// loop and returns the partial string. Zero gives an empty string, and a negative count
        /// makes ReadChars throw.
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
