using System;
using System.Globalization;
using System.IO;

namespace Ixdalin.MosquittoAdmin.MosquittoAdminLibrary;

/// <summary>
/// Class for various definitions of the data directory.
/// </summary>
public static class MosquittoEnvironment
{
    private const string APPLICATION_NAME = "MosquittoAdmin";
    private const string SERVICE_NAME = "Service";
    private const string CERTIFICATE_MANAGER_NAME = "CertificateManager";
    private const string SNAP_COMMON_DATA_ENVIRONMENT_VARIABLE = "SNAP_COMMON";
    private const string SNAP_SYSTEM_DATA_ENVIRONMENT_VARIABLE = "SNAP_DATA";
    private const string SNAP_LOCATION_ENVIRONMENT_VARIABLE = "SNAP";
    private const string SNAP_BINARY_LOCATION_SUBDIR = "bin";

    /// <summary>
    /// Gets the application executable service name.
    /// </summary>
    public static string ApplicationServiceName
    {
        get
        {
            // Yields "MosquittoAdmin.Service".
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", APPLICATION_NAME, SERVICE_NAME);
        }
    }

    /// <summary>
    /// Gets the executable certificate manager name.
    /// </summary>

    public static string CertificateManagerName
    {
        get
        {
            // Yields "MosquittoAdmin.CertificateManager".
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", APPLICATION_NAME, CERTIFICATE_MANAGER_NAME);
        }
    }

    /// <summary>
    /// Gets the application executable data directory.
    /// </summary>
    public static string DataDirectory
    {
        get
        {
            // GetEnvironmentVariable returns null when SNAP_COMMON is unset; the null-forgiving
            // operator only silences the compiler warning.
            return Environment.GetEnvironmentVariable(SNAP_COMMON_DATA_ENVIRONMENT_VARIABLE)!;
        }
    }

    /// <summary>
    /// Gets the snap installation location.
    /// </summary>
    public static string SnapLocation
    {
        get
        {
            // Null when SNAP is unset, as outside a snap.
            return Environment.GetEnvironmentVariable(SNAP_LOCATION_ENVIRONMENT_VARIABLE)!;
        }
    }

    /// <summary>
    /// Gets the application executable system data directory.
    /// </summary>
    public static string SnapSystemDataDirectory
    {
        get
        {
            // Null when SNAP_DATA is unset.
            return Environment.GetEnvironmentVariable(SNAP_SYSTEM_DATA_ENVIRONMENT_VARIABLE)!;
        }
    }

    /// <summary>
    /// Gets the application executable binary directory.
    /// </summary>
    public static string SnapBinaryDirectory
    {
        get
        {
            // Path.Combine throws ArgumentNullException when SnapLocation is null, so this getter
            // fails outside a snap instead of returning null.
            return Path.Combine(SnapLocation, SNAP_BINARY_LOCATION_SUBDIR);
        }
    }
}
