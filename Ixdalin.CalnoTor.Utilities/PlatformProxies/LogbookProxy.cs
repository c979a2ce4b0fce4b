/*
 * Fetches logbook entries for a unit over HTTPS; every constructor takes a token, which then
 * authorizes each request.
 */
using System.Collections.Generic;
using System.Globalization;
using Ixdalin.CalnoTor.Utilities.Json;

namespace Ixdalin.CalnoTor.Utilities.PlatformProxies
{
    public class LogbookProxy : BaseServiceProxy
    {
        private const string BASE_URL = "/logbook/api/v1/";

        public LogbookProxy(ILogging logger, AuthorizationToken authorizationToken)
            : base(logger, authorizationToken)
        {
        }

        public LogbookProxy(ILogging logger, System.Uri remoteHost, AuthorizationToken authorizationToken)
            : base(logger, remoteHost, authorizationToken)
        {
        }

        /// <summary>
        /// For unit "u1" the path is "/logbook/api/v1/entries?unit=u1". Returns the wrapper's
        /// entries list, or null when parsing yields no wrapper.
        /// </summary>
        public IList<LogbookEntry> GetEntries(string unit)
        {
            IList<LogbookEntry> logbookEntries = null;

            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL, string.Format(CultureInfo.InvariantCulture, "entries?unit={0}", unit));

            LogbookEntryData logbookEntryData = LogbookEntryData.Parse(GetRemoteHost(url), this.Logger);
            if (logbookEntryData != null)
            {
                logbookEntries = logbookEntryData.entries;    
            }

            return logbookEntries;
        }
    }
}
