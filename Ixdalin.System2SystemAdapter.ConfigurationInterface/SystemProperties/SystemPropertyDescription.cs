using System.Globalization;
using System.Runtime.Serialization;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties
{
    /// <summary>
    /// Represents a system property description.
    /// </summary>
    [DataContract]
    public class SystemPropertyDescription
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

            set
            {
                // No validation is done. The name is stored as given, including null or empty.
                m_name = value;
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
        /// Gets or sets the name of the values list.
        /// </summary>
        [DataMember]
        public string ListName
        {
            get
            {
                return m_listName;
            }

            set
            {
                m_listName = value;
            }
        }

        /// <summary>
        /// Gets or sets the value type of the list.
        /// </summary>
        [DataMember]
        public ValueTypeEnum ValueType
        {
            get
            {
                return m_listValueType;
            }

            set
            {
                // The value is not checked against ListType or ListName. Any combination is
                // accepted.
                m_listValueType = value;
            }
        }

        /// <summary>
        /// Gets or sets the list type.
        /// </summary>
        [DataMember]
        public SystemPropertyList ListType
        {
            get
            {
                return m_listType;
            }

            set
            {
                m_listType = value;
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating whether the property is optional.
        /// </summary>
        [DataMember]
        public bool IsOptional
        {
            get
            {
                return m_bIsOptional;
            }

            set
            {
                // Only stored here. Nothing in this class enforces it against ListType
                // cardinality, such as One versus NoneOrOne.
                m_bIsOptional = value;
            }
        }

        /// <summary>
        /// Gets or sets a default value for this property.
        /// </summary>
        [DataMember]
        public string DefaultValue
        {
            get
            {
                return m_defaultValue;
            }

            set
            {
                // Passing null replaces the string.Empty initializer, so DefaultValue can be null.
                m_defaultValue = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemPropertyDescription"/> class.
        /// </summary>
        public SystemPropertyDescription()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemPropertyDescription"/> class.
        /// </summary>
        /// <param name="name">Name of the system property.</param>
        /// <param name="isReadOnly">ReadOnly flag.</param>
        /// <param name="valueType">Value type of the list.</param>
        /// <param name="listType">The list type.</param>
        /// <param name="bOptional">parameter is optional.</param>
        /// <param name="defaultValue">The default value for this property.</param>
        public SystemPropertyDescription(string name, bool isReadOnly, ValueTypeEnum valueType, SystemPropertyList listType, bool bOptional = false, string defaultValue = "")
        {
            // This overload leaves m_listName null, so ToString chooses its format from m_listType
            // alone.
            m_name = name;
            m_isReadOnly = isReadOnly;
            m_listValueType = valueType;
            m_listType = listType;
            m_bIsOptional = bOptional;
            m_defaultValue = defaultValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemPropertyDescription"/> class.
        /// </summary>
        /// <param name="name">Name of the system property.</param>
        /// <param name="isReadOnly">ReadOnly flag.</param>
        /// <param name="listName">Name of the values list.</param>
        /// <param name="listType">The list type.</param>
        /// <param name="bOptional">parameter is optional.</param>
        /// <param name="defaultValue">The default value for this property.</param>
        public SystemPropertyDescription(string name, bool isReadOnly, string listName, SystemPropertyList listType, bool bOptional = false, string defaultValue = "")
        {
            // This overload leaves m_listValueType at ValueUnknown. ToString does not show it,
            // because a non-empty list name takes precedence.
            m_name = name;
            m_isReadOnly = isReadOnly;
            m_listName = listName;
            m_listType = listType;
            m_bIsOptional = bOptional;
            m_defaultValue = defaultValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemPropertyDescription"/> class.
        /// </summary>
        /// <param name="name">Name of the system property.</param>
        /// <param name="isReadOnly">ReadOnly flag.</param>
        /// <param name="valueType">Value type of the list.</param>
        /// <param name="listName">Name of the values list.</param>
        /// <param name="listType">The list type.</param>
        /// <param name="bOptional">parameter is optional.</param>
        /// <param name="defaultValue">The default value for this property.</param>
        public SystemPropertyDescription(string name, bool isReadOnly, ValueTypeEnum valueType, string listName, SystemPropertyList listType, bool bOptional = false, string defaultValue = "")
        {
            // Both the value type and the list name are set. ToString still prints only the list
            // name if it is non-empty.
            m_name = name;
            m_isReadOnly = isReadOnly;
            m_listValueType = valueType;
            m_listName = listName;
            m_listType = listType;
            m_bIsOptional = bOptional;
            m_defaultValue = defaultValue;
        }

        /// <summary>
        /// Returns a string representation of this description.
        /// </summary>
        /// <returns>A string representation of this description.</returns>
        public override string ToString()
        {
            // Precedence is a non-empty list name first, then ListType None as a single value,
            // then the list type with its value type.
            string defString = null;

            // The list name wins whatever ListType is. For example, name "Port", ListType None and
            // ListName "Ports" read-only give "Port=None[Ports] (readonly)".
            if (!string.IsNullOrEmpty(m_listName))
            {
                defString = string.Format(CultureInfo.InvariantCulture, "{0}={1}[{2}] ({3})", m_name, m_listType, m_listName, m_isReadOnly ? "readonly" : "writeable");
            }
            else if (m_listType == SystemPropertyList.None)
            {
                // None is treated as a single value without a list. For example, "Port",
                // ValueInteger and writeable give "Port=ValueInteger (writeable)".
                defString = string.Format(CultureInfo.InvariantCulture, "{0}={1} ({2})", m_name, m_listValueType, m_isReadOnly ? "readonly" : "writeable");
            }
            else
            {
                // For example, "Hosts", OneOrMore and ValueString read-only give
                // "Hosts=OneOrMore[ValueString] (readonly)".
                defString = string.Format(CultureInfo.InvariantCulture, "{0}={1}[{2}] ({3})", m_name, m_listType, m_listValueType, m_isReadOnly ? "readonly" : "writeable");
            }

            return defString;
        }

        /// <summary>
        /// List Type enum.
        /// </summary>
        [DataContract]
        public enum SystemPropertyList
        {
            /// <summary>
            /// Unknown type (0).
            /// </summary>
            [EnumMember]
            None,

            /// <summary>
            /// Only one value is allowed (1).
            /// </summary>
            [EnumMember]
            One,

            /// <summary>
            /// No or only one value is allowed (0 .. 1).
            /// </summary>
            [EnumMember]
            NoneOrOne,

            /// <summary>
            /// No or more than one value is allowed (0..n).
            /// </summary>
            [EnumMember]
            NoneOrMore,

            /// <summary>
            /// One or more values are allowed (1..n).
            /// </summary>
            [EnumMember]
            OneOrMore,

            /// <summary>
            /// No or more values, where duplicates are allowed (0..n) and the order
            /// of the values matters.
            /// </summary>
            [EnumMember]
            NoneOrMoreOrderedWithDuplicates,

            /// <summary>
            /// One or more values, where duplicates are allowed (1..n) and the order
            /// of the values matters.
            /// </summary>
            [EnumMember]
            OneOrMoreOrderedWithDuplicates,

            /// <summary>
            /// One or more values, not exceeding a specified amount of values.
            /// </summary>
            [EnumMember]
            Between,
        }

        /// <summary>
        /// Value Type enum.
        /// </summary>
        [DataContract]
        public enum ValueTypeEnum
        {
            /// <summary>
            /// Unknown value type (0).
            /// </summary>
            [EnumMember]
            ValueUnknown,

            /// <summary>
            /// Numeric value (integer) (1).
            /// </summary>
            [EnumMember]
            ValueInteger,

            /// <summary>
            /// String value (2).
            /// </summary>
            [EnumMember]
            ValueString,

            /// <summary>
            /// Encoded string value (3).
            /// </summary>
            [EnumMember]
            ValueEncodedString,

            /// <summary>
            /// Host name or IP value (4).
            /// </summary>
            [EnumMember]
            ValueHostNameOrIpAddress,

            /// <summary>
            /// URL (5).
            /// </summary>
            [EnumMember]
            ValueUrl,

            /// <summary>
            /// Floating point (numeric) value (6).
            /// </summary>
            [EnumMember]
            ValueFloat,

            /// <summary>
            /// Boolean value (7).
            /// </summary>
            [EnumMember]
            ValueBoolean,

            /// <summary>
            /// time (HH:MM) (8).
            /// </summary>
            [EnumMember]
            ValueTime,

            /// <summary>
            /// 1..31 (9).
            /// </summary>
            [EnumMember]
            ValueDay,

            /// <summary>
            /// January..December (10).
            /// </summary>
            [EnumMember]
            ValueMonth,

            /// <summary>
            /// Monday..Sunday (11).
            /// </summary>
            [EnumMember]
            ValueDayOfWeek,

            /// <summary>
            /// Info value (read only, no validation) (12).
            /// </summary>
            [EnumMember]
            ValueInfo,

            /// <summary>
            /// IP4v or IP6v address value (13).
            /// </summary>
            [EnumMember]
            ValueIpAddress,

            /// <summary>
            /// Absolute Mqtt topic value (must not have whitespace or a
            /// leading # or + or $ or other restricted Mqtt topic characters) (14).
            /// </summary>
            [EnumMember]
            ValueAbsoluteMqttTopic,
        }

        private string m_name;
        private bool m_isReadOnly;
        private string m_listName;
        /// <summary>
        /// This defaults to None (0) until set. ToString treats None as a single value rather than
        /// a list.
        /// </summary>
        private SystemPropertyList m_listType;
        /// <summary>
        /// ValueTypeEnum members take implicit values 0 to 14 in declaration order, as the numbers
        /// in their comments show. Inserting or reordering members shifts the serialized numbers.
        /// </summary>
        private ValueTypeEnum m_listValueType;
        private bool m_bIsOptional;
        /// <summary>
        /// This initializer runs only through constructors. A serializer that skips constructors,
        /// as DataContractSerializer does, leaves the field null unless DefaultValue is present.
        /// </summary>
        private string m_defaultValue = string.Empty;
    }
}
