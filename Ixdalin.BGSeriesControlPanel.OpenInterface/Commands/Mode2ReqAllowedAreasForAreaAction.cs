using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// Request the areas that a user is authorized to arm / disarm (PTI-MID-2 0x09)
    /// Server response:
    /// AllowedAreasForAreaActionResponse
    /// </summary>
    internal class Mode2ReqAllowedAreasForAreaAction : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// The actions to request for
        /// </summary>
        private AreaActionType[] m_actions;

        /// <summary>
        /// One payload byte per requested action; an empty array gives just the base length, and a
        /// null array throws here.
        /// </summary>
        public override byte Length { get { return (byte)(base.Length + m_actions.Length); } }

        public override byte[] Marshal
        {
            get
            {
                byte[] tempActions = new byte[m_actions.Length];
                for (uint i = 0; i < m_actions.Length; i++)
                {
                    // Each action is sent as its enum value truncated to one byte, in the order
                    // supplied.
                    tempActions[i] = (byte)m_actions[i];
                }
                return base.Marshal.Concat(tempActions).ToArray();
            }
        }

        /// <summary>
        /// Constructor that takes the actions to request for
        /// </summary>
        /// <param name="actions">The actions to request for</param>
        public Mode2ReqAllowedAreasForAreaAction(AreaActionType[] actions)
            :
            base(BGSeriesControlPanelCommandType.Mode2ReqAllowedAreasForAreaActionType)
        {
            // The array is kept by reference, so later changes by the caller alter what Marshal
            // sends.
            m_actions = actions;
        }
    }
}
