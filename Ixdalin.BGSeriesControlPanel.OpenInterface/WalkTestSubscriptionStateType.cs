namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    /// <summary>
    /// Members after Unsubscribe take implicit values 1 to 4; KeepSubscriptionState is 0xFF.
    /// </summary>
    public enum WalkTestSubscriptionStateType
    {
      Unsubscribe = 0,
      Intrusion, /* i.e. single walk testing - burg/fire */
      Fire24Hour, /*i.e. europe, continuous walk testing, fire only */
      Service, /*i.e. service mode */
      Invisible, /* i.e. testing performed but no report sent */
      KeepSubscriptionState = 0xFF
    }
}
