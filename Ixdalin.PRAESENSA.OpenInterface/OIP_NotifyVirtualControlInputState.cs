using System;
using System.IO;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    /// <summary>
    /// Message class of OpenInterface notify message for virtual control input state event. 
    /// </summary>
    [ClassId((uint)TOIClassId.OIPID_NOTIFY_VIRTUAL_CONTROL_INPUT_STATE)]
    public class OIP_NotifyVirtualControlInputState : OpenInterfaceNotifyMessage
    {
        /// <summary>
        /// All inputs are held as one string, and no splitting happens here.
        /// </summary>
        private String m_sVirtualControlInputs = String.Empty;
        private TOIVirtualControlInputState m_VirtualControlInputState;

        /// <summary>
        /// Property for comma separated list of virtual control inputs.
        /// </summary>
        public String VirtualControlInputs
        {
            get
            {
                return m_sVirtualControlInputs;
            }
        }

        /// <summary>
        /// Property for TOIVirtualControlInputState. Defined in TOIVirtualControlInputState.
        /// </summary>
        public TOIVirtualControlInputState VirtualControlInputState
        {
            get
            {
                return m_VirtualControlInputState;
            }
        }

        /// <inheritdoc />
        public override Int32 Size
        {
            get
            {
                // The list takes its content length plus a 4-byte prefix, and the state 4 more.
                // For example, a 6-byte content gives 6 + 4 + 4 = 14 bytes after base.Size.
                return base.Size +
                                OpenInterfaceMessage.StringLength(m_sVirtualControlInputs) + 4 +  // Virtual control inputs with length
                                4; // VirtualControlInputState
            }
        }


        /// <summary>
        /// Default constructor.
        /// </summary>
        public OIP_NotifyVirtualControlInputState() { }

        /// <summary>
        /// Constructor to build OIP_NotifyVirtualControlInputState message. 
        /// </summary>
        /// <param name="sVCI">Virtual Control Input that changed.</param>
        /// <param name="state">VCI state. Defined in TOIVirtualControlInputState.</param>
        public OIP_NotifyVirtualControlInputState(String sVCI, TOIVirtualControlInputState state)
        {
            m_sVirtualControlInputs = sVCI;
            m_VirtualControlInputState = state;
        }

        /// <inheritdoc />
        public override void Marshal (BinaryWriter w)
        {
            base.Marshal(w);
            // The string goes before the state here, unlike the resource messages. Unmarshal reads
            // in this same order.
            OpenInterfaceMessage.WriteString(w, m_sVirtualControlInputs);
            w.Write((Int32)m_VirtualControlInputState);
        }

        /// <inheritdoc />
        public override void Unmarshal (BinaryReader r)
        {
            base.Unmarshal(r);
            m_sVirtualControlInputs = OpenInterfaceMessage.ReadString(r);
            // The cast is not checked. A state number outside TOIVirtualControlInputState is kept
            // as it is.
            m_VirtualControlInputState = (TOIVirtualControlInputState)r.ReadInt32();
        }
    };
}
