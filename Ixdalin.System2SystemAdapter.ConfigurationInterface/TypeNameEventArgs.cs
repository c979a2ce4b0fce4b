/*
 * Carries a type name as event data. Null, empty and whitespace-only names are all rejected with
 * ArgumentNullException.
 */
using System;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface
{
    public class TypeNameEventArgs : EventArgs
    {
        private string m_typeName;


        public TypeNameEventArgs(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName)) {
                throw new ArgumentNullException("typeName");
            }

            m_typeName = typeName;
        }

        public string TypeName { get { return m_typeName; } }
    }
}
