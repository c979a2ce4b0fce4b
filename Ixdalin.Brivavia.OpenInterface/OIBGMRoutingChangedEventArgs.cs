using System.Collections.Generic;

namespace Ixdalin.Brivavia.OpenInterface;

/// <summary>
/// Provides the arguments for the OnBGMRoutingChanged event.
/// </summary>
public class OIBGMRoutingChangedEventArgs : EventArgs
{
    /// <summary>
    /// The channel is stored as given and may be null.
    /// </summary>
    private string m_sChannel;
    private List<string> m_routing;
    private bool m_bAdded;

    /// <summary>
    /// Name of the PreMix channel.
    /// </summary>
    public string Channel => m_sChannel;

    /// <summary>
    /// List of amplifier named to which the BGM
    /// </summary>
    public List<string> Routing => m_routing;

    /// <summary>
    /// "true" when added, "false" when removed.
    /// </summary>
    public bool Added => m_bAdded;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="channel">Name of the PreMix channel</param>
    /// <param name="routing">List of amplifier named to which the BGM routing is changed.</param>
    /// <param name="added">"true" when added, "false" when removed.</param>
    public OIBGMRoutingChangedEventArgs(string channel, List<string> routing, bool added)
    {
        m_sChannel = channel;
        // The caller's list is copied, so later changes by the sender don't alter the event.
        // Handlers still share this copy through Routing. A null list throws
        // ArgumentNullException.
        m_routing = new List<string>(routing);
        m_bAdded = added;
    }
}
