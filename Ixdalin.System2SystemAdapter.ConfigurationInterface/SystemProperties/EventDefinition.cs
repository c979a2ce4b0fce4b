/*
 * Describes an event as a data contract: an id and name from BaseEntity plus a list of OrCondition
 * entries. Each OrCondition holds SystemCondition entries, which in turn hold SystemProperty
 * values. Translation walks this nesting through OrCondition's static helpers and builds a new
 * definition.
 */
using Ixdalin.CalnoTor.Utilities.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties
{
    [DataContract]
    public class EventDefinition : BaseEntity
    {
        private List<OrCondition> m_conditions;

        public EventDefinition() : base()
        {
        }

        public EventDefinition(int? id, string eventDefinitionName, IList<OrCondition> conditions) : base(id, eventDefinitionName)
        {
            if (conditions == null)
            {
                throw new ArgumentNullException("conditions");
            }

            m_conditions = new List<OrCondition>(conditions);
        }

        [DataMember]
        public List<OrCondition> Conditions {
            get { return m_conditions; }
            set { m_conditions = value; }
        }

        public EventDefinition TranslateToExternal()
        {
            // If Conditions is null, OrCondition.TranslateToExternal returns null and the
            // constructor throws ArgumentNullException.
            return new EventDefinition(id, entityName, OrCondition.TranslateToExternal(Conditions));
        }

        public EventDefinition TranslateToInternal()
        {
            return new EventDefinition(id, entityName, OrCondition.TranslateToInternal(Conditions));
        }
    }
    
}
