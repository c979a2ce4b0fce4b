/*
 * Arming requests a caller can make, from disarm through instant, delay, stay and away arming,
 * each arm mode also offered in a forced variant; zero means none.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface  
{
    public enum ArmingType
    {
        None = 0,
        Disarm = 1,
        MasterInstantArm = 2,
        MasterDelayArm = 3,
        PerimeterInstantArm = 4,
        PerimeterDelayArm = 5,
        ForceMasterDelayArm = 6,
        ForceMasterInstantArm = 7,
        ForcePerimeterDelayArm = 8,
        ForcePerimeterInstantArm = 9,
        Stay1Arm = 10,
        Stay2Arm = 11,
        AwayArm = 12,
        ForceStay1Arm = 13,
        ForceStay2Arm = 14,
        ForceAwayArm = 15
    };
}
