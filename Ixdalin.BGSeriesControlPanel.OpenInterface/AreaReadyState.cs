/*
 * An area's readiness: not ready, ready for part-on only, or ready for either.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface  
{
    public enum AreaReadyState
    {
        NotReady = 0,
        ReadyToBecomePartOn = 1,
        ReadyToBecomeAllOnOrPartOn = 2
    };
}
