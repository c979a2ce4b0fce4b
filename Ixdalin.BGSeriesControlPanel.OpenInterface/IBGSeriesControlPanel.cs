/*
 * Contract for a panel: callers pass a command to HandleCommand and get back the panel's response,
 * while changes to configuration, points, outputs, doors and areas arrive through the five events.
 */
using System;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface  
{
  public interface IBGSeriesControlPanel
  {
      event EventHandler<ConfigurationChangedEventArgs> ConfigurationChanged;
      event EventHandler<PointStateChangedEventArgs> PointStateChanged;
      event EventHandler<OutputStateChangedEventArgs> OutputStateChanged;
      event EventHandler<DoorStateChangedEventArgs> DoorStateChanged;
      event EventHandler<AreaStateChangedEventArgs> AreaStateChanged;

      /// <summary>
      /// Handles the Command
      /// </summary>
      /// <param name="cmd"></param>
      /// <returns>The panel's response to the command</returns>
      BGSeriesControlPanelResponse HandleCommand(BGSeriesControlPanelCommand cmd);

  }
}
