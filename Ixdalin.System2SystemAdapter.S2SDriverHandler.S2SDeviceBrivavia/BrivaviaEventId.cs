/*
 * Carries a read-only event id, fixed at construction, for a stop action on the named device.
 */
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.System2SystemAdapter.S2SInterfaces;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceBrivavia
{
    internal class BrivaviaEventId : S2SStopActionProperties
    {
        private readonly uint m_eventId;

        public  uint EventId => m_eventId;

        public BrivaviaEventId(string deviceName, uint eventId)
            : base(deviceName)
        {
            m_eventId = eventId;
        }
    }
}
