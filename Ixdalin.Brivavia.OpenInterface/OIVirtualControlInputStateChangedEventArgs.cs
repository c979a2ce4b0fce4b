namespace Ixdalin.Brivavia.OpenInterface;

/// <summary>
/// Provides the arguments for the OnVirtualControlInputStateChanged event.
/// </summary>
public class OIVirtualControlInputStateChangedEventArgs : EventArgs
{
    private List<string> m_virtualControlInputs;
    private TOIVirtualControlInputState m_virtualControlInputState;

    /// <summary>
    ///  A List of VirtualControlInput names which states changed.
    /// </summary>
    public List<string> VirtualControlInputs => m_virtualControlInputs;

    /// <summary>
    /// The new state of the VirtualControlInput(s).
    /// </summary>
    public TOIVirtualControlInputState State => m_virtualControlInputState;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="virtualControlInputs">A List of VirtualControlInput names which states changed</param>
    /// <param name="state">The new state of the VirtualControlInput(s).</param>
    public OIVirtualControlInputStateChangedEventArgs(List<string> virtualControlInputs, TOIVirtualControlInputState state)
    {
        // This list is kept, not copied, so later changes by the caller show through
        // VirtualControlInputs.
        m_virtualControlInputs = virtualControlInputs;
        m_virtualControlInputState = state;
    }
}
