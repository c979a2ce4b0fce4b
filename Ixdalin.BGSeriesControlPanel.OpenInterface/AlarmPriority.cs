/*
 * Alarm priorities numbered so trouble and supervisory conditions (1–6) sit below alarm conditions
 * (7–10), with zero meaning none.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface  
{
    internal enum AlarmPriority
    {
        NoPriority = 0,
        BurgTrouble = 0x01,
        BurgSupervisor = 0x02,
        GasTrouble = 0x03,
        GasSupervisory = 0x04,
        FireTrouble = 0x05,
        FireSupervisory = 0x06,
        BurgAlarm = 0x07,
        PersonalEmergency = 0x08,
        GasAlarm = 0x09,
        FireAlarm = 0x0A
    };
}
