/*
 * Holds the parameters of a stop action that adds BGM zones to a channel or removes them, for the
 * device named in the base constructor. The channel name, the AddToStop flag and the zone list are
 * set once, and the zone list is kept as the instance passed in.
 */
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.System2SystemAdapter.S2SInterfaces;
using System.Collections.Generic;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceBrivavia
{
    internal class BrivaviaAddRemoveBgmZones : S2SStopActionProperties
    {
        private string m_bgmChannel;
        private bool m_bAddToStop;
        private IList<string> m_zones;

        public string BgmChannel => m_bgmChannel;

        public bool AddToStop => m_bAddToStop;

        public IList<string> Zones => m_zones;

        public BrivaviaAddRemoveBgmZones(string deviceName, string bgmChannel, IList<string> zones, bool addToStop) : base(deviceName)
        {
            m_bgmChannel = bgmChannel;
            m_bAddToStop = addToStop;
            m_zones = zones;
        }
    }
}
