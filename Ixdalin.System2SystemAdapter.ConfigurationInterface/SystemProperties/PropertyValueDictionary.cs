using System.Collections.Generic;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties
{
    /// <summary>
    /// Dictionary with key values representing the names of SystemProperties and value the collections with the property values.
    /// </summary>
    public class PropertyValueDictionary : Dictionary<string, IList<string>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyValueDictionary"/> class.
        /// </summary>
        public PropertyValueDictionary()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyValueDictionary"/> class.
        /// </summary>
        /// <param name="dictionary">Dictionary with key values representing the names of SystemProperties and value the collections with the property values.</param>
        public PropertyValueDictionary(IDictionary<string, IList<string>> dictionary)
            : base(dictionary)
        {
        }
    }
}
