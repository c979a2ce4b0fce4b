/*
 * Sends only the three-byte header to ask the panel for its UTC date and time; nothing is
 * appended, so the length byte is 1.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// Retrieve the panel UTC Date Time (PTI-MID-2 0x57)
    /// Server response:
    /// UTCDateTime
    /// </summary>
    internal class Mode2ReqUTCDateTime : BGSeriesControlPanelCommand
    {
        public override byte Length { get { return base.Length; } }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal;
            }
        }

        public Mode2ReqUTCDateTime()
            :
            base(BGSeriesControlPanelCommandType.Mode2ReqUTCDateTimeType)
        {
        }

        /// <summary>
        /// Returns an empty string instead of the base null, without reading response.
        /// </summary>
        public override string ParseResponse(byte[] response)
        {
            string retVal = string.Empty;
            return retVal;
        }
    }
}
