/*
 * Door actions that can be requested: cycle, unlock or secure, and ending either mode.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public enum DoorState
    {
        NoAction = 0,
        Cycle =    1,
        UnlockDoor = 2,
        TerminateUnlockDoor = 3,
        Secure = 4,
        TerminateSecureMode = 5
    }
}
