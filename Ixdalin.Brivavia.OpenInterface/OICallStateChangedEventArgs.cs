namespace Ixdalin.Brivavia.OpenInterface;

/// <summary>
/// Provides the arguments for the OnCallStateChanged event.
/// </summary>
public class OICallStateChangedEventArgs : EventArgs
{
    /// <summary>
    /// The CallId of the OICallStateMachine object that is sending the OnCallStateChanged event.
    /// </summary>
    public uint CallId => m_callId;
    /// <summary>
    /// The new state of the OICallStateMachine object that is sending the OnCallStateChanged event.
    /// </summary>
    public TOICallState State => m_callState;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="callId">The CallId of the OICallStateMachine Object that is sending the OnCallStateChanged event.</param>
    /// <param name="state">The new state of the OICallStateMachine object that is sending the OnCallStateChanged event.</param>
    public OICallStateChangedEventArgs(uint callId, TOICallState state)
    {
        // The constructor always overwrites both fields, so the undefined call id and abort
        // defaults are never observed.
        m_callId = callId;
        m_callState = state;
    }

    /// <summary>
    /// Defaults exist only as field initialisers; every instance comes through the constructor
    /// above.
    /// </summary>
    private uint m_callId = OpenInterfaceConstants.UNDEFINED_CALLID;
    private TOICallState m_callState = TOICallState.OICS_ABORT;
}
