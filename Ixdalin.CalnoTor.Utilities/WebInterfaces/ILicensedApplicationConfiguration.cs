namespace Ixdalin.CalnoTor.Utilities.WebInterfaces
{
    using System.Collections.Generic;
    using Ixdalin.CalnoTor.Utilities.Json;

    /// <summary>
    /// Web API of an application that is licensed.
    /// </summary>
    /// <typeparam name="TLicense">The type that describes a license</typeparam>
    public interface ILicensedApplicationConfiguration<TLicense>
    {
        /// <summary>
        /// Gets the licenses of the application.
        /// </summary>
        IList<TLicense>? GetLicenses();

        /// <summary>
        /// Gets an empty capability request.
        /// </summary>
        byte[]? GetEmptyCapability();

        /// <summary>
        /// Generates a capability request for the license server.
        /// </summary>
        byte[]? GenerateCapability(GenerateCapabilityData generateData);

        /// <summary>
        /// Processes the capability response of the license server.
        /// </summary>
        bool ProcessCapability(byte[] capabilityResponse);
    }
}
