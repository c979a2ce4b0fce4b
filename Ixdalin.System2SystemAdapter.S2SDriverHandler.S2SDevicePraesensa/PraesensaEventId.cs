/*
 * Pairs a device name, passed to the S2SStopActionProperties base, with an unsigned event
 * identifier that cannot change after construction.
 */
using Ixdalin.System2SystemAdapter.S2SInterfaces;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDevicePraesensa
{
    class PraesensaEventId : S2SStopActionProperties
    {
        private readonly uint m_eventId;        

        //Property.        
        public uint EventId => m_eventId;

        public PraesensaEventId(string deviceName, uint eventId) : base(deviceName)
        {
            m_eventId = eventId;
        }
    }
}
