/*
 * Carries the criteria of an activity-log query as a data contract: an optional time range plus
 * optional lists of system types, system names, entry types, log types and names. The constructor
 * does no checks and keeps every list by reference. Any argument may be null, and later changes to
 * a caller's list show up in the filter.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Ixdalin.System2SystemAdapter.ConfigurationInterface
{

    [DataContract]
    public class ActivityLogFilter
    {
        private DateTime? m_startTime;
        private DateTime? m_endTime;
        private List<string> m_systemTypes;
        private List<string> m_systemNames;
        private List<LogEntryType> m_logEntryType;
        private List<SystemTypeProperty> m_logTypes;
        private List<string> m_name;

        /// <summary>
        /// Every argument is taken as given. Nothing is validated, so a start time later than the
        /// end time is stored unchanged.
        /// </summary>
        public ActivityLogFilter(DateTime? startTime, DateTime? endTime, List<string> systemTypes, List<string> systemNames, List<LogEntryType> logEntryTypes, List<SystemTypeProperty> logTypes, List<string> names)
        {
            m_startTime = startTime;
            m_endTime = endTime;

            m_systemTypes = systemTypes;
            m_systemNames = systemNames;
            m_logEntryType = logEntryTypes;
            m_logTypes = logTypes;
            m_name = names;
        }

        /// <summary>
        /// Each DataMember property below is read and written as part of the contract. The list
        /// setters replace the whole reference rather than merging into the old list.
        /// </summary>
        [DataMember]
        public DateTime? StartTime {
            get { return m_startTime; }
            set { m_startTime = value; }
        }

        [DataMember]
        public DateTime? EndTime {
            get { return m_endTime; }
            set { m_endTime = value; }
        }


        [DataMember]
        public List<string> SystemTypes {
            get { return m_systemTypes; }
            set { m_systemTypes = value; }
        }


        [DataMember]
        public List<string> SystemNames {
            get { return m_systemNames; }
            set { m_systemNames = value; }
        }


        [DataMember]
        public List<LogEntryType> LogEntryTypes {
            get { return m_logEntryType; }
            set { m_logEntryType = value; }
        }


        [DataMember]
        public List<SystemTypeProperty> LogTypes {
            get { return m_logTypes; }
            set { m_logTypes = value; }
        }


        [DataMember]
        public List<string> Names {
            get { return m_name; }
            set { m_name = value; }
        }

    }
}
