namespace Ixdalin.Brivavia.OpenInterface;

/// <summary>
/// Provides the arguments for the OnBGMVolumeChanged event.
/// </summary>
public class OIBGMVolumeChangedEventArgs : EventArgs
{
    /// <summary>
    /// Routing name of amplifier.
    /// </summary>
    public string Routing => m_sRouting;

    /// <summary>
    /// Volume: [0..118] dB.
    /// </summary>
    public int Volume => m_volume;

    /// <summary>
    /// These initialisers are always replaced by the constructor.
    /// </summary>
    private string m_sRouting = string.Empty;
    private int m_volume = int.MaxValue;


    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="routing">Routing name of amplifier.</param>
    /// <param name="volume">Volume: [0..118] dB.</param>
    public OIBGMVolumeChangedEventArgs(string routing, int volume)
    {
        // The volume is not checked against the documented 0 to 118 range here.
        m_sRouting = routing;
        m_volume = volume;
    }
}
