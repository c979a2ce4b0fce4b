/*
 * Represents the server-sent ping event, identified by type -1 and carrying no data by default.
 */
using System;

namespace Ixdalin.CalnoTor.Utilities.ServerSentEvents
{
    class PingEvent : ServerSentEvent
    {
        /// <summary>
        /// Default constructor that creates a ping event with type -1
        /// </summary>
        public PingEvent()
            : base(-1, null)
        {
        }

        /// <summary>
        /// Converts a generic event into a ping; the base constructor copies type and data first,
        /// then a null event or any type other than -1 throws ArgumentException.
        /// </summary>
        public PingEvent(ServerSentEvent sse)
            : base(sse?.type, sse?.data)
        {
            if (sse == null || sse.type != -1)
            {
                throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse?.type));
            }
        }
    }
}
