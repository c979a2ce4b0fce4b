/*
 * Declares a licensing contract with per-system license counts, a flag, a lookup by system type
 * string, and capability byte arrays that are generated or processed, plus a change event.
 */
using System;
using Ixdalin.CalnoTor.Utilities.Json;

namespace Ixdalin.System2SystemAdapter.S2SInterfaces
{
    public interface IS2SLicenses
    {
        event EventHandler<EventArgs> OnLicensesChanged;

        bool IntelligentControlLicensed { get; }
        int BGSeriesPanelLicenses { get; }
        int OnvifLicenses { get; }
        int PraesensaLicenses { get; }
        int BrivaviaLicenses { get; }
        int MqttLicenses { get; }

        void Initialize();
        void Shutdown();

        int GetNumberOfLicenses(string systemType);
        byte[] GetEmptyCapability();
        byte[] GenerateCapability(GenerateCapabilityData generateData);
        bool ProcessCapability(byte[] capabilityResponse);
    }
}
