/*
 * Two records built on S2SStopActionProperties, each carrying a device name. One holds a BGM
 * channel, its zones and an AddToStop flag, and the other holds a call id. Both only store values,
 * and only PraesensaCall's id can be replaced after construction.
 */
using System.Collections.Generic;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDevicePraesensa
{
    using Ixdalin.System2SystemAdapter.S2SInterfaces;

    internal class PraesensaAddRemoveBgmZones : S2SStopActionProperties
    {
        private string m_bgmChannel;
        private bool m_bAddToStop;
        private IList<string> m_zones;

        public string BgmChannel { get { return m_bgmChannel; } }
        public bool AddToStop { get { return m_bAddToStop; } }
        public IList<string> Zones { get { return m_zones; } }

        public PraesensaAddRemoveBgmZones(string deviceName, string bgmChannel, IList<string> zones, bool addToStop) : base(deviceName)
        {
            m_bgmChannel = bgmChannel;
            m_bAddToStop = addToStop;
            m_zones = zones;
        }
    }

    internal class PraesensaCall : S2SStopActionProperties
    {
        private uint m_callId;

        public uint CallId
        {
            get { return m_callId; }
            set { m_callId = value; }
        }
        public PraesensaCall(string deviceName, uint callId): base(deviceName)
        {
            m_callId = callId;
        }
    }
}
