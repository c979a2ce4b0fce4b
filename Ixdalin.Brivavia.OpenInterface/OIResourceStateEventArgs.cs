namespace Ixdalin.Brivavia.OpenInterface;

/// <summary>
/// Provides the arguments for the OnResourceState event.
/// </summary>
public class OIResourceStateEventArgs : EventArgs
{
    private List<string> m_resources;
    /// <summary>
    /// Both defaults are always replaced by the constructor.
    /// </summary>
    private uint m_callId = OpenInterfaceConstants.UNDEFINED_CALLID;
    private uint m_priority = 0xffffffff;
    private TOIResourceState m_state;

    /// <summary>
    /// A list of resources for which the reservation state is added or removed.
    /// </summary>
    public List<string> Resources => m_resources;

    /// <summary>
    /// The id of the call for which the resource state is notified.
    /// </summary>
    public uint CallId => m_callId;

    /// <summary>
    /// The priority of the call for which the resource state is notified.
    /// </summary>
    public uint Priority => m_priority;

    /// <summary>
    /// The resource state for which the resource state is notified.
    /// </summary>
    /// <remarks>
    /// Check the documentation for the enumeration TOIResourceState for more information.
    /// </remarks>
    public TOIResourceState State => m_state;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="res">List of resources for which the reservation state is changed.</param>
    /// <param name="call">The call id for which the resource state is notified.</param>
    /// <param name="prio">The call priority for which the resource state is notified.</param>
    /// <param name="state">The resource state for which the resource state is notified.</param>
    public OIResourceStateEventArgs(List<string> res, uint call, uint prio, TOIResourceState state)
    {
        // The caller's list is copied, so later changes by the sender don't affect handlers. A
        // null list throws ArgumentNullException.
        m_resources = new List<string>(res);
        m_callId = call;
        m_priority = prio;
        m_state = state;
    }
}
