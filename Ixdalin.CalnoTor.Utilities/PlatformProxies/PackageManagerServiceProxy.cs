/*
 * Lists installed packages and reads one package's details over HTTPS, authorized by the token
 * given to either constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ixdalin.CalnoTor.Utilities.Json;

namespace Ixdalin.CalnoTor.Utilities.PlatformProxies
{
    public class PackageManagerServiceProxy : BaseServiceProxy
    {
        private const string BASE_URL = "/package-manager/api/v1/";

        public PackageManagerServiceProxy(ILogging logger, AuthorizationToken authorizationToken)
            : base(logger, authorizationToken)
        {
        }

        public PackageManagerServiceProxy(ILogging logger, Uri remoteHost, AuthorizationToken authorizationToken)
            : base(logger, remoteHost, authorizationToken)
        {
        }

        public IList<Package> GetPackages()
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL, "packages");

            return Package.ParseList(GetRemoteHost(url), Logger);
        }

        /// <summary>
        /// The name gets a "snap_" prefix: "tool" becomes
        /// "/package-manager/api/v1/packages/snap_tool". A null or empty name throws before any
        /// request.
        /// </summary>
        public Package GetPackageInformation(string packageName)
        {
            if (string.IsNullOrEmpty(packageName))
            {
                throw new ArgumentNullException("packageName");
            }

            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}/snap_{2}", BASE_URL, "packages", packageName);

            return Package.Parse(GetRemoteHost(url), Logger);
        }
    }
}
