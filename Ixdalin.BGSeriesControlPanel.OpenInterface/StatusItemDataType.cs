/*
 * Kinds of status data the panel can report, numbered 0 to 15, from confidence messages and alarm
 * memory through area, output, point and door states.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface  
{
    public enum StatusItemDataType
    {
        ConfidenceMessages = 0,
        AlarmMemorySummaryState = 1,
        EventLogEntries = 2,
        ConfigurationChangeState = 3,
        AreaOnOffState = 4,
        AreaReadyState = 5,
        OutputState = 6,
        PointState = 7,
        DoorState = 8,
        WalkTestState = 9,
        PanelSystemStatus = 10,
        WirelessLearnMode = 11,
        PointExtendedState = 12,
        AreaDelayTime = 13,
        PIFState = 14,
        ExtendedAlarmMemoryState = 15
   };
}
