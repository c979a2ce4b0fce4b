/*
 * Describes a configured action as a data contract. It links to an event definition and a system
 * definition by nullable ids, and holds an action type name, an enabled flag and a list of
 * SystemProperty values, while BaseEntity holds the id and name. The two Translate methods build
 * new instances whose values go through SystemProperty's matching translation. They do not
 * reassign this instance's fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ixdalin.CalnoTor.Utilities.Json;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties
{
    [DataContract]
    public class ActionDefinition : BaseEntity
    {
        private int? m_eventDefinitionId;
        private int? m_systemDefinitionId;
        private string m_actionTypeName;
        private bool m_isEnabled;
        private List<SystemProperty> m_values;

        /// <summary>
        /// Leaves every field at its default, so Values and both ids are null until set.
        /// </summary>
        public ActionDefinition() : base()
        {
        }

        public ActionDefinition(int? id, string actionDefinitionName, int? eventDefinitionId, int? systemDefinitionId, string actionTypeName, bool isEnabled, IList<SystemProperty> values) : base(id, actionDefinitionName)
        {
            if (values == null)
            {
                throw new System.ArgumentNullException("values");
            }
            m_eventDefinitionId = eventDefinitionId;
            m_systemDefinitionId = systemDefinitionId;
            m_actionTypeName = actionTypeName;
            m_isEnabled = isEnabled;
            // Copies the list, so later adds or removes on the caller's list do not affect Values.
            // The SystemProperty items themselves are shared.
            m_values = new List<SystemProperty>(values);
        }

        [DataMember]
        public int? EventDefinitionId {
            get { return m_eventDefinitionId; }
            set { m_eventDefinitionId = value; }
        }

        [DataMember]
        public int? SystemDefinitionId {
            get { return m_systemDefinitionId; }
            set { m_systemDefinitionId = value; }
        }

        [DataMember]
        public string ActionTypeName {
            get { return m_actionTypeName; }
            set { m_actionTypeName = value; }
        }

        [DataMember]
        public bool IsEnabled {
            get { return m_isEnabled; }
            set { m_isEnabled = value; }
        }

        [DataMember]
        public List<SystemProperty> Values {
            get { return m_values; }
            set { m_values = value; }
        }

        public ActionDefinition TranslateToExternal()
        {
            // If the translated list comes back null, the constructor throws
            // ArgumentNullException.
            return new ActionDefinition(id, entityName, EventDefinitionId, SystemDefinitionId, ActionTypeName, IsEnabled,
                                        SystemProperty.TranslateToExternal(Values));
        }

        public ActionDefinition TranslateToInternal()
        {
            return new ActionDefinition(id, entityName, EventDefinitionId, SystemDefinitionId, ActionTypeName, IsEnabled,
                                        SystemProperty.TranslateToInternal(Values));
        }



    }
}
