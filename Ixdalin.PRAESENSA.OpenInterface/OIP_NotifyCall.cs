using System;
using System.IO;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    /// <summary>
    /// Message class for OpenInterface notify message for OIPID_NOTIFY_CALL message.
    /// </summary>
    [ClassId((uint)TOIClassId.OIPID_NOTIFY_CALL)]
    public class OIP_NotifyCall : OpenInterfaceNotifyMessage
    {
        /// <summary>
        /// Until it is set, the call id is the undefined marker from OpenInterfaceConstants and the
        /// state is OICS_ABORT.
        /// </summary>
        private UInt32 m_uCallId = OpenInterfaceConstants.UNDEFINED_CALLID;
        private TOICallState m_callState = TOICallState.OICS_ABORT;

        /// <summary>
        /// Property for CallId. Defined in OpenInterfaceConstants as UNDEFINED_CALLID. 
        /// </summary>
        public UInt32 CallId
        {
            get
            {
                return m_uCallId;
            }
        }

        /// <summary>
        /// Property for Callstate. Defined in TOICallState.
        /// </summary>
        public TOICallState CallState
        {
            get
            {
                return m_callState;
            }
        }

        /// <inheritdoc />
        public override Int32 Size
        {
            get
            {
                // The call id and the state take 4 bytes each, 8 in all.
                return base.Size +
                                4 +  // m_uCallId
                                4;  // m_callState
            }
        }


        /// <summary>
        /// The Default constructor.
        /// </summary>
        public OIP_NotifyCall() { }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="callId">Defined in OpenInterfaceConstants as UNDEFINED_CALLID</param>
        /// <param name="state">Defined in TOICallState.</param>
        public OIP_NotifyCall(UInt32 callId, TOICallState state)
        {
            m_uCallId = callId;
            m_callState = state;
        }

        /// <inheritdoc />
        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            // The call id goes out unsigned and the state as a signed Int32. Both are 4 bytes
            // wide, and Unmarshal reads each back with the same signedness.
            w.Write((UInt32)m_uCallId);
            w.Write((Int32)m_callState);
        }

        /// <inheritdoc />
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_uCallId = r.ReadUInt32();
            // The cast is not checked. A state number not in TOICallState is kept as it is.
            m_callState = (TOICallState) r.ReadInt32();
        }
    }
}
