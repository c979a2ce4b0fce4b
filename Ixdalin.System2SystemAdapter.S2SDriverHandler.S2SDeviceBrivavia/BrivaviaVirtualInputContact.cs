/*
 * Carries a virtual input contact name and the StopValue flag for a stop action on the named
 * device; both are set once in the constructor and exposed read-only.
 */
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.System2SystemAdapter.S2SInterfaces;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceBrivavia
{
    internal class BrivaviaVirtualInputContact : S2SStopActionProperties
    {
        private string m_virtualInputContactName;
        private bool m_bStopValue;

        public string VirtualInputContactName => m_virtualInputContactName;

        public bool StopValue => m_bStopValue;

        public BrivaviaVirtualInputContact(string deviceName, string viName, bool stopValue)
            : base(deviceName)
        {
            m_virtualInputContactName = viName;
            m_bStopValue = stopValue;
        }
    }
}
