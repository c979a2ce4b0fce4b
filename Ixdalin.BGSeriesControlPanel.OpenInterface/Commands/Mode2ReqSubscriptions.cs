using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// The message requests the current value for all the Subscriptions (CE-NPA-01 PTI-MID-2)
    /// 
    /// Panel will return a Subscriptions message.
    /// </summary>
    internal class Mode2ReqSubscriptions : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// Sent as the single payload byte after the base command; this class never changes it
        /// after initialisation.
        /// </summary>
        private byte m_commandFormat = 0x01;

        public override byte Length
        {
            get { return (byte)(base.Length + 1); }
        }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal.Concat(new byte[] { m_commandFormat }).ToArray();
            }
        }

        public Mode2ReqSubscriptions()
            :
            base(BGSeriesControlPanelCommandType.Mode2ReqSubscriptionsType)
        {

        }
    }
}
