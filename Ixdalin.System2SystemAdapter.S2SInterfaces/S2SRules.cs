/*
 * Models a rule as an id, a name, action tuples, action names and a list of AND groups. Each group
 * holds condition events, trigger events, a trigger time, and optional time-of-day and calendar
 * limits. S2SEvent turns a RelationalOperator into a symbol from a fixed table and renders topic,
 * symbol and value as text. S2STime keeps an hour and minute and compares values only by minute of
 * the day. The group's window and calendar setters only ever narrow what is stored: a later start,
 * an earlier end, or the intersection of lists. EventNumbers and AndsWithTriggers summarize the
 * groups by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace Ixdalin.System2SystemAdapter.S2SInterfaces
{
    public class S2SRule
    {
        private int m_id;
        private string m_name;
        private List<S2SAndList> m_andedEvents;
        private List<Tuple<string, string>> m_actions;
        private List<string> m_actionNames;

        public int Id { get { return m_id; } }
        public string Name { get { return m_name; } }
        public List<Tuple<string, string>> Actions { get { return m_actions; } }
        public List<string> ActionNames { get { return m_actionNames; } }
        public List<S2SAndList> AndedEvents { get { return m_andedEvents; } }

        /// <summary>
        /// One count per AND group, in group order: groups with 2, 0 and 3 events give [2, 0, 3]. A
        /// null group list passed to the constructor makes this getter throw.
        /// </summary>
        public List<int> EventNumbers
        {
            get
            {
                var ret = new List<int>();

                foreach (var a in m_andedEvents)
                {
                    ret.Add(a.Events.Count);
                }

                return ret;
            }
        }

        /// <summary>
        /// Returns the 1-based positions of groups with at least one trigger: if only the first and
        /// third of three groups have triggers, the result is [1, 3].
        /// </summary>
        public List<int> AndsWithTriggers
        {
            get
            {
                var ret = new List<int>();

                // Counting starts at 1, so each position is its list index plus one.
                int i = 1;
                foreach (var a in m_andedEvents)
                {
                    if (a.Triggers.Count > 0)
                    {
                        ret.Add(i);
                    }

                    ++i;
                }

                return ret;
            }
        }

        /// <summary>
        /// Stores the given lists without copying, so the rule and the caller share them and later
        /// changes on either side show in both.
        /// </summary>
        public S2SRule(int id, string name, List<Tuple<string, string>> actions,
                       List<S2SAndList> events, List<string> actionNames)
        {
            m_id = id;
            m_name = name;
            m_actions = actions;
            m_andedEvents = events;
            m_actionNames = actionNames;
        }

        /// <summary>
        /// One condition: a topic, a value text and an operator symbol chosen when the event is
        /// built.
        /// </summary>
        public class S2SEvent
        {
            private string m_topic;
            private string m_relation;
            private string m_value;

            public string Topic { get { return m_topic; } }
            public string Value { get { return m_value; } }
            public string Relation { get { return m_relation; } }

            public S2SEvent(string topic, string value, RelationalOperator relOper)
            {
                m_topic = topic;
                m_value = value;
                // Error and Undefined have no entry in the table, so passing either makes the
                // dictionary indexer throw KeyNotFoundException.
                m_relation = m_operators[relOper];
            }

            public override string ToString()
            {
                // Example: topic a/b, Equal and value 5 give "T: a/b == 5"; the invariant culture
                // keeps the text the same on every machine.
                return String.Format(CultureInfo.InvariantCulture, "T: {0} {1} {2}", m_topic, m_relation, m_value);
            }

            /// <summary>
            /// None and Trigger map to the same "==" as Equal, so their events render as equality
            /// tests.
            /// </summary>
            private static Dictionary<RelationalOperator, string> m_operators = new()
            {
                [RelationalOperator.None]                = "==",
                [RelationalOperator.Trigger]             = "==",
                [RelationalOperator.Equal]               = "==",
                [RelationalOperator.NotEqual]            = "!=",
                [RelationalOperator.GreaterThan]         = ">",
                [RelationalOperator.GreaterThanOrEqual]  = ">=",
                [RelationalOperator.LessThan]            = "<",
                [RelationalOperator.LessThanOrEqual]     = "<="
            };
        }

        /// <summary>
        /// One AND group of a rule: condition events, trigger events, a trigger time, and a time
        /// window and calendar lists that the setters only narrow.
        /// </summary>
        public class S2SAndList
        {
            /// <summary>
            /// A time of day as hour and minute; equality, hashing and ordering all go through
            /// MinuteOfTheDay.
            /// </summary>
            public class S2STime : IComparable
            {
                private int m_hour;
                private int m_minute;

                public int Hour { get { return m_hour; } }
                public int Minute { get { return m_minute; } }
                /// <summary>
                /// Example: 13:45 gives 13 * 60 + 45 = 825.
                /// </summary>
                public int MinuteOfTheDay { get { return (m_hour * 60) + m_minute; } }

                /// <summary>
                /// Stores the values with no range check, so (25, 70) is kept and compares as 25 *
                /// 60 + 70 = 1570.
                /// </summary>
                public S2STime(int hr, int min)
                {
                    m_hour = hr;
                    m_minute = min;
                }

                public S2STime(int minuteOfTheDay)
                {
                    // Wraps to one day first: 1500 % 1440 = 60 gives 01:00. A negative input stays
                    // negative after %, so -30 gives hour 0 and minute -30.
                    minuteOfTheDay %= (60 * 24);
                    m_hour = minuteOfTheDay / 60;
                    m_minute = minuteOfTheDay - (m_hour * 60);
                }

                /// <summary>
                /// Equal when both are S2STime with the same minute of the day, so (1, 0) and (0,
                /// 60) compare equal.
                /// </summary>
                public override bool Equals(object obj)
                {
                    bool ret = false;

                    var s2sTime = obj as S2STime;
                    if (null != s2sTime)
                    {
                        ret = this.MinuteOfTheDay == s2sTime.MinuteOfTheDay;
                    }

                    return ret;
                }

                public override int GetHashCode()
                {
                    // Uses the minute count as the hash, so values that Equals calls equal always
                    // hash alike.
                    return this.MinuteOfTheDay;
                }

                /// <summary>
                /// Two nulls are equal and a null left side differs from any instance; otherwise
                /// Equals decides, returning false for a null right side.
                /// </summary>
                public static bool operator ==(S2STime lhs, S2STime rhs)
                {
                    if (Object.ReferenceEquals(lhs, null))
                    {
                        if (Object.ReferenceEquals(rhs, null))
                        {
                            return true;
                        }  // both null and therefore equals

                        return false; // lhs null, rhs is not null.
                    }

                    return lhs.Equals(rhs);
                }

                public static bool operator !=(S2STime t1, S2STime t2)
                {
                    return !(t1 == t2);
                }

                /// <summary>
                /// The ordering operators throw ArgumentNullException when either side is null,
                /// unlike == and !=.
                /// </summary>
                public static bool operator >(S2STime t1, S2STime t2)
                {
                    if (null == t1) { throw new ArgumentNullException("t1"); }
                    if (null == t2) { throw new ArgumentNullException("t2"); }

                    return (t1.MinuteOfTheDay > t2.MinuteOfTheDay);
                }

                public static bool operator >=(S2STime t1, S2STime t2)
                {
                    if (null == t1) { throw new ArgumentNullException("t1"); }
                    if (null == t2) { throw new ArgumentNullException("t2"); }

                    return t1 == t2 || (t1.MinuteOfTheDay > t2.MinuteOfTheDay);
                }

                public static bool operator <(S2STime t1, S2STime t2)
                {
                    if (null == t1) { throw new ArgumentNullException("t1"); }
                    if (null == t2) { throw new ArgumentNullException("t2"); }

                    return (t1.MinuteOfTheDay < t2.MinuteOfTheDay);
                }

                public static bool operator <=(S2STime t1, S2STime t2)
                {
                    if (null == t1) { throw new ArgumentNullException("t1"); }
                    if (null == t2) { throw new ArgumentNullException("t2"); }

                    return t1 == t2 || (t1.MinuteOfTheDay < t2.MinuteOfTheDay);
                }

                /// <summary>
                /// Returns -1, 0 or 1 by minute of the day; a null argument sorts before this
                /// value, giving 1, and any other type throws ArgumentException.
                /// </summary>
                public int CompareTo(Object obj)
                {
                    int ret = 0;

                    if (null != obj)
                    {
                        var s2sTime = obj as S2STime;
                        if (null != s2sTime)
                        {
                            if (this < s2sTime)
                            {
                                ret = -1;
                            }
                            else if (this > s2sTime)
                            {
                                ret = 1;
                            }
                        }
                        else
                        {
                            throw new ArgumentException("Object is not an S2STime", "obj");
                        }
                    }
                    else
                    {
                        ret = 1;
                    }

                    return ret;
                }
            }

            /// <summary>
            /// Both lists start empty, so AddEvent, AddTrigger and the rule's counts work on a
            /// freshly built group.
            /// </summary>
            private List<S2SEvent> m_events = new List<S2SEvent>();
            private List<S2SEvent> m_triggers = new List<S2SEvent>();

            /// <summary>
            /// These stay null until first set, and the setters read null as unset and store the
            /// first value outright.
            /// </summary>
            private S2STime m_triggerTime;
            private S2STime m_startTime;
            private S2STime m_endTime;
            private List<int> m_daysInMonth;
            private List<int> m_months;
            private List<int> m_daysInWeek;

            /// <summary>
            /// Events can be replaced wholesale, while Triggers has no setter and changes only
            /// through AddTrigger.
            /// </summary>
            public List<S2SEvent> Events { get { return m_events; } set { m_events = value; } }
            public List<S2SEvent> Triggers { get { return m_triggers; } }
            /// <summary>
            /// Overwritten on each set, unlike the window and calendar setters below, which only
            /// narrow.
            /// </summary>
            public S2STime TriggerTime { get { return m_triggerTime; } set { m_triggerTime = value; } }
            public S2STime StartTime
            {
                get
                {
                    return m_startTime;
                }
                set
                {
                    if (null == value) { throw new ArgumentNullException("StartTime"); }
                    // Keeps the latest start given: setting 08:00 then 07:00 leaves 08:00, so the
                    // window can only shrink.
                    if (null == m_startTime || value > m_startTime) { m_startTime = value; }
                }
            }
            public S2STime EndTime
            {
                get
                {
                    return m_endTime;
                }
                set
                {
                    if (null == value) { throw new ArgumentNullException("EndTime"); }
                    // Keeps the earliest end given: setting 18:00 then 20:00 leaves 18:00.
                    if (null == m_endTime || value < m_endTime) { m_endTime = value; }
                }
            }
            public List<int> DaysInMonth
            {
                get
                {
                    return m_daysInMonth;
                }
                set
                {
                    if (null == value) { throw new ArgumentNullException("DaysInMonth"); }
                    // The first set stores the list itself; later sets keep only values present in
                    // both, so [1, 2, 3] then [2, 3, 4] gives [2, 3]. Intersect also drops
                    // duplicates, and no overlap yields an empty list rather than null.
                    if (null == m_daysInMonth)
                    {
                        m_daysInMonth = value;
                    }
                    else
                    {
                        m_daysInMonth = new List<int>((IEnumerable<int>)value.Intersect(m_daysInMonth));
                    }
                }
            }
            public List<int> Months
            {
                get
                {
                    return m_months;
                }
                set
                {
                    if (null == value) { throw new ArgumentNullException("Months"); }
                    // Same narrowing as DaysInMonth: [1, 6] then [6, 12] leaves [6].
                    if (null == m_months)
                    {
                        m_months = value;
                    }
                    else
                    {
                        m_months = new List<int>((IEnumerable<int>)value.Intersect(m_months));
                    }
                }
            }
            public List<int> DaysInWeek
            {
                get
                {
                    return m_daysInWeek;
                }
                set
                {
                    if (null == value) { throw new ArgumentNullException("DaysInWeek"); }
                    // Same narrowing: successive sets keep only the values found in every list
                    // given.
                    if (null == m_daysInWeek)
                    {
                        m_daysInWeek = value;
                    }
                    else
                    {
                        m_daysInWeek = new List<int>((IEnumerable<int>)value.Intersect(m_daysInWeek));
                    }
                }
            }

            public S2SAndList()
            {
            }

            public void AddEvent(S2SEvent ev)
            {
                m_events.Add(ev);
            }

            public void AddTrigger(S2SEvent ev)
            {
                m_triggers.Add(ev);
            }
        }
    }
}
