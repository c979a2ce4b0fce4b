namespace Ixdalin.CalnoTor.Utilities.Json
{
    /// <summary>
    /// The state of a key of the platform's certificate manager.
    /// </summary>
    public enum KeyState
    {
    }
}
