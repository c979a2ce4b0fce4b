namespace Ixdalin.DeviceDiscovery.Mdns
{
    /// <summary>
    /// A service instance found over mDNS (DNS-SD).
    /// </summary>
    public class MdnsDeviceDiscoveredEventArgs : EventArgs
    {
        private readonly string m_uniqueId;
        private readonly string m_displayName;
        private readonly string m_ipAddress;

        /// <summary>The instance name (the first label of the instance's DNS name); the device is lost under the same name.</summary>
        public string UniqueId { get { return m_uniqueId; } }

        /// <summary>The instance name as shown to the user.</summary>
        public string DisplayName { get { return m_displayName; } }

        /// <summary>The address of the instance's host (its A record, else the sender of the answer).</summary>
        public string IpAddress { get { return m_ipAddress; } }

        /// <summary>
        /// Null values are stored as empty strings. As a result, the properties are never null, and
        /// arguments built from null and from "" compare equal.
        /// </summary>
        public MdnsDeviceDiscoveredEventArgs(string uniqueId, string displayName, string ipAddress)
        {
            m_uniqueId = uniqueId ?? string.Empty;
            m_displayName = displayName ?? string.Empty;
            m_ipAddress = ipAddress ?? string.Empty;
        }

        /// <summary>
        /// Two instances are equal only when all three fields match. The same UniqueId with a new
        /// address or display name is a different value.
        /// </summary>
        public override bool Equals(object? obj)
        {
            var other = obj as MdnsDeviceDiscoveredEventArgs;
            return other != null &&
                   other.UniqueId == UniqueId &&
                   other.DisplayName == DisplayName &&
                   other.IpAddress == IpAddress;
        }

        /// <summary>
        /// The hash covers the same three fields as Equals so that the two stay consistent.
        /// HashCode.Combine varies between processes, so the hash must not be stored.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(m_uniqueId, m_displayName, m_ipAddress);
        }
    }
}
