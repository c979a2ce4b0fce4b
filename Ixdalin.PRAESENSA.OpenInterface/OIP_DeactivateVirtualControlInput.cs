/*
 * Command that names a virtual control input to deactivate and gives a
 * TOIVirtualControlInputDeactivation value. Marshal writes the name as a length-prefixed string
 * and then the enum as a 4-byte int, and Unmarshal reads them back in the same order.
 */
using System;
using System.IO;


namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485184)]
    public class OIP_DeactivateVirtualControlInput : OpenInterfaceCommandMessage
    {
        private String m_sVirtualControlInput = string.Empty;
        private TOIVirtualControlInputDeactivation m_deactivationType;

        public OIP_DeactivateVirtualControlInput()
        {
            
        }
        public OIP_DeactivateVirtualControlInput(String sVCI, TOIVirtualControlInputDeactivation deactivationType)
        {
            m_sVirtualControlInput = sVCI;
            m_deactivationType = deactivationType;
        }

        public String VirtualControlInput { get { return m_sVirtualControlInput; } }
        public TOIVirtualControlInputDeactivation DeactivationType { get { return m_deactivationType; } }

        /// <summary>
        /// Adds the name's StringLength, 4 for its length prefix and 4 for the enum. For example, a
        /// StringLength of 6 gives base.Size + 14.
        /// </summary>
        public override int Size { get { return base.Size + OpenInterfaceMessage.StringLength(m_sVirtualControlInput) + 4 + 4; } }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            OpenInterfaceMessage.WriteString(w, m_sVirtualControlInput);
            w.Write((int)m_deactivationType);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sVirtualControlInput = OpenInterfaceMessage.ReadString(r);
            // Read as a signed int to match Marshal's cast. The value is not range-checked.
            m_deactivationType = (TOIVirtualControlInputDeactivation)r.ReadInt32();

        }
    }
}
