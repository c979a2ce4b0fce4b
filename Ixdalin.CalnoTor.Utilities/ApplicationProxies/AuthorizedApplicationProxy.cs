namespace Ixdalin.CalnoTor.Utilities.ApplicationProxies
{
    using System;
    using Ixdalin.CalnoTor.Utilities.Json;
    using Ixdalin.CalnoTor.Utilities.WebInterfaces;

    /// <summary>
    /// Provides access to the web API of the HTML5 part of the EcosystemApp to retrieve application related settings
    /// and status information.
    /// </summary>
    /// <typeparam name="TConfigResult">The enum type to use for the processing status result</typeparam>
    public abstract class AuthorizedApplicationProxy<TConfigResult> : BaseApplicationProxy<TConfigResult>, IAuthorizedApplicationConfiguration
        where TConfigResult : Enum
    {
        protected AuthorizedApplicationProxy(ILogging? logger, Uri baseUrl, string wcfBase, string events)
            : base(logger, baseUrl, wcfBase, events)
        {
        }

        /// <summary>
        /// Returns null unless both the download and the deserialization report the OK result.
        /// Callers cannot tell which of the two steps failed.
        /// </summary>
        public Authorizations? GetAuthorizations()
        {
            Authorizations? authorizations = null;

            string response;
            TConfigResult configurationResult;

            response = DownloadString(nameof(GetAuthorizations), out configurationResult);
            if (GetConfigurationResultOk().Equals(configurationResult))
            {
                DeserializeResponse(response, out configurationResult, out authorizations);
                // DeserializeResponse overwrites configurationResult, so the OK check runs again.
                // A deserialized value is kept only when this second result is also OK.
                if (!GetConfigurationResultOk().Equals(configurationResult))
                {
                    authorizations = null;
                }
            }

            return authorizations;
        }
    }
}
