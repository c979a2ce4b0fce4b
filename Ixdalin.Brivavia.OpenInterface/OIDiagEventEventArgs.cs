namespace Ixdalin.Brivavia.OpenInterface;

/// <summary>
/// Provides the arguments for the OnDiagEvent event.
/// </summary>
public class OIDiagEventEventArgs : EventArgs
{
    /// <summary>
    /// Both fields are set once by the constructor and never changed.
    /// </summary>
    private TOIActionType m_actionType;
    private DiagEvent m_diagEvent;

    /// <summary>
    /// The event action type.
    /// </summary>
    public TOIActionType ActionType => m_actionType;

    /// <summary>
    /// <see cref="DiagEvent"/>
    /// </summary>
    public DiagEvent Event => m_diagEvent;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="action">The event action type.</param>
    /// <param name="d">The event.</param>
    public OIDiagEventEventArgs(TOIActionType action, DiagEvent d)
    {
        m_actionType = action;
        // The event is stored by reference, so handlers share the sender's object.
        m_diagEvent = d;
    }
}
