namespace Ixdalin.BGSeriesControlPanel.OpenInterface  
{
    /// <summary>
    /// Values are sparse and explicit, so each member keeps its number whatever the order; Stay and
    /// Away use 81 to 83.
    /// </summary>
    internal enum AreaActionType
    {
        ForceArm = 2,
        Disarm = 6,
        MasterInstantArm = 8,
        MasterDelayArm = 9,
        PerimeterInstantArm = 10,
        PerimeterDelayArm = 11,
        GetAlarmMemory = 15,
        GetAreaStatus = 16,
        WalkTestBurg = 24,  //Added for Walk Test
        BellTest = 25,  //Added for Bell Test
        SendReport = 26,  //Added for Send Report
        Stay1Arm = 81,  //Added for Stay 1
        Stay2Arm = 82,  //Added for Stay 2
        AwayArm = 83    //Added for Away
    };
}
