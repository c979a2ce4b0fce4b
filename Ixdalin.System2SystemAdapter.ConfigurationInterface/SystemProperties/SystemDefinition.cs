/*
 * Describes one configured system as a data contract. It holds a type name, a discovered system
 * id, the IsStillDiscovered, Connect and IsConnected flags, and a list of SystemProperty values,
 * while BaseEntity holds the id and name. Translation builds a new SystemDefinition that passes
 * every scalar field through unchanged. Only the values list is replaced, by SystemProperty's
 * translated list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ixdalin.CalnoTor.Utilities.Json;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties
{
    [DataContract]
    public class SystemDefinition : BaseEntity
    {
        private string m_systemTypeName;
        private string m_discoveredSystemId;
        private bool m_isStillDiscovered;
        private bool m_connect;
        private bool m_isConnected;
        private List<SystemProperty> m_values;

        /// <summary>
        /// Runs BaseEntity's parameterless constructor implicitly, and leaves Values null and every
        /// flag false until set.
        /// </summary>
        public SystemDefinition()
        {
        }

        /// <summary>
        /// Only values is checked. The strings may be null, and the three flags are stored as
        /// given, with no rule tying Connect to IsConnected.
        /// </summary>
        public SystemDefinition(int? id, string systemDefinitionName, string systemTypeName, string discoveredSystemId, bool isStillDiscovered, bool connect, bool isConnected, IList<SystemProperty> values) : base(id, systemDefinitionName)
        {
            if (values == null)
            {
                throw new System.ArgumentNullException("values");
            }

            m_systemTypeName = systemTypeName;
            m_discoveredSystemId = discoveredSystemId;
            m_isStillDiscovered = isStillDiscovered;
            m_connect = connect;
            m_isConnected = isConnected;
            // Copies the list, so the caller keeps control of its own list. The SystemProperty
            // items themselves are shared by both lists.
            m_values = new List<SystemProperty>(values);
        }

        [DataMember]
        public string SystemTypeName {
            get { return m_systemTypeName; }
            set { m_systemTypeName = value; }
        }

        [DataMember]
        public string DiscoveredSystemId {
            get { return m_discoveredSystemId; } 
            set { m_discoveredSystemId = value; }
        }

        [DataMember]
        public bool IsStillDiscovered {
            get { return m_isStillDiscovered; }
            set { m_isStillDiscovered = value; }
        }

        [DataMember]
        public bool Connect {
            get { return m_connect; }
            set { m_connect = value; }
        }

        [DataMember]
        public bool IsConnected {
            get { return m_isConnected; }
            set { m_isConnected = value; }
        }

        [DataMember]
        public List<SystemProperty> Values {
            get { return m_values; }
            set { m_values = value; }
        }

        /// <summary>
        /// Translate to external representation. SecureString represented as string
        /// </summary>
        /// <returns>New SystemDefinition in external representation</returns>
        public SystemDefinition TranslateToExternal()
        {
            // Every field but Values is passed through unchanged. If the translated list is null,
            // the constructor throws ArgumentNullException.
            return new SystemDefinition(id, entityName, SystemTypeName, DiscoveredSystemId, IsStillDiscovered, Connect, IsConnected,
                                        SystemProperty.TranslateToExternal(Values));
        }

        /// <summary>
        /// Translate to internal representation. String will be translated to SystemPropertyStringSecure
        /// </summary>
        /// <returns>New SystemDefinition in internal representation</returns>
        public SystemDefinition TranslateToInternal()
        {
            // Mirror of TranslateToExternal using SystemProperty's inward translation, and the
            // same null rule applies.
            return new SystemDefinition(id, entityName, SystemTypeName, DiscoveredSystemId, IsStillDiscovered, Connect, IsConnected,
                                        SystemProperty.TranslateToInternal(Values));
        }
    }

}
