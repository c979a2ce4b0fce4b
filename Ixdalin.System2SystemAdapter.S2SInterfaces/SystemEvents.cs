/*
 * Defines event argument types for system events, all built on a base holding system type,
 * configured name and connect name. Discovery arguments add a unique id and connection properties;
 * connected arguments add action and trigger descriptions; disconnected arguments add nothing;
 * event-changed arguments add an event type, name and value. Connected and disconnected arguments
 * pass String.Empty as the connect name.
 */
using System;
using System.Collections.Generic;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

namespace Ixdalin.System2SystemAdapter.S2SInterfaces
{
    public class SystemEventArgs : EventArgs
    {
        private readonly string m_type;
        private readonly string m_configuredName;
        private readonly string m_connectName;

        public string SystemType { get { return m_type; } }
        public string SystemConfiguredName { get { return m_configuredName; } }
        public string SystemConnectName { get { return m_connectName; } }

        /// <summary>
        /// Protected, so only the derived argument types set these three read-only values.
        /// </summary>
        protected SystemEventArgs(string type, string configured, string connectName)
        {
            m_type = type;
            m_configuredName = configured;
            m_connectName = connectName;
        }
    }

    public class SystemDiscoveredEventArgs : SystemEventArgs
    {
        private readonly string m_uniqueId;
        private readonly List<SystemProperty> m_connectionProperties;

        public string UniqueId { get { return m_uniqueId; } }
        public List<SystemProperty> ConnectionProperties { get { return m_connectionProperties; } }

        public SystemDiscoveredEventArgs(string type, string uniqueId, string configuredName, string connectName, List<SystemProperty> connectionProps)
            : base(type, configuredName, connectName)
        {
            m_uniqueId = uniqueId;
            // Keeps the caller's property list reference rather than a copy, so handlers and the
            // sender share it.
            m_connectionProperties = connectionProps;
        }
    }

    public class SystemConnectedEventArgs : SystemEventArgs
    {
        private List<TypeDescription> m_actions;
        private List<TypeDescription> m_triggers;

        public List<TypeDescription> Actions { get { return m_actions; } }
        public List<TypeDescription> Triggers { get { return m_triggers; } }

        public SystemConnectedEventArgs(string type, string configuredName, IReadOnlyCollection<TypeDescription> actions, IReadOnlyCollection<TypeDescription> triggers)
            : base(type, configuredName, String.Empty)
        {
            // Copies both collections into new lists, so later changes to the sources do not show
            // here; a null collection makes the List constructor throw ArgumentNullException.
            m_actions = new List<TypeDescription>(actions);
            m_triggers = new List<TypeDescription>(triggers);
        }
    }

    public class SystemDisconnectedEventArgs : SystemEventArgs
    {
        public SystemDisconnectedEventArgs(string type, string configuredName)
            : base(type, configuredName, String.Empty)
        {
        }
    }

    public class EventChangedEventArgs : SystemEventArgs
    {
        private string m_typeName;
        private string m_name;
        private string m_value;

        public string EventType { get { return m_typeName; } }
        public string EventName { get { return m_name; } }
        public string EventValue { get { return m_value; } }

        public EventChangedEventArgs(string systemType, string configuredName, string connectName, string eventTypeName, string eventName, string eventValue)
            : base(systemType, configuredName, connectName)
        {
            m_typeName = eventTypeName;
            m_name = eventName;
            m_value = eventValue;
        }
    }
}
