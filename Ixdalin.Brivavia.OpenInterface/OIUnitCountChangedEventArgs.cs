namespace Ixdalin.Brivavia.OpenInterface;

/// <summary>
/// Provides the arguments for the <see cref="OpenInterfaceApplication.UnitCountChanged"/> event.
/// </summary>
public class OIUnitCountChangedEventArgs : EventArgs
{
    private uint m_unitCount;

	/// <summary>
	/// Number of currently registered units.
	/// </summary>
    public uint UnitCount => m_unitCount;

    /// <summary>
    /// Constructor for <see cref="OIUnitCountChangedEventArgs"/>.
    /// </summary>
    /// <param name="unitCount">Number of currently registered units.</param>
	public OIUnitCountChangedEventArgs(uint unitCount)
    {
        // The count is stored as received; nothing here compares it with an earlier value.
        m_unitCount = unitCount;
    }
}
