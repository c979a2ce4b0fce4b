/*
 * Holds one log record as a data contract and stamps each new entry with a sequence number shared
 * by all instances. The short constructor draws that number from a static counter under a lock and
 * hands it to the full constructor. System.Text.Json uses the full constructor, which keeps
 * whatever number it is given.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface
{

    [DataContract]
    public class SystemLogEntry
    {
        /// <summary>
        /// Shared by all instances. It is read and incremented only inside GetNewNumber while
        /// s_locker is held.
        /// </summary>
        private static uint s_counter = 0;
        private static object s_locker = new object();
        private uint m_entryNumber;
        private DateTime m_dateTime;
        private LogEntryType m_loggingType;
        private string m_systemName;
        private string m_systemType;
        private string m_type;
        private string m_name;
        private string m_value;

        public SystemLogEntry(DateTime loggingDateTime, LogEntryType loggingType, string systemName, string systemType, string type, string name, string value)
            : this(GetNewNumber(), loggingDateTime, loggingType, systemName, systemType, type, name, value)
        { }

        [JsonConstructorAttribute]
        public SystemLogEntry(uint entryNumber, DateTime loggingDateTime, LogEntryType loggingType, string systemName, string systemType, string type, string name, string value)
        {
            m_entryNumber = entryNumber;
            m_dateTime = loggingDateTime;
            m_loggingType = loggingType;
            m_systemName = systemName;
            m_systemType = systemType;
            m_type = type;
            m_name = name;
            // A null value is stored as an empty string, so Value is non-null after construction.
            // The other strings may stay null.
            m_value = value ?? string.Empty;
        }


        /// <summary>
        /// This property has no DataMember attribute, so the data contract leaves the number out.
        /// System.Text.Json ignores those attributes and still sees it as a public property.
        /// </summary>
        public uint EntryNumber {
            get { return m_entryNumber; }
            set { m_entryNumber = value; }
        }

        [DataMember]
        public DateTime LoggingDateTime {
            get { return m_dateTime; }
            set { m_dateTime = value; }
        }

        [DataMember]
        public LogEntryType LoggingType {
            get { return m_loggingType; }
            set { m_loggingType = value; }
        }

        [DataMember]
        public string SystemType {
            get { return m_systemType; }
            set { m_systemType = value; }
        }

        [DataMember]
        public string SystemName {
            get { return m_systemName; }
            set { m_systemName = value; }
        }

        [DataMember]
        public string Type {
            get { return m_type; }
            set { m_type = value; }
        }

        [DataMember]
        public string Name {
            get { return m_name; }
            set { m_name = value; }
        }

        [DataMember]
        public string Value {
            get { return m_value; }
            set { m_value = value; }
        }

        /// <summary>
        /// Pre-increments inside the lock so concurrent callers get distinct numbers: the first
        /// entry gets 1, the next gets 2. Numbers passed straight to the full constructor do not
        /// advance the counter.
        /// </summary>
        private static uint GetNewNumber()
        {
            uint result;
            lock (s_locker)
            {
                result = ++s_counter;
            }

            return result;
        }
    }


}
