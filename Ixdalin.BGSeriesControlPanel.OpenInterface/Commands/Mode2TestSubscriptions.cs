/*
 * Sends only the three-byte header under the test-subscriptions type, so its length byte is 1.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    internal class Mode2TestSubscriptions : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// No payload, so Length stays at the base 3.
        /// </summary>
        public override byte Length
        {
            get { return base.Length; }
        }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal;
            }
        }

        public Mode2TestSubscriptions()

            :
            base(BGSeriesControlPanelCommandType.Mode2TestSubscriptionsType)
        {

        }
    }
}
