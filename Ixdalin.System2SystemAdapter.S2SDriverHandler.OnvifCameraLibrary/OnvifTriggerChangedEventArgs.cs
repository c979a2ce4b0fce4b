using System;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary
{
    /// <summary>
    /// Onvif trigger changed event arguments.
    /// </summary>
    public class OnvifTriggerChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Readonly fields assigned only in the constructor make each trigger event immutable once
        /// created.
        /// </summary>
        private readonly string m_name;
        private readonly Uri m_connectionUrl;
        private readonly string m_triggerType;
        private readonly string m_triggerName;
        private readonly string m_triggerValue;

        /// <summary>
        /// Gets the adapter name.
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Gets connection url.
        /// </summary>
        public Uri ConnectionUrl
        {
            get { return m_connectionUrl; }
        }

        /// <summary>
        /// Gets trigger type.
        /// </summary>
        public string TriggerType
        {
            get { return m_triggerType; }
        }

        /// <summary>
        /// Gets trigger name.
        /// </summary>
        public string TriggerName
        {
            get { return m_triggerName; }
        }

        /// <summary>
        /// Gets trigger value.
        /// </summary>
        public string TriggerValue
        {
            get { return m_triggerValue; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OnvifTriggerChangedEventArgs"/> class.
        /// </summary>
        /// <param name="name">The adapter name.</param>
        /// <param name="connectionUrl">The connection url.</param>
        /// <param name="triggerType">The trigger type.</param>
        /// <param name="triggerName">The trigger name.</param>
        /// <param name="triggerValue">The trigger value</param>
        public OnvifTriggerChangedEventArgs(string name, Uri connectionUrl, string triggerType, string triggerName, string triggerValue)
        {
            // Nothing is validated, so any argument, including the connection url, may be null and
            // handlers must check before use.
            m_name = name;
            m_connectionUrl = connectionUrl;
            // Type, name and value are kept as the raw strings passed in, with no trimming,
            // parsing or case change.
            m_triggerType = triggerType;
            m_triggerName = triggerName;
            m_triggerValue = triggerValue;
        }
    }
}
