using System.Globalization;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    /// <summary>
    /// Handles command Mode2ReqProtocolVersionType.
    /// </summary>
    internal class Mode2ReqProtocolVersionResponse : BGSeriesControlPanelResponse
    {
        byte ProtocolVersionMajor;
        byte ProtocolVersionMinor;
        byte ProtocolVersionMicroLSB;
        byte ProtocolVersionMicroMSB;

        /// <summary>
        /// Overrides Length with size of the specific response.
        /// </summary>
        public override byte Length
        {
            get
            {
                // Adds the 4 version bytes to the base length. The byte cast wraps if the sum
                // exceeds 255.
                return (byte)(base.Length + 4); // version major + version minor + version micro (2 bytes)
            }
        }

        /// <summary>
        /// Constructor taking raw command Data and command.
        /// </summary>
        /// <param name="cmd">The command that was sent to the IntrusionClient that generated this Response.</param>
        /// <param name="rawAnswer">The data received from the IntrusionClient for the noted command.</param>
        public Mode2ReqProtocolVersionResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
            // Indices 3 to 6 must exist. A valid answer shorter than 7 bytes leaves all four
            // fields at 0.
            if (this.ValidResponse && rawAnswer != null && rawAnswer.Length >= 7)
            {
                ProtocolVersionMajor = rawAnswer[3];
                ProtocolVersionMinor = rawAnswer[4];
                // The micro version is stored LSB first (index 5), then MSB (index 6).
                ProtocolVersionMicroLSB = rawAnswer[5];
                ProtocolVersionMicroMSB = rawAnswer[6];
            }
        }

        /// <summary>
        /// Override to string to return relevant response information.
        /// </summary>
        /// <returns>Formatted string containing the protocol version returned by the IntrusionClient.</returns>
        public override string ToString()
        {
            // Returned only when ValidResponse is false. A valid but short answer prints 0.0.00.
            string result = "Invalid response";

            if (this.ValidResponse)
            {
                // MSB and LSB are printed as separate decimals joined together, not as one 16-bit
                // value. Major 3, minor 1, MSB 0, LSB 12 gives "3.1.012".
                result = string.Format(CultureInfo.CurrentCulture, "Automation Protocol version {0}.{1}.{2}{3}",
                                        (int)ProtocolVersionMajor, (int)ProtocolVersionMinor,
                                        (int)ProtocolVersionMicroMSB, (int)ProtocolVersionMicroLSB);
            }

            return result;
        }
    }
}
