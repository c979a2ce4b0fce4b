using System;
using System.Globalization;
using System.IO;

namespace Ixdalin.LicenseServer.LicenseServer
{
    // Class encapsulating the environment of the application inside the SNAP
    internal static class LicenseServerEnvironment
    {
        /// <summary>
        /// Name of the application.
        /// </summary>
        private const string APPLICATION_NAME = "LicenseServer";

        /// <summary>
        /// Name of the service.
        /// </summary>
        private const string SERVICE_NAME = "Service";

        /// <summary>
        /// Environment variable name containing the path where data should be saved.
        /// </summary>
        private const string SNAP_COMMON_DATA_ENVIRONMENT_VARIABLE = "SNAP_COMMON";

        /// <summary>
        /// Environment variable name containing the path where system data should be saved.
        /// </summary>
        private const string SNAP_SYSTEM_DATA_ENVIRONMENT_VARIABLE = "SNAP_DATA";

        /// <summary>
        /// Environment variable name containing the path where SNAP is installed.
        /// </summary>
        private const string SNAP_LOCATION_ENVIRONMENT_VARIABLE = "SNAP";

        /// <summary>
        /// Subdirectory where the binaries are stored in the SNAP.
        /// </summary>
        private const string SNAP_BINARY_LOCATION_SUBDIR = "bin";

        /// <summary>
        /// Subdirectory where the licenses are stored in the SNAP.
        /// </summary>
        private const string LICENSES_LOCATION_SUBDIR = "licenses";

        /// <summary>
        /// Full service name of the application.
        /// </summary>
        public static string ApplicationServiceName
        {
            // The invariant culture keeps the name fixed as "LicenseServer.Service" whatever the
            // machine locale.
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", APPLICATION_NAME, SERVICE_NAME); }
        }

        /// <summary>
        /// Data directory where logs and app data should be saved.
        /// </summary>
        public static string DataDirectory
        {
            // Returns null when SNAP_COMMON is unset; callers must check before using it as a
            // path.
            get { return Environment.GetEnvironmentVariable(SNAP_COMMON_DATA_ENVIRONMENT_VARIABLE); }
        }

        /// <summary>
        /// Data directory where the snap licenses (capability files) should be saved.
        /// </summary>
        public static string SnapLicenseDirectory
        {
            // Path.Combine throws ArgumentNullException when SNAP_COMMON is unset, so reading this
            // outside the SNAP fails rather than returning null. A value of /x gives /x/licenses.
            get { return Path.Combine(DataDirectory, LICENSES_LOCATION_SUBDIR); }
        }

        /// <summary>
        /// Directory where the SNAP is installed.
        /// </summary>
        public static string SnapLocation
        {
            // Returns null when SNAP is unset.
            get { return Environment.GetEnvironmentVariable(SNAP_LOCATION_ENVIRONMENT_VARIABLE); }
        }

        /// <summary>
        /// Directory where the snap binaries are installed.
        /// </summary>
        public static string SnapBinaryDirectory
        {
            // Throws ArgumentNullException when SNAP is unset, since SnapLocation is then null.
            get { return Path.Combine(SnapLocation, SNAP_BINARY_LOCATION_SUBDIR); }
        }

        /// <summary>
        /// Data directory where logs and system data should be saved.
        /// </summary>
        public static string SnapSystemDataDirectory
        {
            // Returns null when SNAP_DATA is unset; unlike the other paths, no subdirectory is
            // appended.
            get { return Environment.GetEnvironmentVariable(SNAP_SYSTEM_DATA_ENVIRONMENT_VARIABLE); }
        }
    }
}
