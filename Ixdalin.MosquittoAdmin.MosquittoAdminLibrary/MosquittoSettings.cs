namespace Ixdalin.MosquittoAdmin.MosquittoAdminLibrary;

/// <summary>
/// Class for MosquittoAdmin settings.
/// </summary>
public static class MosquittoSettings
{
    /// <summary>
    /// The port number for the MosquittoAdmin WCF service. </summary>
    public static int WcfServerPort { get { return 9492; } }

    /// <summary>
    /// The name of the MosquittoAdmin configuration file.
    /// </summary>
    public static string ConfigurationFileName { get { return "mosquittosettings.xml"; } }

    /// <summary>
    /// The version nummer of the MosquittoAdmin file format.
    /// </summary>
    public static int ConfigurationFileVersion { get { return 1; } }
}
