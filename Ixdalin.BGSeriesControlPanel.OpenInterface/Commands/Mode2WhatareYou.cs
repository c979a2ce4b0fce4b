/*
 * Defines the identify query, a command with no data beyond its base type.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2WhatareYou: BGSeriesControlPanelCommand
    {
        public Mode2WhatareYou() : base(BGSeriesControlPanelCommandType.Mode2WhatAreYouType)
        {
        }
    }
}
