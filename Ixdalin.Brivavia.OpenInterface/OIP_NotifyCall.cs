/*
 * Notification message with a call id and a call state, written as a UInt32 and an Int32 after the
 * base fields, which gives the 8 extra bytes in Size.
 */
using System.IO;

namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x447023u )]
    public class OIP_NotifyCall : OpenInterfaceNotifyMessage
    {
        /// <summary>
        /// Defaults are 0xFFFFFFFF for the id and OICS_ABORT for the state until the constructor or
        /// Unmarshal replaces them.
        /// </summary>
        private uint m_uCallId = 0xFFFFFFFFu;
        private TOICallState m_callState = TOICallState.OICS_ABORT;

        #region Accessors
        public uint CallId
        {
            get
            {
                return m_uCallId;
            }
        }
        public TOICallState CallState
        {
            get
            {
                return m_callState;
            }
        }
        #endregion

        public OIP_NotifyCall()
        {

        }
        public OIP_NotifyCall( uint callId,
                                TOICallState state )
        {
            m_uCallId = callId;
            m_callState = state;
        }
        public override int Size
        {
            get
            {
                return base.Size + 8;
            }
        }

        public override void Marshal( BinaryWriter w )
        {
            base.Marshal( w );
            // The id is written unsigned and the state as Int32; Unmarshal reads them in the same
            // order with the matching ReadUInt32 and ReadInt32.
            w.Write( m_uCallId );
            w.Write( (int)m_callState );
        }

        public override void Unmarshal( BinaryReader r )
        {
            base.Unmarshal( r );
            m_uCallId = r.ReadUInt32();
            m_callState = (TOICallState)r.ReadInt32();
        }
    }
}
