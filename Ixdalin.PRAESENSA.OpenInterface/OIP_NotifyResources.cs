using System;
using System.IO;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    /// <summary>
    /// Message class of OpenInterface notify message for resource state event. 
    /// </summary>
    [ClassId((uint)TOIClassId.OIPID_NOTIFY_RESOURCES)]
    public class OIP_NotifyResources : OpenInterfaceNotifyMessage
    {
        /// <summary>
        /// The fields are listed in wire order: state, priority, call id, resources.
        /// </summary>
        TOIResourceState m_resourceState;
        UInt32 m_priority = 0;
        UInt32 m_callId = 0;
        /// <summary>
        /// This is null after the parameterless constructor until Unmarshal sets it.
        /// </summary>
        String m_sResources;

        /// <summary>
        /// Property for TOIResourceState. Defined in TOIResourceState.
        /// </summary>
        public TOIResourceState State
        {
            get
            {
                return m_resourceState;
            }
        }

        /// <summary>
        /// Property for priority.
        /// </summary>
        public UInt32 Priority
        {
            get
            {
                return m_priority;
            }
        }

        /// <summary>
        /// Property for CallId
        /// </summary>
        public UInt32 CallId
        {
            get
            {
                return m_callId;
            }
        }

        /// <summary>
        /// Property for resource list. Comma separted list of resources.
        /// </summary>
        public String Resources
        {
            get
            {
                return m_sResources;
            }
        }

        /// <inheritdoc />
        public override Int32 Size
        {
            get
            {
                // Three 4-byte numbers give 12 bytes, then a 4-byte length prefix and the list
                // content. If StringLength returns 10, the body adds 12 + 4 + 10 = 26 bytes to
                // base.Size.
                return base.Size +
                                (3*4) + // state, prio, callId
                                4 + OpenInterfaceMessage.StringLength(m_sResources);  // strel length and resources
            }
        }


        /// <summary>
        /// Default constructor.
        /// </summary>
        public OIP_NotifyResources() { }

        /// <summary>
        /// Constructor to build OIP_NotifyResources message. 
        /// </summary>
        /// <param name="state">Resource state. Defined in TOIResourceState.</param>
        /// <param name="prio">Priority</param>
        /// <param name="id">CallId. Defined in OpenInterfaceConstants as UNDEFINED_CALLID</param>
        /// <param name="resources"> List of resources</param>
        public OIP_NotifyResources(TOIResourceState state, UInt32 prio, UInt32 id, String resources)
        {
            m_resourceState = state;
            m_priority = prio;
            m_callId = id;
            m_sResources = resources;
        }

        /// <inheritdoc />
        public override void Marshal (BinaryWriter w)
        {
            base.Marshal(w);
            // The state is written signed, the priority and call id unsigned. Unmarshal must
            // mirror both the order and the signedness.
            w.Write((Int32)m_resourceState);
            w.Write((UInt32)m_priority);
            w.Write((UInt32)m_callId);
            OpenInterfaceMessage.WriteString(w, m_sResources);
        }

        /// <inheritdoc />
        public override void Unmarshal (BinaryReader r)
        {
            base.Unmarshal(r);
            // The cast is not checked, so an unknown state number is kept as it is.
            m_resourceState = (TOIResourceState)r.ReadInt32();
            m_priority = r.ReadUInt32();
            m_callId = r.ReadUInt32();
            m_sResources = OpenInterfaceMessage.ReadString (r);
        }
    };
}
