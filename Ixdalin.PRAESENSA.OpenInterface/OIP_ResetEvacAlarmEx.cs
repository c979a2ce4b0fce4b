/*
 * Command that carries a single AbortEvacCalls flag. It is written after the base fields as one
 * byte and read back with ReadBoolean.
 */
using System.IO;
using System.Security.Cryptography;
using Ixdalin.PRAESENSA.OpenInterface;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485179)]
    public class OIP_ResetEvacAlarmEx : OpenInterfaceCommandMessage
    {
        /// <summary>
        /// With no access modifier this is private. It stays false unless the bool constructor or
        /// Unmarshal sets it.
        /// </summary>
        bool m_bAbortEvacCalls;
      
        public OIP_ResetEvacAlarmEx()
        { 
	       
		
        }

        public OIP_ResetEvacAlarmEx(bool bAbortEvacCalls)
        {
            m_bAbortEvacCalls = bAbortEvacCalls;
        }

        public bool AbortEvacCalls { get { return m_bAbortEvacCalls; } }
        /// <summary>
        /// Adds 1 byte, because BinaryWriter writes a bool as one byte.
        /// </summary>
        public override int Size { get { return base.Size + 1; } }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_bAbortEvacCalls);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_bAbortEvacCalls = r.ReadBoolean();
        }
    }
}
