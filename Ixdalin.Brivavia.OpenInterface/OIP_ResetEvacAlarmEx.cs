/*
 * Command message carrying a single bool, AbortEvacCalls. BinaryWriter stores it as one byte after
 * the base fields, which is the 1 that Size adds.
 */
using System.IO;

namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x44703Bu )]      // UID equals OIP_RESET_EVAC_ALARM_EX
    public class OIP_ResetEvacAlarmEx : OpenInterfaceCommandMessage
    {
        /// <summary>
        /// False unless the bool constructor or Unmarshal sets it.
        /// </summary>
        private bool m_bAbortEvacCalls;
        public bool AbortEvacCalls
        {
            get
            {
                return m_bAbortEvacCalls;
            }
        }
        public override int Size
        {
            get
            {
                return base.Size + 1;
            }
        }

        public OIP_ResetEvacAlarmEx()
        {
        }

        public OIP_ResetEvacAlarmEx( bool bAbortEvacCalls )
        {
            m_bAbortEvacCalls = bAbortEvacCalls;
        }


        public override void Marshal( BinaryWriter w )
        {
            base.Marshal( w );            
            w.Write( m_bAbortEvacCalls );
        }

        public override void Unmarshal( BinaryReader r )
        {
            base.Unmarshal( r );            
            // ReadBoolean treats any nonzero byte as true, so only a 0 byte reads back as false.
            m_bAbortEvacCalls = r.ReadBoolean();
        }



    }
}
