using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties
{
    /// <summary>
    /// Represents a system property.
    /// A system property consists of a Name and (multiple) Values.
    /// </summary>
    [DataContract]
    public class SystemProperty : ICloneable
    {
        /// <summary>
        /// Gets or sets the name of the system property.
        /// </summary>
        [DataMember]
        public string Name
        {
            get
            {
                return m_name;
            }

            // A null or empty name is ignored and the old name stays. The constructors assign the
            // field directly, so they can still set a null or empty name.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    m_name = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the first value.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public string Value
        {
            // With no list or an empty list this returns an empty string. It returns null only
            // when the first stored element is null, which the constructors and the Value setter
            // allow.
            get
            {
                string value = string.Empty;
                if (m_values != null && m_values.Count > 0)
                {
                    value = m_values[index: 0];
                }

                return value;
            }

            // Replaces the whole list with one element, so any further values are dropped. A null
            // value is stored as given and is not mapped to empty as the Values setter does.
            set
            {
                m_values = new List<string> { value };
            }
        }

        /// <summary>
        /// Gets or sets all values.
        /// </summary>
        [DataMember]
        public IList<string> Values
        {
            // Returns the stored list itself, so changes a caller makes to it change this
            // property. When no list is stored, a new empty list is returned that is not kept, so
            // additions to it are lost.
            get
            {
                IList<string> values = new List<string>();
                if (m_values != null)
                {
                    values = m_values;
                }

                return values;
            }

            // Copies the list and turns null entries into empty strings. Assigning null clears the
            // values.
            set
            {
                if (value != null)
                {
                    m_values = value.Select(v => v == null ? string.Empty : v).ToList();
                }
                else
                {
                    m_values = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating whether the property is read-only or modifyable.
        /// </summary>
        [DataMember]
        public bool IsReadOnly
        {
            get
            {
                return m_isReadOnly;
            }

            set
            {
                m_isReadOnly = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemProperty"/> class.
        /// </summary>
        public SystemProperty()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemProperty"/> class.
        /// </summary>
        /// <param name="name">Name of the system property.</param>
        /// <param name="values">The values of the system property.</param>
        /// <param name="bReadonly">ReadOnly flag.</param>
        public SystemProperty(string name, IList<string> values, bool bReadonly = false)
        {
            // Stores the caller's list reference without copying it or mapping null entries. Later
            // changes the caller makes to that list show up here.
            m_name = name;
            m_values = values;
            m_isReadOnly = bReadonly;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemProperty"/> class.
        /// </summary>
        /// <param name="name">Name of the system property.</param>
        /// <param name="value">The value of the system property.</param>
        /// <param name="bReadonly">ReadOnly flag.</param>
        public SystemProperty(string name, string value, bool bReadonly = false)
        {
            m_name = name;
            m_values = new List<string> { value };
            m_isReadOnly = bReadonly;
        }

        /// <summary>
        /// Returns a copy of this SystemProperty object.
        /// </summary>
        /// <returns>Deep copy of this SystemProperty object.</returns>
        public object Clone()
        {
            // The list is copied, so the clone's values can change independently. The strings
            // themselves are immutable, so sharing them is harmless.
            return new SystemProperty(
                m_name,
                m_values != null ? new List<string>(m_values) : null,
                m_isReadOnly);
        }

        /// <summary>
        /// Returns the SystemProperty with the specified property name from a collection.
        /// </summary>
        /// <param name="properties">Collection of <see cref="SystemProperty"/> objects.</param>
        /// <param name="name">The name of the property that should be retrieved from the collection.</param>
        /// <returns>
        /// The <see cref="SystemProperty"/> with the specified name.
        /// A null value is returned, if the collection is null,
        /// or if the collection does not contain a property with this name.
        /// </returns>
        public static SystemProperty GetProperty(ICollection<SystemProperty> properties, string name)
        {
            // Returns the first property whose name equals the given one, using ordinal
            // case-sensitive comparison. If the collection holds duplicate names, later ones are
            // never found.
            SystemProperty valueResult = null;
            if (properties != null)
            {
                foreach (SystemProperty property in properties)
                {
                    if (property.Name == name)
                    {
                        valueResult = property;
                        break;
                    }
                }
            }

            return valueResult;
        }

        /// <summary>
        /// Returns the property value for the given property name and a collection of <see cref="SystemProperty"/> objects.
        /// </summary>
        /// <param name="properties">Collection of <see cref="SystemProperty"/> objects.</param>
        /// <param name="propertyName">Name of the property for which the value should be determined.</param>
        /// <param name="defaultValue">Default string to use if the property is not found.</param>
        /// <returns>The property value for the specified property name. If the property is not found, the default value is returned.</returns>
        public static string GetPropertyString(ICollection<SystemProperty> properties, string propertyName, string defaultValue)
        {
            string valueResult = defaultValue;
            if (properties != null)
            {
                SystemProperty property = GetProperty(properties, propertyName);
                // A property with no values gives an empty string, not the default. Only a missing
                // property, or a null first value, yields defaultValue.
                if (property != null && property.Value != null)
                {
                    valueResult = property.Value;
                }
            }

            return valueResult;
        }

        /// <summary>
        /// Returns the property value for the given property name and a collection of <see cref="SystemProperty"/> objects.
        /// </summary>
        /// <param name="properties">Collection of <see cref="SystemProperty"/> objects.</param>
        /// <param name="propertyName">Name of the property for which the value should be determined.</param>
        /// <param name="defaultValue">Default int to use if the property is not found.</param>
        /// <returns>The property value for the specified property name. If the property is not found, the default value is returned.</returns>
        public static int GetPropertyInt(ICollection<SystemProperty> properties, string propertyName, int defaultValue)
        {
            int valueResult = defaultValue;
            if (properties != null)
            {
                SystemProperty property = GetProperty(properties, propertyName);
                if (property != null)
                {
                    // A missing, empty or non-numeric value falls back to defaultValue. For
                    // example, "42" gives 42, " 42 " also gives 42 because surrounding whitespace
                    // is allowed, and "4.2" gives defaultValue.
                    valueResult = int.TryParse(property.Value, out int parsedValue) ? parsedValue : defaultValue;
                }
            }

            return valueResult;
        }

        /// <summary>
        /// Returns the property value for the given property name and a collection of <see cref="SystemProperty"/> objects.
        /// </summary>
        /// <param name="properties">Collection of <see cref="SystemProperty"/> objects.</param>
        /// <param name="propertyName">Name of the property for which the value should be determined.</param>
        /// <param name="defaultValue">Default bool to use if the property is not found.</param>
        /// <returns>The property value for the specified property name. If the property is not found, the default value is returned.</returns>
        public static bool GetPropertyBool(ICollection<SystemProperty> properties, string propertyName, bool defaultValue)
        {
            bool valueResult = defaultValue;
            if (properties != null)
            {
                SystemProperty property = GetProperty(properties, propertyName);
                if (property != null)
                {
                    // bool.TryParse accepts only "true" or "false", case-insensitive and with
                    // surrounding whitespace. Any other text, such as "1" or "yes", falls back to
                    // defaultValue.
                    valueResult = bool.TryParse(property.Value, out bool parsedValue) ? parsedValue : defaultValue;
                }
            }

            return valueResult;
        }

        /// <summary>
        /// Returns a collection of <see cref="SystemProperty"/> with the property names specified in the sub set collection.
        /// Note that this is not a real filter, since this method can be used to remove properties as well.
        /// </summary>
        /// <param name="properties">Collection of <see cref="SystemProperty"/> objects.</param>
        /// <param name="names">Collection of property names specifying properties that should be removed from the collection.</param>
        /// <returns>List of <see cref="SystemProperty"/> with the property names specified in the sub set.</returns>
        public static List<SystemProperty> Filter(ICollection<SystemProperty> properties, ICollection<string> names)
        {
            // The names listed are the ones dropped. Only properties whose name is not in names
            // are kept, and each kept one is a clone, so editing the result never touches the
            // input.
            if (names == null)
            {
                throw new ArgumentNullException(paramName: "names");
            }

            List<SystemProperty> listResult = new List<SystemProperty>();
            if (properties != null)
            {
                foreach (SystemProperty property in properties)
                {
                    if (!names.Contains(property.Name))
                    {
                        listResult.Add(property.Clone() as SystemProperty);
                    }
                }
            }

            return listResult;
        }

        /// <summary>
        /// Translates an enumerable set of <see cref="SystemProperty"/> to a list of <see cref="SystemProperty"/> containing only valid external characters.
        /// </summary>
        /// <param name="properties">An enumerable set of <see cref="SystemProperty"/>.</param>
        /// <returns>A list of <see cref="SystemProperty"/> with only valid external characters. Returns null if properties are null.</returns>
        public static IList<SystemProperty> TranslateToExternal(IEnumerable<SystemProperty> properties)
        {
            IList<SystemProperty> result = null;
            if (properties != null)
            {
                result = new List<SystemProperty>();
                foreach (SystemProperty property in properties)
                {
                    result.Add(property.TranslateToExternal());
                }
            }

            return result;
        }

        /// <summary>
        /// Translates an enumerable set of strings to a list of strings containing only valid external characters.
        /// </summary>
        /// <param name="strings">An enumerable set of strings.</param>
        /// <returns>A list of strings with only valid external characters. Returns null if strings are null.</returns>
        public static List<string> TranslateToExternal(IEnumerable<string> strings)
        {
            List<string> result = null;
            if (strings != null)
            {
                result = new List<string>();
                foreach (string newString in strings)
                {
                    result.Add(TranslateToExternal(s: newString));
                }
            }

            return result;
        }

        /// <summary>
        /// Translates an (internal) string to a valid external string.
        /// </summary>
        /// <param name="s">An internal string.</param>
        /// <returns>An external string.</returns>
        public static string TranslateToExternal(string s)
        {
            string result = s ?? string.Empty;
            // Replaces each placeholder with its character. For example, "a<SlasH>b<PluS>c"
            // becomes "a/b+c". A null input gives an empty string.
            foreach (KeyValuePair<string, string> pair in TranslateToInternalList)
            {
                result = result.Replace(pair.Value, pair.Key, StringComparison.Ordinal);
            }

            return result;
        }

        /// <summary>
        /// Translates an enumerable set of <see cref="SystemProperty"/> to a list of <see cref="SystemProperty"/> containing only valid internal characters.
        /// </summary>
        /// <param name="properties">An enumerable set of <see cref="SystemProperty"/>.</param>
        /// <returns>A list of <see cref="SystemProperty"/> with only valid internal characters. Returns null if properties are null.</returns>
        public static IList<SystemProperty> TranslateToInternal(IEnumerable<SystemProperty> properties)
        {
            IList<SystemProperty> result = null;
            if (properties != null)
            {
                result = new List<SystemProperty>();
                foreach (SystemProperty property in properties)
                {
                    result.Add(property.TranslateToInternal());
                }
            }

            return result;
        }

        /// <summary>
        /// Translates an enumerable set of strings to a list of strings containing only valid internal characters.
        /// </summary>
        /// <param name="strings">An enumerable set of strings.</param>
        /// <returns>A list of strings with only valid internal characters. Returns null if strings are null.</returns>
        public static List<string> TranslateToInternal(IEnumerable<string> strings)
        {
            List<string> result = null;
            if (strings != null)
            {
                result = new List<string>();
                foreach (string newString in strings)
                {
                    result.Add(TranslateToInternal(s: newString));
                }
            }

            return result;
        }

        /// <summary>
        /// Translates an (external) string to a valid internal string.
        /// </summary>
        /// <param name="s">An external string.</param>
        /// <returns>An internal string.</returns>
        public static string TranslateToInternal(string s)
        {
            string result = s ?? string.Empty;
            foreach (KeyValuePair<string, string> pair in TranslateToInternalList)
            {
                // Replaces each character with its placeholder. For example, "a/b#c" becomes
                // "a<SlasH>b<HasH>c". A round trip restores the text only if it did not already
                // contain a placeholder, because an existing "<HasH>" comes back as "#".
                result = result.Replace(pair.Key, pair.Value, StringComparison.Ordinal);
            }

            return result;
        }

        /// <summary>
        /// Translates the <see cref="SystemProperty"/> to a (external) <see cref="SystemProperty"/>.
        /// </summary>
        /// <returns>An external <see cref="SystemProperty"/>.</returns>
        public SystemProperty TranslateToExternal()
        {
            // Only the values are translated. The name is passed through unchanged.
            return new SystemProperty(Name, TranslateToExternal(Values), IsReadOnly);
        }

        /// <summary>
        /// Translates the <see cref="SystemProperty"/> to a (internal) <see cref="SystemProperty"/>.
        /// </summary>
        /// <returns>An internal <see cref="SystemProperty"/>.</returns>
        public SystemProperty TranslateToInternal()
        {
            return new SystemProperty(Name, TranslateToInternal(Values), IsReadOnly);
        }

        /// <summary>
        /// Returns a string representation of this property.
        /// </summary>
        /// <returns>A string representation of this property.</returns>
        public override string ToString()
        {
            // Values are joined with commas, so a value that itself contains a comma cannot be
            // told apart from two values here.
            return string.Format(CultureInfo.InvariantCulture, "SystemProperty(Name={0} Values={1})", m_name, string.Join(",", Values));
        }

        /// <summary>
        /// Keys are the external characters and values their internal placeholders. The same map
        /// drives both directions. Keep it in step with InvalidCharacters, which lists the same
        /// three characters.
        /// </summary>
        private static readonly Dictionary<string, string> TranslateToInternalList = new Dictionary<string, string>
        {
            { "#", "<HasH>" },
            { "/", "<SlasH>" },
            { "+", "<PluS>" },
        };

        /// <summary>
        /// List of invalid characters in the name of a system property.
        /// </summary>
        public static readonly char[] InvalidCharacters = new char[]
        {
            '#',
            '/',
            '+',
        };

        private string m_name;
        private IList<string> m_values;
        private bool m_isReadOnly;
    }
}
