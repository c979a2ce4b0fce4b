/*
 * Marker byte classifying a reply: acknowledged, refused, or more data follows.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface  
{
    public enum ResponseType
    {
        Unknown = 0x00,
        Ack = 0xFC,
        NAck = 0xFD,
        MoreDataFollows = 0xFE
    };
}
