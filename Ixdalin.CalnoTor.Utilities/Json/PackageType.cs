namespace Ixdalin.CalnoTor.Utilities.Json
{
    /// <summary>
    /// The type of a package of the platform's package manager.
    /// </summary>
    public enum PackageType
    {
    }
}
