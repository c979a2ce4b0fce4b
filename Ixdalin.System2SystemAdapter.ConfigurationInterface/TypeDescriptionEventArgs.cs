/*
 * Wraps one TypeDescription as event data. A null description is rejected with
 * ArgumentNullException, so the TypeDescription property always returns the instance passed in,
 * shared by reference.
 */
using System;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface
{

    public class TypeDescriptionEventArgs : EventArgs
    {
        private TypeDescription m_typeDescription;

        public TypeDescriptionEventArgs(TypeDescription typeDescription)
        {
            if (typeDescription == null) {
                throw new ArgumentNullException("typeDescription");
            }
            m_typeDescription = typeDescription;
        }

        public TypeDescription TypeDescription { get { return m_typeDescription; } }
    }

}
