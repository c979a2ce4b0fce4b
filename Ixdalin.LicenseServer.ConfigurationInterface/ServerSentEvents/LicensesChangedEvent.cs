/*
 * Typed server-sent event for license changes. The parameterless constructor builds one with type
 * LicensesChanged and no data, and the copying constructor accepts an existing event only when its
 * type matches, otherwise throwing ArgumentException.
 */
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
using System;
using System.Globalization;

namespace Ixdalin.LicenseServer.ConfigurationInterface.ServerSentEvents
{
    public class LicensesChangedEvent : ServerSentEvent
    {
        public LicensesChangedEvent()
            : base((int)ServerEventType.LicensesChanged, null)
        { }

        public LicensesChangedEvent(ServerSentEvent sse)
            : base(sse?.type, sse.data)
        {
            if (sse == null || sse.type != (int)ServerEventType.LicensesChanged)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
            }
        }
    }
}
