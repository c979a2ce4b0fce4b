/*
 * Carries a call id for a stop action on the named device. Unlike the other stop-action types in
 * this document, CallId has a public setter, so the id can be replaced after construction.
 */
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.System2SystemAdapter.S2SInterfaces;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceBrivavia
{
    internal class BrivaviaCall : S2SStopActionProperties
    {
        private uint m_callId;
        public uint CallId
        {
            get => m_callId;
            set { m_callId = value; }
        }

        public BrivaviaCall(string deviceName, uint callId)
            : base(deviceName)
        {
            m_callId = callId;
        }
    }
}
