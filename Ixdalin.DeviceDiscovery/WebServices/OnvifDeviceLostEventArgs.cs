namespace Ixdalin.DeviceDiscovery.WebServices
{
    /// <summary>
    /// An ONVIF device that said Bye or stopped answering the Probes.
    /// </summary>
    public class OnvifDeviceLostEventArgs : EventArgs
    {
        private readonly string m_identification;

        /// <summary>The UniqueId the device was discovered with.</summary>
        public string Identification { get { return m_identification; } }

        /// <summary>
        /// The identification is stored as given; a null passes through unchanged.
        /// </summary>
        public OnvifDeviceLostEventArgs(string identification)
        {
            m_identification = identification;
        }
    }
}
