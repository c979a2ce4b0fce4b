/*
 * Command that carries a zone group name. It is written after the base fields as one
 * length-prefixed string and read back in the same order.
 */
using System;
using System.IO;
using Ixdalin.PRAESENSA.OpenInterface;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485162)]
    public class OIP_GetZoneNames : OpenInterfaceCommandMessage
    {
        private String m_sZoneGroupName = String.Empty;

        public OIP_GetZoneNames()
        { 
            // Repeats the field initializer, so the parameterless form always starts with an empty
            // name.
            m_sZoneGroupName = String.Empty;
        }
        public OIP_GetZoneNames(String zonegroupname)
        {
            m_sZoneGroupName = zonegroupname;
        }

        public String ZoneGroupName { get { return m_sZoneGroupName; } }

        /// <summary>
        /// Adds 4 for the prefix plus the name's StringLength, matching Marshal. For example, a
        /// length of 8 gives base.Size + 12.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_sZoneGroupName); } }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            OpenInterfaceMessage.WriteString(w, m_sZoneGroupName);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sZoneGroupName = OpenInterfaceMessage.ReadString(r);

        }
    }
}
