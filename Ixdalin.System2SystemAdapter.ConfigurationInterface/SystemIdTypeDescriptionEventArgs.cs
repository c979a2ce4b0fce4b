/*
 * Pairs a system id with a TypeDescription as event data. Only the description is checked for
 * null. The id is stored as given, so zero or negative values pass through.
 */
using System;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface
{

    public class SystemIdTypeDescriptionEventArgs : EventArgs
    {
        /// <summary>
        /// Plain int, so it cannot be null and needs no check.
        /// </summary>
        private int m_systemId;
        private TypeDescription m_typeDescription;


        public SystemIdTypeDescriptionEventArgs(int systemId, TypeDescription typeDescription)
        {
            if (typeDescription == null) {
                throw new ArgumentNullException("typeDescription");
            }

            m_systemId = systemId;
            m_typeDescription = typeDescription;
        }


        public int SystemId { get { return m_systemId; } }

        public TypeDescription TypeDescription { get { return m_typeDescription; } }
    }

}
