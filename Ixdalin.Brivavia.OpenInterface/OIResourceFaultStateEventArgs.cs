namespace Ixdalin.Brivavia.OpenInterface;

/// <summary>
/// Provides the arguments for the OnResourceFaultState event.
/// </summary>
public class OIResourceFaultStateEventArgs : EventArgs
{
    private List<string> m_resources;
    private TOIResourceFaultState m_faultState;

    /// <summary>
    /// A list of resources for which the fault state is notified.
    /// </summary>
    public List<string> Resources => m_resources;

    /// <summary>
    /// The fault state for which the resource fault state is notified.
    /// </summary>
    /// <remarks>
    /// Check the documentation for the enumeration TOIResourceFaultState for more information.
    /// </remarks>
    public TOIResourceFaultState FaultState => m_faultState;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="res">List of resources for which the reservation state is changed.</param>
    /// <param name="faultState">The fault state for which the resource fault state is notified.</param>
    public OIResourceFaultStateEventArgs(List<string> res, TOIResourceFaultState faultState)
    {
        // The caller's list is copied, so the sender can reuse it. A null list throws
        // ArgumentNullException.
        m_resources = new List<string>(res);
        m_faultState = faultState;
    }
}
