namespace Ixdalin.Brivavia.OpenInterface;

/// <summary>
/// Provides the arguments for the OnAlarmStateChanged event.
/// </summary>
public class OIAlarmStateChangedEventArgs : EventArgs
{
    /// <summary>
    /// The constructor always overwrites both fields, so the acknowledged default is never observed
    /// by a handler.
    /// </summary>
    private TOIAlarmType m_type;
    private TOIAlarmState m_state = TOIAlarmState.OIAS_ACKNOWLEDGED;

    /// <summary>
    /// The alarm type for which the alarm state is notified.
    /// </summary>
    /// <remarks>
    /// Check the documentation for the enumeration TOIAlarmType for more information.
    /// </remarks>
    public TOIAlarmType Type => m_type;

    /// <summary>
    /// The alarm state for which the alarm state is notified.
    /// </summary>
    /// <remarks>
    /// Check the documentation for the enumeration TOIAlarmState for more information.
    /// </remarks>
    public TOIAlarmState State => m_state;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="type">The alarm type for which the alarm state is notified.</param>
    /// <param name="state">The alarm state for which the alarm state is notified.</param>
    public OIAlarmStateChangedEventArgs(TOIAlarmType type, TOIAlarmState state)
    {
        // Both values are stored as given; no check is made that the state fits the alarm type.
        m_type = type;
        m_state = state;
    }
}
