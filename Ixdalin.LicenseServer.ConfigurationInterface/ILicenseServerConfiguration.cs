/*
 * Service contract for the license server's feature queries and capability exchange;
 * ServerCommunicationProxy implements each operation over HTTP, returning null or -1 when a call
 * fails. It also extends the authorized-application configuration contract.
 */
using Ixdalin.CalnoTor.Utilities.Json;
using Ixdalin.CalnoTor.Utilities.WebInterfaces;
using Ixdalin.LicenseServer.ConfigurationInterface.SystemProperties;
using System.ServiceModel;

namespace Ixdalin.LicenseServer.ConfigurationInterface
{
    [ServiceContract]
    public interface ILicenseServerConfiguration : IAuthorizedApplicationConfiguration
    {
        [OperationContract]
        LicenseFeatures? GetFeatures();

        [OperationContract]
        int CheckFeature(string featureName);

        [OperationContract]
        byte[]? GetEmptyCapability();

        [OperationContract]
        byte[]? GenerateCapability(GenerateCapabilityData generateData);

        [OperationContract]
        int ProcessCapability(byte[] capabilityResponse);
    }
}
