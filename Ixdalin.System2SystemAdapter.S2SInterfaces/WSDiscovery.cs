/*
 * Defines discovery event arguments: a WS-discovered device described by six strings, a lost
 * device named by one string, and a discovered Praesensa system with id, display name and IP
 * address. Both discovered types override Equals and GetHashCode, so two instances with the same
 * field values compare equal and hash alike.
 */
using System;

namespace Ixdalin.System2SystemAdapter.S2SInterfaces
{
    public class WSDiscoveredDeviceEventArgs
    {
        private readonly string m_hostName;
        private readonly string m_uniqueId;
        private readonly string m_address;
        private readonly string m_manufacturer;
        private readonly string m_hardware;
        private readonly string m_mac;

        public string Hostname { get { return m_hostName; } }
        public string UniqueId { get { return m_uniqueId; } }
        public string Address { get { return m_address; } }
        public string Manufacturer { get { return m_manufacturer; } }
        public string Hardware { get { return m_hardware; } }
        public string MACAddress { get { return m_mac; } }

        public WSDiscoveredDeviceEventArgs(string hostName, string uniqueId, string address, string manufacturer, string hardware, string mac)
        {
            m_hostName = hostName;
            m_uniqueId = uniqueId;
            m_address = address;
            m_manufacturer = manufacturer;
            m_hardware = hardware;
            m_mac = mac;
        }

        public override int GetHashCode()
        {
            // XORs the ordinal hashes of all six fields, using 0 for a null field, so a missing
            // value never throws and the hash agrees with Equals.
            return (m_hostName?.GetHashCode(StringComparison.Ordinal) ?? 0) ^
                   (m_uniqueId?.GetHashCode(StringComparison.Ordinal) ?? 0) ^
                   (m_address?.GetHashCode(StringComparison.Ordinal) ?? 0) ^
                   (m_manufacturer?.GetHashCode(StringComparison.Ordinal) ?? 0) ^
                   (m_hardware?.GetHashCode(StringComparison.Ordinal) ?? 0) ^
                   (m_mac?.GetHashCode(StringComparison.Ordinal) ?? 0);
        }

        public override bool Equals(object obj)
        {
            var dde = obj as WSDiscoveredDeviceEventArgs;

            if (null == dde)
            {
                return false;
            }

            // Compares all six fields with string ==, which is ordinal and case-sensitive and
            // treats two nulls as equal.
            return dde.Hostname == Hostname &&
                   dde.UniqueId == UniqueId &&
                   dde.Address == Address &&
                   dde.Manufacturer == Manufacturer &&
                   dde.Hardware == Hardware &&
                   dde.MACAddress == MACAddress;
        }
    }

    /// <summary>
    /// Names a lost device by one identification string; ISystemDiscovery uses this same type for
    /// both WS device and Praesensa loss events.
    /// </summary>
    public class LostDeviceEventArgs : EventArgs
    {
        private string m_id;

        public string Identification { get { return m_id; } }
        public LostDeviceEventArgs(string id)
        {
            m_id = id;
        }
    }

    public class PraesensaDiscoverdEventArgs : EventArgs
    {
        private readonly string m_uniqueId;
        private readonly string m_displayName;
        private readonly string m_ipAddress;

        public string UniqueId { get { return m_uniqueId; } }
        public string DisplayName { get { return m_displayName; } }
        public string IpAddress { get { return m_ipAddress; } }

        public PraesensaDiscoverdEventArgs(string id, string displayName, string ipaddress)
        {
            m_uniqueId = id;
            m_displayName = displayName;
            // A null address becomes String.Empty, so Equals and GetHashCode always see a non-null
            // address.
            m_ipAddress = ipaddress ?? String.Empty;
        }

        public override int GetHashCode()
        {
            // Relies on id and display name being non-null, since only the address is defaulted in
            // the constructor; a null id or name makes this throw NullReferenceException.
            return m_uniqueId.GetHashCode(StringComparison.Ordinal) ^
                   m_displayName.GetHashCode(StringComparison.Ordinal) ^
                   m_ipAddress.GetHashCode(StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            var pde = obj as PraesensaDiscoverdEventArgs;

            if (null == pde)
            {
                return false;
            }

            // Field-by-field ordinal comparison, so ids or names that differ only in letter case
            // count as different systems.
            return pde.DisplayName == DisplayName &&
                   pde.UniqueId == UniqueId &&
                   pde.IpAddress == IpAddress;
        }
    }
}
