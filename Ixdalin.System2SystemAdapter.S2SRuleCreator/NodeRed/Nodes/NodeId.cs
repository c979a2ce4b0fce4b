namespace Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed.Nodes
{
    using System;
    using System.Globalization;

    internal class NodeId
    {
        private ulong m_id;

        public ulong Id => m_id;

        public NodeId(ulong id)
        {
            m_id = id;
        }

        /// <summary>
        /// Returns the string representation of this node id, i.e. convert the raw 64bit (ulong) number to a 
        /// 2-part hexadecimal string (with leading zeros).
        /// </summary>
        public override string ToString()
        {
            // Writes the high and low 32 bits in lowercase hex, each at least six digits. For
            // example, 0x1000000FF gives "000001.0000ff".
            return String.Format(CultureInfo.InvariantCulture, "{0:x6}.{1:x6}", m_id >> 32, m_id & 0xFFFFFFFFUL);
        }
    }
}
