/*
 * Declares a discovery source raising appear and lost events for WS devices and Praesensa systems,
 * with Initialize and Shutdown around its run.
 */
using System;

namespace Ixdalin.System2SystemAdapter.S2SInterfaces
{
    public interface ISystemDiscovery
    {
        event EventHandler<WSDiscoveredDeviceEventArgs> WSDeviceDiscovered;
        event EventHandler<LostDeviceEventArgs> WSDeviceLost;

        event EventHandler<PraesensaDiscoverdEventArgs> PraesensaDiscovered;
        event EventHandler<LostDeviceEventArgs> PraesensaLost;

        //Initializes the discovery mechanism
        bool Initialize();
        void Shutdown();
    }
}
