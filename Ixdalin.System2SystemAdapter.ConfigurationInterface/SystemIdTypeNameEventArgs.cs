/*
 * Pairs a system id with a type name as event data. The name must contain at least one
 * non-whitespace character: null, empty or whitespace-only names all raise ArgumentNullException.
 * The id is not checked.
 */
using System;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface
{

    public class SystemIdTypeNameEventArgs : EventArgs
    {
        private int m_systemId;
        private string m_typeName;


        public SystemIdTypeNameEventArgs(int systemId, string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName))
            {
                throw new ArgumentNullException("typeName");
            }

            m_systemId = systemId;
            m_typeName = typeName;
        }



        public int SystemId{ get { return m_systemId; } }

        public string TypeName { get { return m_typeName; } }
    }
}
