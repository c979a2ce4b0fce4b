/*
 * Bit flags for a door's status byte that combine by bitwise OR, so 0x42 means secured and
 * cycling.
 */
using System;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface  
{
    [Flags]
    public enum DoorStatusBitmasks
    {
        None = 0x00,
        NotDefined = 0x01,
        DoorIsCycling = 0x02,
        DoorInSdiFailure = 0x04,
        DoorNotInstalled = 0x08,
        DoorInDiagnosticMode = 0x10,
        DoorInLearnMode = 0x20,
        DoorSecured = 0x40,
        DoorUnlocked = 0x80
    };
}
