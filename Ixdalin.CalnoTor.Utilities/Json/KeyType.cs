namespace Ixdalin.CalnoTor.Utilities.Json
{
    /// <summary>
    /// The type of a key of the platform's certificate manager.
    /// </summary>
    public enum KeyType
    {
    }
}
