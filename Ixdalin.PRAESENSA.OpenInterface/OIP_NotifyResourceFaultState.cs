using System;
using System.IO;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    /// <summary>
    /// Message class of OpenInterface notify message for resource fault state event. 
    /// </summary>
    [ClassId((uint)TOIClassId.OIPID_NOTIFY_RESOURCE_FAULT_STATE)]
    public class OIP_NotifyResourceFaultState : OpenInterfaceNotifyMessage
    {
        /// <summary>
        /// With no initializer, the parameterless constructor leaves the state at the enum's zero
        /// value until Unmarshal runs.
        /// </summary>
        private TOIResourceFaultState m_resourceFaultState;
        private String m_sResources = String.Empty;

        /// <summary>
        /// Property for TOIResourceFaultState. Defined in TOIResourceFaultState.
        /// </summary>
        public TOIResourceFaultState ResourceFaultState
        {
            get
            {
                return m_resourceFaultState;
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
                // The state takes 4 bytes. The resource list takes a 4-byte length prefix plus its
                // content.
                return base.Size +
                                4 +  // state
                                4 + OpenInterfaceMessage.StringLength(m_sResources);  // strel length and resources
            }
        }


        /// <summary>
        /// Default constructor.
        /// </summary>
        public OIP_NotifyResourceFaultState() { }

        /// <summary>
        /// Constructor to build OIP_NotifyResourceFaultState message. 
        /// </summary>
        /// <param name="faultState">Resource fault state. Defined in TOIResourceFaultState.</param>
        /// <param name="resources"> List of resources</param>
        public OIP_NotifyResourceFaultState(TOIResourceFaultState faultState, String resources)
        {
            m_resourceFaultState = faultState;
            m_sResources = resources;
        }

        /// <inheritdoc />
        public override void Marshal (BinaryWriter w)
        {
            base.Marshal(w);
            // The state is written as UInt32 rather than Int32. The width is 4 bytes either way,
            // and Unmarshal reads it back as UInt32.
            w.Write((UInt32)m_resourceFaultState);
            OpenInterfaceMessage.WriteString(w, m_sResources);
        }

        /// <inheritdoc />
        public override void Unmarshal (BinaryReader r)
        {
            base.Unmarshal(r);
            m_resourceFaultState = (TOIResourceFaultState)r.ReadUInt32();
            // The list arrives as one comma separated string and is not split here.
            m_sResources = OpenInterfaceMessage.ReadString (r);
        }
    };
}
