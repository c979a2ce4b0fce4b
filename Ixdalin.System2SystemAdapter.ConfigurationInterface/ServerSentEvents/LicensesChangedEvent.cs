/*
 * Signals that licenses changed, as a server-sent event of kind LicensesChange that carries no
 * payload of its own.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

using Ixdalin.CalnoTor.Utilities.ServerSentEvents;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    public class LicensesChangedEvent : ServerSentEvent
    {
        public LicensesChangedEvent() : base(
            (int)ServerSentEventType.LicensesChange,
            null)
        {
        }

        /// <summary>
        /// data is passed through untouched from a received event, since nothing here reads it.
        /// </summary>
        public LicensesChangedEvent(ServerSentEvent sse) : base(
            sse?.type,
            sse!.data)
        {
            // Any other event kind is rejected with ArgumentException naming the received type.
            if (sse == null || sse.type != (int)ServerSentEventType.LicensesChange) {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
            }
        }
    }
}
