using System;
using System.IO;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    /// <summary>
    /// Message class for OpenInterface notify message for BGM routing change.
    /// </summary>
    [ClassId((uint)TOIClassId.OIPID_NOTIFY_BGM_ROUTING)]
    public class OIP_NotifyBgmRouting : OpenInterfaceNotifyMessage
    {
        /// <summary>
        /// These defaults hold after the parameterless constructor until Unmarshal fills the
        /// fields.
        /// </summary>
        private Boolean m_bAdded = true;
        private String m_sChannel = String.Empty;
        private String m_sRouting = String.Empty;

        /// <summary>
        /// Property for Routed/Removed. 
        /// </summary>
        public Boolean Added
        {
            get
            {
                return m_bAdded;
            }
        }

        /// <summary>
        /// Property for channel. 
        /// </summary>
        public String Channel
        {
            get
            {
                return m_sChannel;
            }
        }

        /// <summary>
        /// Property for routing (zone). 
        /// </summary>
        public String Routing
        {
            get
            {
                return m_sRouting;
            }
        }

        /// <inheritdoc />
        public override Int32 Size
        {
            get
            {
                // BinaryWriter writes a Boolean as one byte. Each string is a 4-byte length prefix
                // plus what StringLength reports for its content. For example, contents of 5 and 7
                // add 1 + 9 + 11 = 21 bytes.
                return base.Size +
                                1 +  // m_bAdded
                                4 + OpenInterfaceMessage.StringLength(m_sChannel) + // m_sChannel length and channel
                                4 + OpenInterfaceMessage.StringLength(m_sRouting);   // routing length and routing
            }
        }


        /// <summary>
        /// The Default constructor.
        /// </summary>
        public OIP_NotifyBgmRouting() { }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="add">True if route added. False if not.</param>
        /// <param name="channel">BGM channel.</param>
        /// <param name="routing">BGM routing (zone).</param>
        public OIP_NotifyBgmRouting(Boolean add, String channel, String routing)
        {
            m_bAdded = add;
            m_sChannel = channel;
            m_sRouting = routing;
        }

        /// <inheritdoc />
        public override void Marshal (BinaryWriter w)
        {
            base.Marshal(w);
            // The wire order is flag, channel, routing. Unmarshal reads the fields in the same
            // order.
            w.Write((Boolean)m_bAdded);
            OpenInterfaceMessage.WriteString(w, m_sChannel);
            OpenInterfaceMessage.WriteString(w, m_sRouting);
        }

        /// <inheritdoc />
        public override void Unmarshal (BinaryReader r)
        {
            base.Unmarshal(r);
            // ReadBoolean takes one byte, matching the single byte written by Marshal.
            m_bAdded = r.ReadBoolean();
            m_sChannel = OpenInterfaceMessage.ReadString (r);
            m_sRouting = OpenInterfaceMessage.ReadString (r);
        }
    };
}
