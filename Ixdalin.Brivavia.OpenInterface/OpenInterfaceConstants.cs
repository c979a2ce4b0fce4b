namespace Ixdalin.Brivavia.OpenInterface;

/// <summary>
/// Constant values used in both app and ORI
/// </summary>
public class OpenInterfaceConstants
{
    /// <summary>
    /// Undefined unique system wide call id, purely as a proposal
    /// </summary>
    public const uint UNDEFINED_CALLID = 0xffffffff;
    /// <summary>
    /// Default system wide priority
    /// </summary>
    public const uint UNDEFINED_PRIORITY = 0x0000ffff;
}
