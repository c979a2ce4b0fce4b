/*
 * Point condition codes, from unassigned through short, open, normal and missing; 0xFF is unknown.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface  
{
    public enum PointStatus
    {
        Unassigned = 0x00,
        Short = 0x01,
        Open = 0x02,
        Normal = 0x03,
        Missing = 0x04,
        RX2 = 0x05,
        RX3 = 0x06,
        Unknown = 0xFF
    };
}
