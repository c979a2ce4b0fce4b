/*
 * Argument types for the client's events. Each derives from a base holding a device name and a
 * connect name, which the client fills with its device name and host. Each subtype adds the values
 * of one notification, and all of them are fixed at construction and exposed read-only.
 */
using System;
using System.Collections.Generic;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDevicePraesensa
{
    public class PraesensaEventArgs : EventArgs
    {
        private readonly string m_deviceName;
        private readonly string m_connectName;

        public string DeviceName { get { return m_deviceName; } }
        public string ConnectName { get { return m_connectName; } }

        /// <summary>
        /// Protected, so only the derived argument types can build it. Names are stored as given,
        /// including null.
        /// </summary>
        protected PraesensaEventArgs(string deviceName, string connectName)
        {
            m_deviceName = deviceName;
            m_connectName = connectName;
        }
    }

    /// <summary>
    /// The client raises this with true after a fully successful connect attempt and with false
    /// when the connection breaks.
    /// </summary>
    public class ConnectionStateChanged : PraesensaEventArgs
    {
        private readonly bool m_bConnected;

        public bool Connected { get { return m_bConnected; } }
        public ConnectionStateChanged(string deviceName, string connectName, bool connected) : base(deviceName, connectName)
        {
            m_bConnected = connected;
        }
    }

    public class CallEndedEventArgs : PraesensaEventArgs
    {
        private readonly uint m_callId;

        public uint CallId { get { return m_callId; } }
        /// <summary>
        /// The call id as the system reported it for an ended or aborted call, comparable with the
        /// id CreateCall returned.
        /// </summary>
        public CallEndedEventArgs(string deviceName, string connectName, uint callId) : base(deviceName, connectName)
        {
            m_callId = callId;
        }
    }

    public class VirtualInputContactChangedEventArgs : PraesensaEventArgs
    {
        private readonly string m_contactName;
        private readonly bool m_bActivated;

        public string VirtualInputContactName { get { return m_contactName; } }
        public bool Activated { get { return m_bActivated; } }
        /// <summary>
        /// The client supplies the contact name already translated to internal form. Activated is
        /// true only when the contact went active.
        /// </summary>
        public VirtualInputContactChangedEventArgs(string deviceName, string connectName, string contactNanme, bool bActivated) : base(deviceName, connectName)
        {
            m_contactName = contactNanme;   
            m_bActivated = bActivated;
        }
    }

    public class AlarmStateChangedEventArgs : PraesensaEventArgs
    {
        /// <summary>
        /// Shared by evac and fault events. Which alarm it concerns follows from the event it
        /// arrives on, not from this object.
        /// </summary>
        private readonly PraesensaClient.EvacAndFaultState m_state;

        public PraesensaClient.EvacAndFaultState State { get { return m_state; } }
        public AlarmStateChangedEventArgs(string deviceName, string connectName, PraesensaClient.EvacAndFaultState state) : base(deviceName, connectName)
        {
            m_state = state;
        }
    }

    public class BgmVolumeChangedEventArgs : PraesensaEventArgs
    {
        private readonly string m_zoneName;
        private readonly int m_volume;

        public string ZoneName { get { return m_zoneName; } }
        public int Volume { get { return m_volume; } }
        public BgmVolumeChangedEventArgs(string deviceName, string connectName, string zone, int volume) : base(deviceName, connectName)
        {
            m_zoneName = zone;
            m_volume = volume;
        }
    }

    public class BgmRoutingChangedEventArgs : PraesensaEventArgs
    {
        private readonly bool m_bAdded;
        private readonly string m_channel;
        /// <summary>
        /// The routing list is stored by reference, so this object and the code that built it hold
        /// the same list.
        /// </summary>
        private readonly IList<string> m_routing;

        public bool Added { get { return m_bAdded;} }
        public string Channel { get { return m_channel;}}
        public IList<string> Routing { get { return m_routing;} }
        public BgmRoutingChangedEventArgs(string deviceName, string connectName, bool bAdded, string channel, IList<string> routing) : base(deviceName, connectName)
        {
            m_bAdded = bAdded;
            m_channel = channel;
            m_routing = routing;
        }
    }

    public class ResourceStateChangedEventArgs : PraesensaEventArgs
    {
        private readonly bool m_bInUse;
        /// <summary>
        /// The priority from the resource notification, unchanged.
        /// </summary>
        private readonly uint m_priority;
        private readonly IList<string> m_routing;

        public bool InUse {  get { return m_bInUse; } }
        public uint Priority { get { return m_priority; } }
        public IList<string> Routing { get { return m_routing; }}
        public ResourceStateChangedEventArgs(string deviceName, string connectName, bool inUse, uint priority, IList<string> routing) : base(deviceName, connectName)
        {
            m_bInUse = inUse;
            m_priority = priority;
            m_routing = routing;
        }
    }
}
