/*
 * Innermost list level of the event condition tree: holds SystemProperty entries and converts them
 * between representations by calling SystemProperty's static translation. The static helpers map a
 * SystemCondition sequence element by element, and OrCondition calls them for its AndConditions.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties
{
    [DataContract]
    public class SystemCondition
    {
        private List<SystemProperty> m_conditions;

        /// <summary>
        /// Leaves Conditions null until the property is set.
        /// </summary>
        public SystemCondition()
        {
        }

        public SystemCondition(IList<SystemProperty> conditions)
        {
            if (conditions == null)
            {
                throw new System.ArgumentNullException("conditions");
            }

            // Copies the list, so the caller's list can change afterwards without altering this
            // condition. The SystemProperty items are shared.
            m_conditions = new List<SystemProperty>(conditions);
        }

        /// <summary>
        /// Ein Ereignis kann eine Anzahl von Anforderungen haben, jede Anforderung enthalt eine Liste von notwendigen und optionalen Eigenschaften
        /// Die Eigenschaftswerten werden mit den zu gleich zutreffenden Werten verglichen
        /// </summary>
        [DataMember]
        public List<SystemProperty> Conditions {
            get { return m_conditions; }
            set { m_conditions = value; }
        }



        public static IList<SystemCondition> TranslateToExternal(IEnumerable<SystemCondition> conditions)
        {
            // Returns null for null input, otherwise a new list of the same length and order. For
            // example, three conditions in give three translated conditions out. A null element
            // throws NullReferenceException.
            IList<SystemCondition> result = null;
            if (conditions != null)
            {
                result = new List<SystemCondition>();
                foreach (SystemCondition systemCondition in conditions)
                {
                    result.Add(systemCondition.TranslateToExternal());
                }
            }

            return result;
        }

        public static IList<SystemCondition> TranslateToInternal(IEnumerable<SystemCondition> conditions)
        {
            IList<SystemCondition> result = null;
            if (conditions != null)
            {
                result = new List<SystemCondition>();
                foreach (SystemCondition systemCondition in conditions)
                {
                    result.Add(systemCondition.TranslateToInternal());
                }
            }

            return result;
        }



        public SystemCondition TranslateToExternal()
        {
            // If the translated list is null, the constructor throws ArgumentNullException.
            return new SystemCondition(SystemProperty.TranslateToExternal(Conditions));
        }


        public SystemCondition TranslateToInternal()
        {
            return new SystemCondition(SystemProperty.TranslateToInternal(Conditions));
        }



    }
}
