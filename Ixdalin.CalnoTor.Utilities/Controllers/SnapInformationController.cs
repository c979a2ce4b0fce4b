namespace Ixdalin.CalnoTor.Utilities.Controllers
{
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using Microsoft.Extensions.Logging;
    using Microsoft.AspNetCore.Mvc;
    using Ixdalin.CalnoTor.Utilities.Json;
    using System;

    /// <summary>
    /// Provides information suitable to be downloaded via the diagnostics web API.
    /// </summary>
    public abstract class SnapInformationController : ControllerBase
    {
        /// <summary>
        /// Scope and validity used for the package manager token in GetSnapInformation.
        /// </summary>
        protected const string PACKAGE_MANAGER_AUTHORIZATION_SCOPE = "packagemanager.all.r";
        protected const int PACKAGE_MANAGER_TOKEN_VALIDITY = 1;

        /// <summary>
        /// Provides the <code>ILogging</code> object to be used for diagnostics logging.
        /// </summary>
        protected abstract ILogging? Logger { get; }

        /// <summary>
        /// Derived controllers indicate if they allow the retrieval of the snap information.
        /// </summary>
        protected abstract bool SnapInformationAllowed { get; }

        /// <summary>
        /// Derived controllers provide the name of the application snap in order to allow creation
        /// of authorization tokens.
        /// </summary>
        protected abstract string? ApplicationServiceName { get; }

        /// <summary>
        /// Passed to AuthorizationServiceProxy when requesting tokens. May be null.
        /// </summary>
        protected abstract string? SnapSystemDataDirectory { get; }

        /// <summary>
        /// Gets the snap information.
        /// </summary>
        /// <param name="snapName">The snap name</param>
        /// <returns>The snap information or <code>null</code> if the query is not allowed or the requested snap is not installed</returns>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("snaps/{snapName}")]
        public Package? GetSnapInformation(string snapName)
        {
            // When the query is not allowed, null is returned with no status code. An unknown snap
            // gets a 404 instead.
            Package? result = null;
            if (SnapInformationAllowed)
            {
                // snapName is logged exactly as taken from the route.
                Logger?.LogDebug("GetSnapInformation({0})", snapName);

                Stopwatch stopwatch = Stopwatch.StartNew();
                // This proxy gets a null logger, so only the package manager proxy logs.
                PlatformProxies.AuthorizationServiceProxy authorizationServiceProxy = new PlatformProxies.AuthorizationServiceProxy(null, SnapSystemDataDirectory);
                AuthorizationToken? authorizationToken = authorizationServiceProxy.GetAuthorizationToken(ApplicationServiceName, PACKAGE_MANAGER_TOKEN_VALIDITY, new string[] { PACKAGE_MANAGER_AUTHORIZATION_SCOPE });
                Uri diagnosticsWebUri = new Uri("https://localhost/");
                PlatformProxies.PackageManagerServiceProxy packageManagerServiceProxy = new PlatformProxies.PackageManagerServiceProxy(Logger, diagnosticsWebUri, authorizationToken);
                result = packageManagerServiceProxy.GetPackageInformation(snapName);
                // A null result from the package manager is reported as 404, i.e. the snap is
                // treated as not installed.
                if (result == null)
                {
                    Response.StatusCode = 404;
                }

                // Calls over 10,000 ms (10 s) are logged as a warning. If an exception is thrown,
                // the timing is never logged.
                stopwatch.Stop();
                if (stopwatch.ElapsedMilliseconds > 10_000)
                {
                    Logger?.LogWarning("GetSnapInformation({0}) took {1} ms", snapName, stopwatch.ElapsedMilliseconds);
                }
            }

            return result;
        }
    }
}
