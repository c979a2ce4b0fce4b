using System;
using System.Globalization;


namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties
{

    /// <summary>
    /// Class that represents a time in a day, where the time consist of hours (0..23) and minutes (0..59)
    /// </summary>
    public class EventTime : IComparable, IEquatable<EventTime>
    {
        private static char SPLITTER = ':';
        private int m_hours;
        private int m_minutes;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hours">Hours (0..23)</param>
        /// <param name="minutes">Minutes (0..59)</param>
        public EventTime(int hours, int minutes)
        {
            if (hours < 0 || hours > 23) {
                throw new ArgumentOutOfRangeException("hours", "Hours should be between 0 and 23");
            }

            if (minutes < 0 || minutes > 59) {
                throw new ArgumentOutOfRangeException("minutes", "Minutes should be between 0 and 59");
            }

            m_hours = hours;
            m_minutes = minutes;
        }

        /// <summary>
        /// Hours
        /// </summary>
        public int Hours { get { return m_hours; } }

        /// <summary>
        /// Minutes
        /// </summary>
        public int Minutes { get { return m_minutes; } }


        /// <summary>
        /// Convert a string of format Hours:Minutes into an EventTime
        /// </summary>
        /// <param name="inputString">Input string</param>
        /// <returns>EventTime: the time in a day</returns>

        public static EventTime FromString(string inputString)
        {
            // Returns null instead of throwing in these cases: null or empty input, input not
            // split into exactly two parts by ':' ("12:30:00" has three), non-numeric parts, or
            // out-of-range values.
            EventTime result = null;

            if (!string.IsNullOrEmpty(inputString))
            {
                string[] splitString = inputString.Split(SPLITTER);
                if (splitString.Length == 2)
                {
                    int hours, minutes;
                    // int.TryParse accepts surrounding whitespace and a sign, so " 7: 05" gives
                    // 7:05. The range checks match the constructor's, so the constructor never
                    // throws here.
                    if (int.TryParse(splitString[0], out hours) &&
                        int.TryParse(splitString[1], out minutes) &&
                        hours >= 0 && hours < 24 && minutes >= 0 && minutes < 60)
                    {
                        result = new EventTime(hours, minutes);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Overloaded equality operator
        /// <param name="left">The left operand</param>
        /// <param name="right">The right operand</param>
        /// </summary>
        public static bool operator ==(EventTime left, EventTime right)
        {
            // The casts to object compare references, so null is handled without calling this
            // operator again. Two nulls are equal, and null never equals an instance.
            return ((object)left == null && (object)right == null) ||
                ((object)left != null && (object)right != null &&
                left.Hours == right.Hours && left.Minutes == right.Minutes);
        }

        /// <summary>
        /// Overloaded non-equality operator
        /// </summary>
        /// <param name="left">The left operand</param>
        /// <param name="right">The right operand</param>
        public static bool operator !=(EventTime left, EventTime right)
        {
            return !(left == right);
        }


        /// <summary>
        /// Overloaded lesser than operator
        /// </summary>
        /// <param name="left">The left operand</param>
        /// <param name="right">The right operand</param>
        public static bool operator <(EventTime left, EventTime right)
        {
            // Orders by hours, then minutes. Null sorts before any instance, and two nulls are not
            // less than each other.
            return ((left == null && right != null) || (left != null && right != null &&
                    (left.Hours < right.Hours || (left.Hours == right.Hours && left.Minutes < right.Minutes))));
        }

        /// <summary>
        /// Overloaded lesser or equal to operator
        /// </summary>
        /// <param name="left">The left operand</param>
        /// <param name="right">The right operand</param>
        public static bool operator <=(EventTime left, EventTime right)
        {
            return left == right || left < right;
        }

        /// <summary>
        /// Overloaded greater than operator
        /// </summary>
        /// <param name="left">The left operand</param>
        /// <param name="right">The right operand</param>
        public static bool operator >(EventTime left, EventTime right)
        {
            // Defined as not <=. So null > x is false for any x, and x > null is true for any
            // instance.
            return !(left <= right);
        }

        /// <summary>
        /// Overloaded greater or equal to operator
        /// </summary>
        /// <param name="left">The left operand</param>
        /// <param name="right">The right operand</param>
        public static bool operator >=(EventTime left, EventTime right)
        {
            return left == right || left > right;
        }

        /// <summary>
        /// Compare with another object to see if it is greater than/equal to/lesser than this one
        /// </summary>
        /// <param name="obj">The object to compare to</param>
        public int CompareTo(object obj)
        {
            // A null argument counts as smaller and gives 1. An argument that is not an EventTime
            // throws ArgumentException.
            int result = 0;

            if (obj != null)
            {
                var eventTime = obj as EventTime;

                if (null != eventTime)
                {
                    if (this < eventTime)
                    {
                        result = -1;
                    }
                    else if (this > eventTime)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = 0;
                    }
                }
                else
                {
                    throw new ArgumentException("Object is not an EventTime", "obj");
                }
            }
            else
            {
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare to</param>
        public bool Equals(EventTime other)
        {
            return this == other;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare to</param>
        public override bool Equals(object obj)
        {
            bool result = false;
            // Gives false for null and for any other type.
            var eventTime = obj as EventTime;

            if (null != eventTime)
            {
                result = this.Equals(eventTime);
            }

            return result;
        }

        /// <summary>
        /// Serves as a hash function for an event time.
        /// </summary>
        public override int GetHashCode()
        {
            // Equal times give equal hashes, and the value cannot change because there are no
            // setters. XOR lets different times share a hash: 1:02 and 2:01 both give 3.
            return (Hours.GetHashCode() ^ Minutes.GetHashCode());
        }

        /// <summary>
        /// Convert this instance into a string of format Hours:Minutes
        /// </summary>
        public override string ToString()
        {
            // Minutes are not zero-padded, so 7:05 becomes "7:5". FromString reads that back as
            // 7:05, but the text "07:05" is not reproduced.
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", m_hours, SPLITTER, m_minutes);
        }

    }

}
