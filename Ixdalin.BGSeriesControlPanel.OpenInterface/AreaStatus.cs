/*
 * An area's arming state as single-byte codes, covering disarmed, all-on, part-on, stay and away
 * modes plus their entry and exit delays; zero is unknown.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface  
{
    public enum AreaStatus
    {
        Unknown = 0x00,
        AllOn = 0x01,
        PartOnInstant = 0x02,
        PartOnDelay = 0x03,
        Disarmed = 0x04,
        AllOnEntryDelay = 0x05,
        PartOnEntryDelay = 0x06,
        AllOnExitDelay = 0x07,
        PartOnExitDelay = 0x08,
        AllOnInstantArmed = 0x09,
        Stay1On = 0x0a,
        Stay2On = 0x0b,
        AwayOn = 0x0c,
        AwayExitDelay  = 0x0d,
        AwayEntryDelay = 0x0e
    };
}
