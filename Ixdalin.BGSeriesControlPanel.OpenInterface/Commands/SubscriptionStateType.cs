/*
 * Subscription requests: 0 stops, 1 starts, and 0xFF leaves the current state unchanged.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public enum SubscriptionStateType
    {
      Unsubscribe,
      Subscribe,
      KeepSubscriptionState = 0xFF
    }
}
