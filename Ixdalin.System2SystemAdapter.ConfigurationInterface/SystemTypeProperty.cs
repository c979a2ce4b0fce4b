/*
 * Pairs a system type with a property name as a data contract, using value equality, so two
 * instances with the same texts count as equal. System.Text.Json builds instances through the
 * two-argument constructor.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface
{

    [DataContractAttribute]
    public class SystemTypeProperty
    {
        private string m_systemType;
        private string m_propertyName;

        [JsonConstructor]
        public SystemTypeProperty(string systemType, string propertyName)
        {
            // Both values must be non-null at construction, but the setters accept null later.
            m_systemType = systemType ?? throw new ArgumentNullException(nameof(systemType));
            m_propertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
        }

        // System Type
        [DataMember]
        public string SystemType {
            get { return m_systemType; }
            set { m_systemType = value; }
        }

        // Property Name
        [DataMember]
        public string PropertyName {
            get { return m_propertyName; }
            set { m_propertyName = value; }
        }

        public override bool Equals(object obj)
        {
            bool result = false;
            SystemTypeProperty systemTypeProperty = obj as SystemTypeProperty;
            if (systemTypeProperty != null)
            {
                // Compares both fields ordinally and case-sensitively. Two null fields compare as
                // equal.
                result = (string.Equals(systemTypeProperty.SystemType, SystemType, StringComparison.Ordinal) &&
                          string.Equals(systemTypeProperty.PropertyName, PropertyName, StringComparison.Ordinal));
            }
            return result;
        }

        public override int GetHashCode()
        {
            // Uses the same ordinal rule as Equals, so equal instances hash alike. XOR makes
            // swapped pairs collide: ("a","b") and ("b","a") get the same hash. A field set to
            // null makes this call throw NullReferenceException.
            return (SystemType.GetHashCode(StringComparison.Ordinal) ^ PropertyName.GetHashCode(StringComparison.Ordinal));
        }

    }
}
