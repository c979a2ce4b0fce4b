/*
 * Client-side proxy that talks to the license server over HTTP. Each configuration operation sends
 * a request to an endpoint named after the method, and the body is deserialized only when that
 * request reports Ok. A failed request or a failed parse gives null for object results and -1 for
 * integer results, so callers see one sentinel either way. Server-sent events from the event
 * stream arrive in HandleServerSentEvent and are turned into the LicensesChanged event.
 */
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.CalnoTor.Utilities.ApplicationProxies;
using Ixdalin.CalnoTor.Utilities.Json;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
using Ixdalin.LicenseServer.ConfigurationInterface.ServerSentEvents;
using Ixdalin.LicenseServer.ConfigurationInterface.SystemProperties;
using System;
using System.Globalization;
using System.Net.Http;

namespace Ixdalin.LicenseServer.ConfigurationInterface.Proxies
{
    public abstract class ServerCommunicationProxy : AuthorizedApplicationProxy<ConfigurationResult>, IServerCommunication
    {
        public event System.EventHandler<EventArgs>? LicensesChanged;

        /// <summary>
        /// Evaluates to "wcf/" and is handed to the base constructor as the operation path, with
        /// the event stream name as a second path.
        /// </summary>
        private const string WCF_BASE = WebServerConstants.WCF_FOLDER + "/";

        protected ServerCommunicationProxy(ILogging logger, Uri baseUrl)
            : base(logger, baseUrl, WCF_BASE, WebServerConstants.EVENTS_STREAM)
        { }

        /// <summary>
        /// These three overrides supply the ConfigurationResult values that the generic base uses
        /// for success, unparseable responses and failed requests.
        /// </summary>
        protected override ConfigurationResult GetConfigurationResultOk()
        {
            return ConfigurationResult.Ok;
        }

        protected override ConfigurationResult GetConfigurationResultUnableToParseResponse()
        {
            return ConfigurationResult.UnableToParseResponse;
        }

        protected override ConfigurationResult GetConfigurationResultRequestFailed()
        {
            return ConfigurationResult.RequestFailed;
        }

        /// <summary>
        /// Only events whose type equals LicensesChanged (enum value 0) raise LicensesChanged; null
        /// events and other types are ignored, and the ?. makes raising a no-op when nobody has
        /// subscribed.
        /// </summary>
        protected override void HandleServerSentEvent(ServerSentEvent sse)
        {
            if (sse is not null)
            {
                if (sse.type.Value == (int)ServerEventType.LicensesChanged)
                {
                    var evt = new LicensesChangedEvent(sse);
                    LicensesChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        #region ILicenseServerConfiguration

        public LicenseFeatures? GetFeatures()
        {
            LicenseFeatures? licensinfo = null;
            var result = DownloadString(nameof(GetFeatures), out var res);
            if (res == ConfigurationResult.Ok)
            {
                // The parse status overwrites res, so the check below sees the deserialization
                // outcome rather than the download outcome; on failure the out value is discarded.
                DeserializeResponse(result, out res, out licensinfo);
                if (res != ConfigurationResult.Ok)
                {
                    licensinfo = null;
                }
            }
            return licensinfo;
        }

        /// <summary>
        /// Returns the server's integer answer for featureName, or -1 when the request or its
        /// parsing fails.
        /// </summary>
        public int CheckFeature(string featureName)
        {
            if (featureName is null)
            {
                throw new ArgumentNullException(nameof(featureName));
            }

            int isFeatureAvailable = -1;
            // Passes the name as the fn query parameter; for example, featureName "Abc" gives
            // "CheckFeature?fn=Abc".
            var url = string.Format(CultureInfo.InvariantCulture, "{0}?fn={1}", nameof(CheckFeature), featureName);
            var result = DownloadString(url, out var res);
            if (res == ConfigurationResult.Ok)
            {
                DeserializeResponse(result, out res, out isFeatureAvailable);
                if (res != ConfigurationResult.Ok)
                {
                    isFeatureAvailable = -1;
                }
            }
            return isFeatureAvailable;
        }

        public byte[]? GetEmptyCapability()
        {
            byte[]? emptyCapability = null;
            var result = DownloadString(nameof(GetEmptyCapability), out var res);
            if (res == ConfigurationResult.Ok)
            {
                DeserializeResponse(result, out res, out emptyCapability);
                if (res != ConfigurationResult.Ok)
                {
                    emptyCapability = null;
                }
            }
            return emptyCapability;
        }

        /// <summary>
        /// Sends generateData serialized in a PUT to GenerateCapability and returns the
        /// deserialized bytes, or null on any failure; a null argument throws before any request is
        /// made.
        /// </summary>
        public byte[]? GenerateCapability(GenerateCapabilityData generateData)
        {
            if (generateData is null)
            {
                throw new ArgumentNullException(nameof(generateData));
            }

            byte[]? capabilityResponse = null;
            var result = UploadString(nameof(GenerateCapability), HttpMethod.Put, SerializeRequest(generateData), out var res);
            if (res == ConfigurationResult.Ok)
            {
                DeserializeResponse(result, out res, out capabilityResponse);
                if (res != ConfigurationResult.Ok)
                {
                    capabilityResponse = null;
                }
            }
            return capabilityResponse;
        }

        /// <summary>
        /// Posts the serialized capability response bytes to ProcessCapability and returns the
        /// server's integer result, or -1 when the request or its parsing fails.
        /// </summary>
        public int ProcessCapability(byte[] capabilityResponse)
        {
            if (capabilityResponse is null)
            {
                throw new ArgumentNullException(nameof(capabilityResponse));
            }

            int capabilityResult = -1;
            var result = UploadString(nameof(ProcessCapability), HttpMethod.Post, SerializeRequest(capabilityResponse), out var res);
            if (res == ConfigurationResult.Ok)
            {
                DeserializeResponse(result, out res, out capabilityResult);
                if (res != ConfigurationResult.Ok)
                {
                    capabilityResult = -1;
                }
            }
            return capabilityResult;
        }

        #endregion
    }
}
