/*
 * Request for the overall configuration checksum. It has no payload: Length and Marshal return the
 * base values unchanged, so the bytes sent are exactly those of the command base.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2ReqOverallConfigChecksum : BGSeriesControlPanelCommand
    {
        public Mode2ReqOverallConfigChecksum() : base(BGSeriesControlPanelCommandType.Mode2ReqOverallConfigChecksum)
        {
        }

        public override byte Length
        {
            get
            {
                return base.Length;
            }
        }

        public override byte[] Marshal
        {
            get { return base.Marshal; }
        }
    }
}
