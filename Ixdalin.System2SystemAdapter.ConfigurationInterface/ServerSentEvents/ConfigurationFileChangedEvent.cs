using System;
using System.Globalization;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    /// <summary>
    /// Server Sent Event that is sent when the configuration file was changed externally (e.g. by an calnoTor operation package).
    /// </summary>
    public class ConfigurationFileChangedEvent : ServerSentEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationFileChangedEvent"/> class.
        /// </summary>
        public ConfigurationFileChangedEvent()
            : base((int)SseEventTypeEnum.SseConfigurationFileChanged, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationFileChangedEvent"/> class based on a <see cref="ServerSentEvent"/>.
        /// </summary>
        /// <param name="sse">A <see cref="ServerSentEvent"/>.</param>
        public ConfigurationFileChangedEvent(ServerSentEvent sse)
            : base(type: sse?.type, sse.data)
        {
            // sse.data is passed through unconverted. Locally created instances carry null data,
            // so receivers should not rely on any payload.
            if (sse?.type != (int)SseEventTypeEnum.SseConfigurationFileChanged)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
            }
        }
    }
}
