/*
 * Two-state value for an output: zero inactive, one active.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface  
{
    public enum OutputStatus
    {
      Inactive = 0,
      Active = 1
    };
}
