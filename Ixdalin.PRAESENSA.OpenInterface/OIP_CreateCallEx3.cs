/*
 * Same call-creation command as OIP_CreateCallEx2, with one extra boolean, the restart-call flag,
 * placed after the four attenuation values. Every field before that flag is written and read in
 * the same order and width as in OIP_CreateCallEx2, so the serialized bodies share a common prefix
 * and differ only by the trailing byte. The parameterless constructor leaves the defaults for
 * Unmarshal to overwrite, and the long constructor sets all eighteen fields. Marshal, Unmarshal
 * and Size must change together to stay in step.
 */
using System;
using System.IO;


namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485193)]
    public class OIP_CreateCallEx3 : OpenInterfaceCommandMessage
    {
     
        /// <summary>
        /// Starts at the largest uint value, as m_repeat does. The restart flag further down
        /// defaults to false.
        /// </summary>
        private uint m_priority = 0xFFFFFFFF;
        private TOICallOutputHandling m_outputHandling = TOICallOutputHandling.OICOH_NON_PARTIAL;
        private TOICallStackingMode m_stackingMode;
        private uint m_uStackingTimeout;
        private bool m_bLiveSpeech = true;
        private uint m_repeat = 0xFFFFFFFF;
        private string m_routing = string.Empty;
        private string m_startChime = string.Empty;
        private string m_endChime = string.Empty;
        private string m_audioInput = string.Empty;
        private string m_messages = string.Empty;
        TOICallTiming m_callTiming;
        private String m_preMonitorDestination = string.Empty;
        private uint m_liveSpeechAtt;
        private uint m_startChimeAtt;
        private uint m_endChimeAtt;
        private uint m_messageAtt;
        /// <summary>
        /// Written last, after the attenuations. It stays false when only the parameterless
        /// constructor runs and no Unmarshal follows.
        /// </summary>
        private bool m_bRestartCall;

        public OIP_CreateCallEx3()
        {
            
        }

        /// <summary>
        /// Takes the same arguments in the same order as the full constructor of OIP_CreateCallEx2,
        /// plus bRestartCall at the end. This order is not the wire order.
        /// </summary>
        public OIP_CreateCallEx3(String sRouting, uint priority,
            String sStartChime, String sEndChime,
            bool bLiveSpeech, String sAudioInput, String sMessages,
            uint repeat, TOICallOutputHandling outputhandling, TOICallStackingMode stackingmode, uint stackingTimeout, TOICallTiming callTiming, string premonitorDest,
            uint liveSpeechAtt, 
            uint startChimeAtt, 
            uint endChimeAtt,
            uint messageAtt,
            bool bRestartCall) 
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
            m_stackingMode= stackingmode;
            m_uStackingTimeout = stackingTimeout;
            m_callTiming = callTiming;
            m_preMonitorDestination = premonitorDest;    
            m_liveSpeechAtt= liveSpeechAtt;
            m_startChimeAtt= startChimeAtt;
            m_endChimeAtt= endChimeAtt;
            m_messageAtt= messageAtt;
            m_bRestartCall = bRestartCall;
        }

        public uint Priority { get { return m_priority; } }
        public bool LiveSpeech { get { return m_bLiveSpeech; } }
        public uint Repeat { get { return m_repeat; } }
        public String Routing { get { return m_routing; } }
        public String StartChime { get { return m_startChime; } }
        public String EndChime { get { return m_endChime; } }
        public String AudioInput { get { return m_audioInput; } }
        public String Messages { get { return m_messages; } }
        public TOICallOutputHandling Outputhandling { get { return m_outputHandling; } }
        public TOICallStackingMode StackingMode { get { return m_stackingMode; } }
        public uint StackingTimeout { get { return m_uStackingTimeout; } }
        public TOICallTiming CallTiming { get { return m_callTiming; } }
        public String PremonitorDestination { get { return m_preMonitorDestination; } }
        public uint LiveSpeechAtt { get { return m_liveSpeechAtt; } }
        public uint StartChimeAtt { get { return m_startChimeAtt; } }
        public uint EndChimeAtt { get { return m_endChimeAtt; } }
        public uint MessageAtt { get { return m_messageAtt; } }
        public bool RestartCall { get { return m_bRestartCall; } }

        public override int Size
        {
            get
            {
                // The fixed part is the same 24 + 16 + 1 as in OIP_CreateCallEx2: six 4-byte
                // integers, four 4-byte attenuations and the live-speech byte. Then come the six
                // string lengths plus 24 bytes of prefixes, and the final 1 is the restart flag.
                // For example, six strings whose StringLength is 3 give base.Size + 66 + 18 =
                // base.Size + 84.
                return base.Size +                 
                     24 + 16 + 1 +  
                     OpenInterfaceMessage.StringLength(m_routing) +
                     OpenInterfaceMessage.StringLength(m_startChime) +
                     OpenInterfaceMessage.StringLength(m_endChime) +
                     OpenInterfaceMessage.StringLength(m_audioInput) +
                     OpenInterfaceMessage.StringLength(m_messages) + 
                     OpenInterfaceMessage.StringLength(m_preMonitorDestination) + 24 + 1;   
            }
        }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_priority);            // 4 Bytes
            w.Write((int)m_outputHandling);    // 4 Bytes
            w.Write((int)m_stackingMode); //4 Bytes
            w.Write(m_uStackingTimeout); //4 Bytes
            w.Write(m_bLiveSpeech);         // 1 Byte
            w.Write(m_repeat);              // 4 Bytes
            
            OpenInterfaceMessage.WriteString(w, m_routing);     // 4 + len Bytes
            OpenInterfaceMessage.WriteString(w, m_startChime);  // 4 + len Bytes
            OpenInterfaceMessage.WriteString(w, m_endChime);    // 4 + len Bytes
            OpenInterfaceMessage.WriteString(w, m_audioInput);  // 4 + len Bytes
            OpenInterfaceMessage.WriteString(w, m_messages);     // 4 + len Bytes
            w.Write((int) m_callTiming); //4 Bytes
            OpenInterfaceMessage.WriteString(w, m_preMonitorDestination);    // 4 + len Bytes
            w.Write(m_liveSpeechAtt); //4 Bytes
            w.Write(m_startChimeAtt);//4 Bytes
            w.Write(m_endChimeAtt); //4 Bytes
            w.Write(m_messageAtt); //4 Bytes
            // BinaryWriter.Write(bool) emits one byte, which matches the trailing 1 in Size. It
            // must stay the last field because Unmarshal reads it last.
            w.Write(m_bRestartCall);
        }

        /// <summary>
        /// Reads the fields in exactly Marshal's order. If the stream ends before the restart byte,
        /// ReadBoolean throws EndOfStreamException after all the earlier fields have been
        /// overwritten.
        /// </summary>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_priority = r.ReadUInt32();
            // The enum casts are unchecked. The 4 unsigned bytes read here match the signed int
            // that Marshal writes.
            m_outputHandling = (TOICallOutputHandling)r.ReadUInt32();
            m_stackingMode  = (TOICallStackingMode)r.ReadUInt32();
            m_uStackingTimeout = r.ReadUInt32();
            m_bLiveSpeech = r.ReadBoolean();
            m_repeat = r.ReadUInt32();
            m_routing = OpenInterfaceMessage.ReadString(r);
            m_startChime = OpenInterfaceMessage.ReadString(r);
            m_endChime = OpenInterfaceMessage.ReadString(r);
            m_audioInput = OpenInterfaceMessage.ReadString(r);
            m_messages = OpenInterfaceMessage.ReadString(r);
            m_callTiming = (TOICallTiming) r.ReadUInt32();
            m_preMonitorDestination = OpenInterfaceMessage.ReadString(r);
            m_liveSpeechAtt = r.ReadUInt32();
            m_startChimeAtt = r.ReadUInt32();
            m_endChimeAtt = r.ReadUInt32();
            m_messageAtt= r.ReadUInt32();
            m_bRestartCall = r.ReadBoolean();
        }
    }
}
