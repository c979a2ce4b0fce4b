/*
 * Holds the relay name for a stop action alongside a device name that the constructor passes to
 * the S2SStopActionProperties base; the relay name is set once and then only read.
 */
using Ixdalin.System2SystemAdapter.S2SInterfaces;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceOnvifCamera
{
    internal class OnvifRelayOutput : S2SStopActionProperties
    {
        private readonly string m_relayName;

        public string RelayName
        {
            get
            {
                return m_relayName;
            }
        }

        public OnvifRelayOutput(string deviceName, string relayName)
            : base(deviceName)
        {
            // The relay name is stored as given, so RelayName returns exactly the string the
            // caller passed.
            m_relayName = relayName;
        }
    }
}
