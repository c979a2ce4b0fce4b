namespace Ixdalin.DeviceDiscovery.Mdns
{
    /// <summary>
    /// A service instance that said goodbye over mDNS or whose records expired.
    /// </summary>
    public class MdnsDeviceLostEventArgs : EventArgs
    {
        private readonly string m_identification;

        /// <summary>The UniqueId (and DisplayName) the instance was found with.</summary>
        public string Identification { get { return m_identification; } }

        /// <summary>
        /// The identification is stored as given; a null passes through unchanged, unlike the ONVIF
        /// discovered arguments.
        /// </summary>
        public MdnsDeviceLostEventArgs(string identification)
        {
            m_identification = identification;
        }
    }
}
