/*
 * Event argument types raised by BrivaviaClient. Each derives from BrivaviaEventArgs, which holds
 * the device name and a connect name; BrivaviaClient fills the latter with the host or IP from its
 * connection properties. Every field is set once in a constructor and only read through
 * properties, and list arguments are kept as the instances passed in.
 */
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using System;
using System.Collections.Generic;
using static Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceBrivavia.BrivaviaClient;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceBrivavia
{
    public class BrivaviaEventArgs : EventArgs
    {
        private readonly string m_deviceName;
        private readonly string m_connectName;

        public string DeviceName => m_deviceName;

        public string ConnectName => m_connectName;

        /// <summary>
        /// Protected, so only derived argument types can be created; neither name is checked for
        /// null.
        /// </summary>
        protected BrivaviaEventArgs(string deviceName, string connectName)
        {
            m_deviceName = deviceName;
            m_connectName = connectName;
        }
    }

    /// <summary>
    /// Connected is true after a completed connect sequence and false after a broken connection.
    /// </summary>
    public class ConnectionStateChanged: BrivaviaEventArgs
    {
        private readonly bool m_bConnected;

        public bool Connected => m_bConnected;

        public ConnectionStateChanged(string deviceName, string connectName, bool connected) 
            : base(deviceName, connectName)
        {
            m_bConnected = connected;
        }
    }

    /// <summary>
    /// Carries the library's call id for a call that ended or was aborted; both states produce this
    /// same event.
    /// </summary>
    public class CallEndedEventArgs : BrivaviaEventArgs
    {
        private readonly uint m_callId;

        public uint CallId => m_callId;

        public CallEndedEventArgs(string deviceName, string connectName, uint callId)
            : base(deviceName, connectName)
        {
            m_callId = callId;
        }
    }

    /// <summary>
    /// One instance per contact; Activated is true only when the library reported the active state.
    /// </summary>
    public class VirtualInputContactChangedEventArgs : BrivaviaEventArgs
    {
        private readonly string m_contactName;
        private readonly bool m_bActivated;

        public string VirtualInputContactName => m_contactName;

        public bool Activated => m_bActivated;

        public VirtualInputContactChangedEventArgs(string deviceName, string connectName, string contactNanme, bool bActivated )
            : base(deviceName, connectName)
        {
            m_contactName = contactNanme;
            m_bActivated = bActivated;
        }
    }

    /// <summary>
    /// The state is already reduced to EvacAndFaultState; whether it concerns evac or fault follows
    /// from which event raised it.
    /// </summary>
    public class AlarmStateChangedEventArgs : BrivaviaEventArgs
    {
        private readonly EvacAndFaultState m_state;

        public EvacAndFaultState State => m_state;

        public AlarmStateChangedEventArgs(string deviceName, string connectName, EvacAndFaultState state)
            : base(deviceName, connectName)
        {
            m_state = state;
        }
    }

    /// <summary>
    /// ZoneName is the translated routing name from the volume notification; Volume is passed
    /// through without range checks.
    /// </summary>
    public class BgmVolumeChangedEventArgs : BrivaviaEventArgs
    {
        private readonly string m_zoneName;
        private readonly int m_volume;

        public string ZoneName => m_zoneName;

        public int Volume => m_volume;

        public BgmVolumeChangedEventArgs(string deviceName, string connectName, string zone, int volume)
            : base(deviceName, connectName)
        {
            m_zoneName = zone;
            m_volume = volume;
        }
    }

    /// <summary>
    /// Added is the library's flag as given; Channel and Routing hold the translated channel and
    /// zone names, and Routing is the list instance passed in.
    /// </summary>
    public class BgmRoutingChangedEventArgs : BrivaviaEventArgs
    {
        private readonly bool m_bAdded;
        private readonly string m_channel;
        private readonly IList<string> m_routing;

        public bool Added => m_bAdded;

        public string Channel => m_channel;

        public IList<string> Routing => m_routing;

        public BgmRoutingChangedEventArgs(string deviceName, string connectName, bool bAdded, string channel, IList<string> routing)
            : base(deviceName, connectName)
        {
            m_bAdded = bAdded;
            m_channel = channel;
            m_routing = routing;
        }
    }

    /// <summary>
    /// InUse is true only for the in-use resource state; Priority and the translated resource list
    /// come straight from the notification.
    /// </summary>
    public class ResourceStateChangedEventArgs : BrivaviaEventArgs
    {
        private readonly bool m_bInUse;
        private readonly uint m_priority;
        private readonly IList<string> m_routing;

        public bool InUse => m_bInUse;

        public uint Priority => m_priority;

        public IList<string> Routing => m_routing;

        public ResourceStateChangedEventArgs(string deviceName, string connectName, bool inUse, uint priority, IList<string> routing)
            : base(deviceName, connectName)
        {
            m_bInUse = inUse;
            m_priority = priority;
            m_routing = routing;
        }
    }
}
