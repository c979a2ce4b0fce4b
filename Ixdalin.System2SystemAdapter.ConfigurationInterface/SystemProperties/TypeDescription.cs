using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties
{
    /// <summary>
    /// Represents a type desription to be used in a controller and for which providers can deliver instances (entities).
    /// </summary>
    [DataContract]
    public class TypeDescription
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TypeDescription" /> class.
        /// </summary>
        public TypeDescription()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeDescription" /> class.
        /// </summary>
        /// <param name="name">Entity type name.</param>
        /// <param name="canCreate">Flag, indicating whether providing system can create the entity.</param>
        /// <param name="properties">List of property descriptions.</param>
        /// <param name="propertyValues">Dictonary of property values with the key as the property name.</param>
        public TypeDescription(string name, bool canCreate, IList<SystemPropertyDescription> properties, PropertyValueDictionary propertyValues)
        {
            m_name = name;
            m_canCreate = canCreate;
            // The list is copied shallowly. Later adds or removes on the caller's list do not
            // affect this instance, but the SystemPropertyDescription items are shared. A null
            // list stays null.
            m_properties = properties != null ? new List<SystemPropertyDescription>(properties) : null;
            // The dictionary is stored by reference, not copied. Changes made by the caller show
            // through PropertyValues.
            m_propertyValues = propertyValues;
        }

        /// <summary>
        /// Gets or sets the type name.
        /// </summary>
        [DataMember]
        public string Name
        {
            get
            {
                return m_name;
            }

            set
            {
                m_name = value;
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating whether the providing system can create the entity.
        /// </summary>
        [DataMember]
        public bool CanCreate
        {
            get
            {
                return m_canCreate;
            }

            set
            {
                m_canCreate = value;
            }
        }

        /// <summary>
        /// Gets or sets the list of property descriptions.
        /// </summary>
        [DataMember]
        public List<SystemPropertyDescription> Properties
        {
            get
            {
                return m_properties;
            }

            set
            {
                // Unlike the constructor, the setter keeps the caller's list instance itself.
                m_properties = value;
            }
        }

        /// <summary>
        /// Gets or sets the dictionary of current property values, where le key is the SystemProperty name.
        /// </summary>
        [DataMember]
        public PropertyValueDictionary PropertyValues
        {
            get
            {
                return m_propertyValues;
            }

            set
            {
                m_propertyValues = value;
            }
        }

        /// <summary>
        /// Translates a collection of <see cref="TypeDescription"/> to a collection of <see cref="TypeDescription"/> containing only valid external characters.
        /// </summary>
        /// <param name="descriptions">A collection of <see cref="TypeDescription"/>.</param>
        /// <returns>A collection of <see cref="TypeDescription"/> with only valid external characters. Returns null if descriptions are null.</returns>
        public static IList<TypeDescription> TranslateToExternal(IEnumerable<TypeDescription> descriptions)
        {
            // Null input gives null, and empty input gives an empty list, so callers can tell
            // "none given" from "none found".
            IList<TypeDescription> result = null;
            if (descriptions != null)
            {
                result = new List<TypeDescription>();
                foreach (TypeDescription description in descriptions)
                {
                    // A null element in descriptions throws NullReferenceException at this call.
                    result.Add(description.TranslateToExternal());
                }
            }

            return result;
        }

        /// <summary>
        /// Translates the <see cref="TypeDescription"/> to a (external) <see cref="TypeDescription"/>.
        /// </summary>
        /// <returns>An external <see cref="TypeDescription"/>.</returns>
        public TypeDescription TranslateToExternal()
        {
            // This is always a new dictionary, so the external copy has an empty dictionary rather
            // than null when PropertyValues is null.
            PropertyValueDictionary externalPropertyValues = new PropertyValueDictionary();

            if (PropertyValues != null)
            {
                foreach (string propertyName in PropertyValues.Keys)
                {
                    // Keys are copied unchanged; only the value lists pass through
                    // SystemProperty.TranslateToExternal.
                    externalPropertyValues.Add(propertyName, SystemProperty.TranslateToExternal(PropertyValues[propertyName]));
                }
            }

            // Name is translated, but the property descriptions are not. The constructor copies
            // the list while sharing its SystemPropertyDescription items with this instance.
            return new TypeDescription(SystemProperty.TranslateToExternal(Name), CanCreate, Properties, externalPropertyValues);
        }

        private string m_name;
        private bool m_canCreate;
        private List<SystemPropertyDescription> m_properties;
        private PropertyValueDictionary m_propertyValues;
    }
}
