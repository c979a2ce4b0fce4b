namespace Ixdalin.DeviceDiscovery.WebServices
{
    /// <summary>
    /// An ONVIF device (NetworkVideoTransmitter) that answered a WS-Discovery Probe or said Hello.
    /// </summary>
    public class OnvifDeviceDiscoveredEventArgs : EventArgs
    {
        private readonly string m_hostname;
        private readonly string m_uniqueId;
        private readonly IReadOnlyList<string> m_addresses;
        private readonly string m_manufacturer;
        private readonly string m_hardware;
        private readonly string m_macAddress;

        /// <summary>The host part of the device's first service address (XAddr).</summary>
        public string Hostname { get { return m_hostname; } }

        /// <summary>The device's endpoint reference address, without a leading "urn:uuid:".</summary>
        public string UniqueId { get { return m_uniqueId; } }

        /// <summary>The device service addresses (XAddrs), e.g. http://192.168.0.10/onvif/device_service.</summary>
        public IReadOnlyList<string> Addresses { get { return m_addresses; } }

        /// <summary>The scope onvif://www.onvif.org/name/..., or empty.</summary>
        public string Manufacturer { get { return m_manufacturer; } }

        /// <summary>The scope onvif://www.onvif.org/hardware/..., or empty.</summary>
        public string Hardware { get { return m_hardware; } }

        /// <summary>The scope onvif://www.onvif.org/MAC/..., or empty.</summary>
        public string MACAddress { get { return m_macAddress; } }

        /// <summary>
        /// Nulls become empty strings or an empty list, so the properties are never null and Equals
        /// needs no null checks.
        /// </summary>
        public OnvifDeviceDiscoveredEventArgs(string hostname, string uniqueId, IReadOnlyList<string> addresses, string manufacturer, string hardware, string macAddress)
        {
            m_hostname = hostname ?? string.Empty;
            m_uniqueId = uniqueId ?? string.Empty;
            m_addresses = addresses ?? new List<string>();
            m_manufacturer = manufacturer ?? string.Empty;
            m_hardware = hardware ?? string.Empty;
            m_macAddress = macAddress ?? string.Empty;
        }

        /// <summary>
        /// Addresses are compared in order. The same addresses in another order count as a change
        /// and raise DeviceDiscovered again.
        /// </summary>
        public override bool Equals(object? obj)
        {
            var other = obj as OnvifDeviceDiscoveredEventArgs;
            return other != null &&
                   other.Hostname == Hostname &&
                   other.UniqueId == UniqueId &&
                   other.Addresses.SequenceEqual(Addresses) &&
                   other.Manufacturer == Manufacturer &&
                   other.Hardware == Hardware &&
                   other.MACAddress == MACAddress;
        }

        /// <summary>
        /// Addresses are left out of the hash. This still agrees with Equals, because equal objects
        /// also have equal other fields.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(m_hostname, m_uniqueId, m_manufacturer, m_hardware, m_macAddress);
        }
    }
}
