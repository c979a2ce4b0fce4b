namespace Ixdalin.CalnoTor.Utilities.ApplicationProxies
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using Ixdalin.CalnoTor.Utilities.Json;
    using Ixdalin.CalnoTor.Utilities.WebInterfaces;

    /// <summary>
    /// Provides access to the web API of a licensed application: its licenses and the capability exchange with the license server.
    /// </summary>
    /// <typeparam name="TConfigResult">The enum type to use for the processing status result</typeparam>
    /// <typeparam name="TLicense">The type that describes a license</typeparam>
    public abstract class LicensedApplicationProxy<TConfigResult, TLicense> : AuthorizedApplicationProxy<TConfigResult>,
        ILicensedApplicationConfiguration<TLicense>, ILicensedApplicationCommunication<TLicense>
        where TConfigResult : Enum
    {
        protected LicensedApplicationProxy(ILogging? logger, Uri baseUrl, string wcfBase, string events)
            : base(logger, baseUrl, wcfBase, events)
        {
        }

        public event EventHandler<EventArgs>? LicensesChanged;

        /// <summary>
        /// The method name is the endpoint path, so renaming the method changes the URL.
        /// </summary>
        public IList<TLicense>? GetLicenses()
        {
            return Download<IList<TLicense>>(nameof(GetLicenses));
        }

        public byte[]? GetEmptyCapability()
        {
            return Download<byte[]>(nameof(GetEmptyCapability));
        }

        public byte[]? GenerateCapability(GenerateCapabilityData generateData)
        {
            return Upload<byte[]>(nameof(GenerateCapability), HttpMethod.Put, SerializeRequest(generateData));
        }

        /// <summary>
        /// Returns false both when the server answers false and when the request or parsing fails.
        /// </summary>
        public bool ProcessCapability(byte[] capabilityResponse)
        {
            return Upload<bool>(nameof(ProcessCapability), HttpMethod.Post, SerializeRequest(capabilityResponse));
        }

        /// <summary>
        /// Raises <see cref="LicensesChanged"/>; called by the derived proxy on the licenses changed event of the application.
        /// </summary>
        protected void NotifyLicensesChanged()
        {
            LicensesChanged?.Invoke(this, EventArgs.Empty);
        }

        private T? Download<T>(string wcfMethod)
        {
            string response = DownloadString(wcfMethod, out TConfigResult configurationResult);
            return Parse<T>(response, configurationResult);
        }

        private T? Upload<T>(string wcfMethod, HttpMethod httpMethod, string data)
        {
            string response = UploadString(wcfMethod, httpMethod, data, out TConfigResult configurationResult);
            return Parse<T>(response, configurationResult);
        }

        /// <summary>
        /// Returns default(T) when the request failed or the body could not be parsed. The status
        /// is not passed on, so callers see only null or default.
        /// </summary>
        private T? Parse<T>(string response, TConfigResult configurationResult)
        {
            T? result = default(T);
            if (GetConfigurationResultOk().Equals(configurationResult))
            {
                DeserializeResponse(response, out configurationResult, out result);
                if (!GetConfigurationResultOk().Equals(configurationResult))
                {
                    result = default(T);
                }
            }

            return result;
        }
    }
}
