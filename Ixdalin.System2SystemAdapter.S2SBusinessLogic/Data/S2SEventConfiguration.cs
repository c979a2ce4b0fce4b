using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using System.Collections.Generic;

namespace Ixdalin.System2SystemAdapter.S2SBusinessLogic.Data
{
        /// <summary>
    /// Contains data for an S2S event
    /// IMPORTANT! S2SEventConfiguraiton objects are stored in a data file. When you make changes to the data stored in S2SEventConfiguraiton or its descendants, 
    ///  you must consider backwards compatibility with old data stores, i.e. that data written by old versions shall be correctly readable by new versions.
    /// </summary>
    public class S2SEventConfiguration
    {
        /// <summary>
        /// Defaults to 0 when the parameterless constructor is used. In that case Values and
        /// Conditions stay null.
        /// </summary>
        private int m_id;
        private List<SystemProperty> m_values;
        private List<OrCondition> m_conditions;

        /// <summary>
        /// Initializes a new instance of the <see cref="S2SEventConfiguration"/> class.
        /// </summary>
        public S2SEventConfiguration()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="S2SEventConfiguration"/> class.
        /// </summary>
        /// <param name="id">The id of the S2S event in the adapter backend.</param>
        /// <param name="values">The column values in the event's trigger table.</param>
        /// <param name="conditions">The conditions that have to be met to fire the event.</param>
        public S2SEventConfiguration(int id, ICollection<SystemProperty> values, ICollection<OrCondition> conditions)
        {
            m_id = id;
            // Both collections are copied, so later changes by the caller do not affect this
            // object. A null argument makes the List constructor throw ArgumentNullException.
            m_values = new List<SystemProperty>(values);
            m_conditions = new List<OrCondition>(conditions);
        }
        /// <summary>
        /// Gets the id of the S2S event in the adapter backend.
        /// </summary>
        public int Id { get => m_id; set => m_id = value; }

        /// <summary>
        /// Gets the column values in the event's trigger table.
        /// </summary>
        public List<SystemProperty> Values { get => m_values; set => m_values = value; }

        /// <summary>
        /// Gets the conditions that have to be met to fire the event.
        /// </summary>
        public List<OrCondition> Conditions { get => m_conditions; set => m_conditions = value; }
    }
}
