/*
 * Supplies application component names and folder locations read from the SNAP, SNAP_DATA and
 * SNAP_COMMON environment variables.
 */
using Ixdalin.CalnoTor.Utilities;
using System;
using System.Globalization;
using System.IO;

namespace Ixdalin.System2SystemAdapter.S2SAdapterLibrary
{
  public static class S2SEnvironment
  {
    #region Service
    private const string APPLICATION_NAME = "IntelligentControl";
    private const string SERVICE_NAME = "Service";
    private const string DRIVERHANDLER_NAME = "DriverHandler";
    /// <summary>
    /// Yields "IntelligentControl.Service"; ApplicationDriverHandlerName likewise yields
    /// "IntelligentControl.DriverHandler".
    /// </summary>
    public static string ApplicationServiceName
    {
      get
      {
        return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", APPLICATION_NAME, SERVICE_NAME);

      }
    }

    public static string ApplicationDriverHandlerName
    {
      get
      {
        return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", APPLICATION_NAME, DRIVERHANDLER_NAME);

      }
    }

    #endregion
    #region Folders

    private const string SNAP_COMMON_DATA_ENVIRONMENT_VARIABLE = "SNAP_COMMON";
    private const string SNAP_SYSTEM_DATA_ENVIRONMENT_VARIABLE = "SNAP_DATA";
    private const string SNAP_LOCATION_ENVIRONMENT_VARIABLE = "SNAP";
    private const string SNAP_BINARY_LOCATION_SUBDIR = "bin";

    /// <summary>
    /// Each folder property reads its environment variable on every access and returns null when
    /// that variable is not set.
    /// </summary>
    public static string DataDirectory
    {
      get
      {
        return Environment.GetEnvironmentVariable(SNAP_COMMON_DATA_ENVIRONMENT_VARIABLE);
      }
    }

    public static string SnapLocation
    {
      get
      {
        return Environment.GetEnvironmentVariable(SNAP_LOCATION_ENVIRONMENT_VARIABLE);
      }
    }

    public static string SnapSystemDataDirectory
    {
      get
      {
        return Environment.GetEnvironmentVariable(SNAP_SYSTEM_DATA_ENVIRONMENT_VARIABLE);
      }
    }

    /// <summary>
    /// Appends "bin" to SnapLocation; Path.Combine throws ArgumentNullException when SNAP is not
    /// set.
    /// </summary>
    public static string SnapBinaryDirectory
    {
      get
      {
        return Path.Combine(S2SEnvironment.SnapLocation, SNAP_BINARY_LOCATION_SUBDIR);
      }
    }

    #endregion
  }
}
