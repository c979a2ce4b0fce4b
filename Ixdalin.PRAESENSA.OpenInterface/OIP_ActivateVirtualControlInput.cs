/*
 * Command message that carries one virtual control input name. Marshal writes the base fields and
 * then the name as a length-prefixed string, and Unmarshal reads them back in that order. Size
 * adds the name's StringLength plus 4 for the prefix. The name is stored as given, with no null
 * check.
 */
using System;
using System.IO;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485183)]
    public class OIP_ActivateVirtualControlInput : OpenInterfaceCommandMessage
    {
        private String m_sVirtualControlInput = string.Empty;

        public OIP_ActivateVirtualControlInput()
        {
            
        }
        public OIP_ActivateVirtualControlInput(String sVCI)
        {
            m_sVirtualControlInput = sVCI;
        }

        public String VirtualControlInput { get { return m_sVirtualControlInput; } }

        public override int Size { get { return base.Size + OpenInterfaceMessage.StringLength(m_sVirtualControlInput) + 4; } }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            OpenInterfaceMessage.WriteString(w, m_sVirtualControlInput);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sVirtualControlInput = OpenInterfaceMessage.ReadString(r);

        }
    }
}
