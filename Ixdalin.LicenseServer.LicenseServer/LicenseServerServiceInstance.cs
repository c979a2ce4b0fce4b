/*
 * Serves the license server's web endpoints under the "licenseserver/wcf" route and hands each
 * call on to the single native license engine held in Program.FlexeraServer. Each endpoint first
 * checks the caller's WebAuthorizations, whose mapping from token scopes is supplied by
 * ParseAuthorizationScope. A failed check, an absent engine or unusable input gives a neutral
 * result (null or -1) instead of an exception. Reading endpoints pass ViewLicenses and
 * EditLicenses to IsAuthorized, while the capability endpoints pass only EditLicenses. The feature
 * list from GetFeatures is also written into the diagnostics archive.
 */
using Ixdalin.CalnoTor.Utilities.Controllers;
using Ixdalin.CalnoTor.Utilities.Json;
using Ixdalin.CalnoTor.Utilities.WebInterfaces;
using Ixdalin.LicenseServer.ConfigurationInterface;
using Ixdalin.LicenseServer.ConfigurationInterface.ServerSentEvents;
using Ixdalin.LicenseServer.ConfigurationInterface.SystemProperties;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Ixdalin.CalnoTor.Utilities;

namespace Ixdalin.LicenseServer.LicenseServer
{
    [ApiController, Route(SERVICE_ROOT)]
    public class LicenseServerServiceInstance : AuthorizedController<WebAuthorizations>,
        ILicenseServerConfiguration, IAuthorizedApplicationConfiguration
    {    // This class has a dependency to the Microsoft.AspNetCore.App shared framework!

        #region Fields and properties

        /// <summary>
        /// Root route of the service.
        /// </summary>
        private const string SERVICE_ROOT = "licenseserver/wcf";

        /// <summary>
        /// Scope granting read access to the configuration.
        /// </summary>
        private const string CONFIGURATION_READ_SCOPE 
            = "calnotor-ixdalin-st-licenseserver.web.configuration.r";

        /// <summary>
        /// Maps to ViewLicenses plus EditLicenses in ParseAuthorizationScope, so it carries every
        /// flag the read scope carries and more.
        /// </summary>
        private const string CONFIGURATION_READ_WRITE_SCOPE 
            = "calnotor-ixdalin-st-licenseserver.web.configuration.rw";

        /// <summary>
        /// Uses the one process logger set in Program.Main; OnProcessExit sets it to null, which is
        /// why every call in this class goes through ?.
        /// </summary>
        protected override ILogging Logger => Program.Logger;

        protected override bool SnapInformationAllowed 
            => IsAuthorized(WebAuthorizations.ViewLicenses, WebAuthorizations.EditLicenses);

        /// <summary>
        /// Diagnostics depend on EditLicenses alone, the same flag that guards capability
        /// generation and processing.
        /// </summary>
        protected override bool DiagnosticsAllowed
            => IsAuthorized(WebAuthorizations.EditLicenses);
        protected override string ApplicationServiceName
            => LicenseServerEnvironment.ApplicationServiceName;

        protected override string SnapSystemDataDirectory
            => LicenseServerEnvironment.SnapSystemDataDirectory;
        protected override IEnumerable<string> LogbookUnits
            => new[] {"snap.calnotor-ixdalin-st-licenseserver.service.service"};

        /// <summary>
        /// Adds the current feature list as a JSON entry to a diagnostics zip and does nothing for
        /// a null archive. GetFeatures runs its own authorization check, so for a caller without
        /// view rights the entry holds the JSON text null.
        /// </summary>
        protected override void AddApplicationDiagnosticsInfo(ZipArchive archive)
        {
            if (archive != null)
            {
                ZipArchiveEntry entry = archive.CreateEntry("application/licensefeatures.json", CompressionLevel.SmallestSize);
                using (Stream s = entry.Open())
                {
                    // Writes straight into the entry stream; disposing the stream at the end of
                    // the using completes the entry, which the archive needs before another entry
                    // can be opened.
                    System.Text.Json.JsonSerializer.Serialize<ConfigurationInterface.SystemProperties.LicenseFeatures>(s, GetFeatures(), DiagnosticsController.JSON_SERIALIZER_OPTIONS);
                }
            }
        }

        // the order of the authorizations is important! Each level includes the next lower level!
        protected override WebAuthorizations ParseAuthorizationScope(string scope)
        {
            // Stays None for any scope not listed below, so an unknown scope grants nothing.
            WebAuthorizations authorization = WebAuthorizations.None;

            // Matching on the constants is exact and case-sensitive.
            switch (scope)
            {
                case CONFIGURATION_READ_SCOPE:
                    authorization = WebAuthorizations.ViewLicenses;
                    break;
                case CONFIGURATION_READ_WRITE_SCOPE:
                    authorization = WebAuthorizations.ViewLicenses | WebAuthorizations.EditLicenses;
                    break;
            }

            return authorization;
        }

        /// <summary>
        /// The full flag set, the same value the read-write scope produces.
        /// </summary>
        protected override WebAuthorizations GetAllAuthorizationsValue()
        {
            return WebAuthorizations.ViewLicenses | WebAuthorizations.EditLicenses;
        }

        #endregion

        #region IService interface implementation

        [Route("GetAuthorizations")]
        [RequestSizeLimit(1000)]
        public Authorizations GetAuthorizations()
        {
            // The out flag from the base call goes unchanged into the first Authorizations
            // argument.
            WebAuthorizations authorization = base.GetAuthorizations(out bool noAuthNeeded);
            // Example: a read-only token yields ViewLicenses, so the second argument is true while
            // the "/advanced-diag" entry gets false for its last two arguments; a read-write token
            // makes both of them true.
            Authorizations authorizations = new Authorizations(noAuthNeeded, authorization != WebAuthorizations.None, new List<PageAuthorization>())
            {
                pageAuthorizations =
                {
                    new PageAuthorization("/advanced-diag", true,
                                        authorization.HasFlag(WebAuthorizations.EditLicenses), 
                                        authorization.HasFlag(WebAuthorizations.EditLicenses)),
                }
            };
            return authorizations;
        }

        [HttpGet, Route("GetFeatures"), RequestSizeLimit(1000)]
        public LicenseFeatures GetFeatures()
        {
            Logger?.LogDebug("GetFeatures");

            LicenseFeatures result = null;
            // Null results when authorization fails, when no engine exists, when the native text
            // is blank, or when the JSON does not parse; callers cannot tell these cases apart.
            if (IsAuthorized(WebAuthorizations.ViewLicenses, WebAuthorizations.EditLicenses))
            {
                if (Program.FlexeraServer != null)
                {
                    var features = Program.FlexeraServer.GetFeatures();
                    if (!string.IsNullOrWhiteSpace(features))
                    {
                        try
                        {
                            // Uses the default serializer options, so property names must match
                            // case exactly, unlike the diagnostics output, which uses
                            // DiagnosticsController's options.
                            result = System.Text.Json.JsonSerializer.Deserialize<ConfigurationInterface.SystemProperties.LicenseFeatures>(features);
                        }
                        catch (System.Text.Json.JsonException) // parsing errors
                        { }
                    }
                }
            }
            return result;
        }

        [HttpGet, Route("CheckFeature"), RequestSizeLimit(1000)]
        public int CheckFeature([FromQuery(Name = "fn")] string featureName)
        {
            Logger?.LogDebug("CheckFeature {0}", featureName);
            // -1 is also the native layer's failure value, so a refused or blank request looks the
            // same as a native error; 0 or more is the engine's count.
            int result = -1;

            if (IsAuthorized(WebAuthorizations.ViewLicenses, WebAuthorizations.EditLicenses) 
                && !string.IsNullOrWhiteSpace(featureName) 
                && (Program.FlexeraServer != null))
            {
                // The name is already known to be non-blank here, so the engine's
                // ArgumentNullException for blank names is never reached from this endpoint.
                result = Program.FlexeraServer.CheckFeature(featureName);
            }
            return result;
        }

        [HttpGet, Route("GetEmptyCapability"), RequestSizeLimit(1000)]
        public byte[] GetEmptyCapability()
        {
            byte[] result = null;

            if (IsAuthorized(WebAuthorizations.EditLicenses))
            {
                if (Program.FlexeraServer != null)
                {
                    // Produces a capability request with no activations and no vendor data.
                    result = Program.FlexeraServer.GetEmptyCapability();
                }
            }
            return result;
        }

        [HttpPut, Route("GenerateCapability"), RequestSizeLimit(1000*5)]
        public byte[] GenerateCapability([FromBody] GenerateCapabilityData generateData)
        {
            byte[] result = null;
            if (IsAuthorized(WebAuthorizations.EditLicenses))
            {
                if (generateData != null)
                {
                    var activations = generateData.Activations;
                    var vendorData = new List<string>();

                    // Each non-blank customer field becomes one KEY="value" entry, added in a
                    // fixed order with the value inserted as given.
                    if (!string.IsNullOrWhiteSpace(generateData.CustomerLocation))
                    {
                        vendorData.Add(string.Format(CultureInfo.InvariantCulture, "CUSTOMER_LOCATION=\"{0}\"", generateData.CustomerLocation));
                    }
                    if (!string.IsNullOrWhiteSpace(generateData.CustomerName))
                    {
                        vendorData.Add(string.Format(CultureInfo.InvariantCulture, "CUSTOMER_NAME=\"{0}\"", generateData.CustomerName));
                    }
                    if (!string.IsNullOrWhiteSpace(generateData.CustomerAddress))
                    {
                        vendorData.Add(string.Format(CultureInfo.InvariantCulture, "CUSTOMER_ADDRESS=\"{0}\"", generateData.CustomerAddress));
                    }
                    if (!string.IsNullOrWhiteSpace(generateData.CustomerCity))
                    {
                        vendorData.Add(string.Format(CultureInfo.InvariantCulture, "CUSTOMER_CITY=\"{0}\"", generateData.CustomerCity));
                    }
                    if (!string.IsNullOrWhiteSpace(generateData.CustomerCountry))
                    {
                        vendorData.Add(string.Format(CultureInfo.InvariantCulture, "CUSTOMER_COUNTRY=\"{0}\"", generateData.CustomerCountry));
                    }

                    // There are exactly five customer fields, so Count >= 5 means all of them must
                    // be non-blank; for example, a missing CustomerCity leaves four entries, and
                    // the request logs a warning and returns null.
                    if ((activations != null) && (activations.Count > 0) && (vendorData.Count >= 5))
                    {
                        Logger?.LogDebug("GenerateCapability Activations: \"{0}\"  Vendordata: \"{1}\"", string.Join(",", activations), string.Join(",", vendorData));
                        if (Program.FlexeraServer != null)
                        {
                            result = Program.FlexeraServer.GenerateCapability(activations, vendorData);
                        }
                    }
                    else
                    {
                        Logger?.LogWarning("GenerateCapability no activations and/or vendordata");
                    }
                }
                else
                {
                    Logger?.LogWarning("GenerateCapability no body");
                }
            }
            return result;
        }

        [HttpPost, Route("ProcessCapability"), RequestSizeLimit(1000 * 50)]
        public int ProcessCapability([FromBody] byte[] capabilityResponse)
        {
            // -1 when unauthorized, when the body is null or when no engine exists; otherwise the
            // engine's code, and a non-negative code also makes the engine broadcast a
            // license-change event.
            int result = -1;
            if (IsAuthorized(WebAuthorizations.EditLicenses))
            {
                if (capabilityResponse != null)
                {
                    Logger?.LogDebug("ProcessCapability sz={0}", capabilityResponse.Length);
                    if (Program.FlexeraServer != null)
                    {
                        result = Program.FlexeraServer.ProcessCapability(capabilityResponse);
                    }
                }
                else
                {
                    Logger?.LogWarning("ProcessCapability no body");
                }
            }
            return result;
        }

        #endregion Service implementation
    }
}
