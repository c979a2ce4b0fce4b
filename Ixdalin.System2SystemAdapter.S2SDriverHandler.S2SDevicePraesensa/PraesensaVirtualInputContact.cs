/*
 * Pairs a device name, passed to the S2SStopActionProperties base, with a virtual input contact
 * name and a boolean stop value.
 */
using Ixdalin.System2SystemAdapter.S2SInterfaces;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDevicePraesensa
{
    class PraesensaVirtualInputContact : S2SStopActionProperties
    {
        private string m_virtualInputContactName;        
        private bool m_bStopValue;

        //Property
        public string VirtualInputContactName { get => m_virtualInputContactName;}
        public bool StopValue { get => m_bStopValue;}

        public PraesensaVirtualInputContact(string deviceName, string viName, bool stopValue) : base(deviceName)
        {
            // viName is stored as given, so null is kept. Neither field is reassigned after
            // construction, though neither is readonly.
            m_virtualInputContactName = viName;
            m_bStopValue = stopValue;
        }
    }
}
