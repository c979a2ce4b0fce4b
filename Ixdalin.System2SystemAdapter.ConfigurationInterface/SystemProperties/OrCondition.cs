/*
 * One level of the event condition tree: holds a list of SystemCondition entries and translates
 * them between representations. The static helpers map a whole OrCondition sequence element by
 * element. Each element's instance method hands its list to SystemCondition's helpers, which in
 * turn hand theirs to SystemProperty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties
{
    [DataContract]
    public class OrCondition
    {
        private List<SystemCondition> m_andConditions;

        /// <summary>
        /// Leaves AndConditions null. Translating such an instance makes
        /// SystemCondition.TranslateToExternal return null, so the constructor then throws
        /// ArgumentNullException.
        /// </summary>
        public OrCondition()
        {
        }

        public OrCondition(IList<SystemCondition> andConditions)
        {
            if (andConditions == null)
            {
                throw new System.ArgumentNullException("andConditions");
            }

            // Copies the list, so the caller's list can change without affecting this condition.
            m_andConditions = new List<SystemCondition>(andConditions);
        }

        /// <summary>
        /// Ein Ereignis kann eine Anzahl von Anforderungen haben, jede Anforderung enthalt eine Liste von notwendigen und optionalen Eigenschaften
        /// Die Eigenschaftswerten werden mit den zu gleich zutreffenden Werten verglichen
        /// </summary>
        [DataMember]
        public List<SystemCondition> AndConditions {
            get { return m_andConditions; }
            set { m_andConditions = value; }
        }


        public static IList<OrCondition> TranslateToExternal(IEnumerable<OrCondition> conditions)
        {
            // Null input yields null rather than an empty list, while empty input yields an empty
            // list. Order is kept, and a null element raises NullReferenceException when its
            // method is called.
            IList<OrCondition> result = null;
            if (conditions != null)
            {
                result = new List<OrCondition>();
                foreach (OrCondition orCondition in conditions)
                {
                    result.Add(orCondition.TranslateToExternal());
                }
            }

            return result;
        }


        public static IList<OrCondition> TranslateToInternal(IEnumerable<OrCondition> conditions)
        {
            IList<OrCondition> result = null;
            if (conditions != null)
            {
                result = new List<OrCondition>();
                foreach (OrCondition orCondition in conditions)
                {
                    result.Add(orCondition.TranslateToInternal());
                }
            }

            return result;
        }



        public OrCondition TranslateToExternal()
        {
            return new OrCondition(SystemCondition.TranslateToExternal(AndConditions));
        }

        public OrCondition TranslateToInternal()
        {
            return new OrCondition(SystemCondition.TranslateToInternal(AndConditions));
        }

    }
}
