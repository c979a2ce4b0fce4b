namespace Ixdalin.Brivavia.OpenInterface;

/// <summary>
/// Class ids of the OpenInterface notify messages, as used in their <see cref="ClassIdAttribute"/>.
/// The values are the matching notify values of <see cref="TOIMessageType"/>.
/// </summary>
public static class OpenInterfaceMessageClassConstants
{
    /// <summary>
    /// Class id of OIP_NotifyResources (OIMET_NotifyResources)
    /// </summary>
    public const uint CLASSID_OIP_NotifyResources = 0x447024u;
    /// <summary>
    /// Class id of OIP_NotifyBGMRouting (OIMET_NotifyBgmRouting)
    /// </summary>
    public const uint CLASSID_OIP_NotifyBGMRouting = 0x447025u;
    /// <summary>
    /// Class id of OIP_NotifyDiagEvent (OIMET_NotifyDiagEvent)
    /// </summary>
    public const uint CLASSID_OIP_NotifyDiagEvent = 0x447026u;
    /// <summary>
    /// Class id of OIP_NotifyBGMVolume (OIMET_NotifyBgmVolume)
    /// </summary>
    public const uint CLASSID_OIP_NotifyBGMVolume = 0x447034u;
    /// <summary>
    /// Class id of OIP_NotifyResourceFaultState (OIMET_NotifyResourceFaultState)
    /// </summary>
    public const uint CLASSID_OIP_NotifyResourceFaultState = 0x44703Du;
    /// <summary>
    /// Class id of OIP_NotifyUnitCount (OIMET_NotifyUnitCount)
    /// </summary>
    public const uint CLASSID_OIP_NotifyUnitCount = 0x447044u;
    /// <summary>
    /// Class id of OIP_NotifyVirtualControlInputState (OIMET_NotifyVirtualControlInputState)
    /// </summary>
    public const uint CLASSID_OIP_NotifyVirtualControlInputState = 0x447045u;
}
