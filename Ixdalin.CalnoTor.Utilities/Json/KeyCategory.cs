namespace Ixdalin.CalnoTor.Utilities.Json
{
    /// <summary>
    /// The category of a key of the platform's certificate manager.
    /// </summary>
    public enum KeyCategory
    {
    }
}
