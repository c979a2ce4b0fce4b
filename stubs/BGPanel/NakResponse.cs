// Stands in for a B-series intrusion panel: the negative acknowledgement the panel sends when it refuses a
// command, with the reason byte after the NAK marker.
using Ixdalin.BGSeriesControlPanel.OpenInterface;

namespace BGPanel;

public sealed class NakResponse : BGSeriesControlPanelResponse
{
    public NakResponse(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType type, NakErrorType error)
        : base(type, ResponseType.NAck, error)
    {
    }

    public override byte Length => (byte)(base.Length + 1);

    public override byte[] Marshal => base.Marshal.Concat(new[] { (byte)ErrorType }).ToArray();
}
