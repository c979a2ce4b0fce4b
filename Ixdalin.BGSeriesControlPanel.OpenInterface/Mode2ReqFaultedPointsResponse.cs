using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using Ixdalin.BGSeriesControlPanel.OpenInterface.Commands;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    /// <summary>
    /// Handles command Mode2ReqFaultedPointsType.
    /// </summary>
    internal class Mode2ReqFaultedPointsResponse : BGSeriesControlPanelResponse
    {
        private List<UInt16> m_faultedPoints = new List<UInt16>();

        /// <summary>
        /// Constructor taking raw Data and command.
        /// </summary>
        /// <param name="cmd">Intrusion Client command that generated this response.</param>
        /// <param name="rawAnswer">The Data received from the Intrusion Client for the noted command.</param>
        public Mode2ReqFaultedPointsResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
            // rawAnswer[3-10] = list of bitmaps
            // create a list with all points that are faulted, points 1 .. 64 from left to right.
            if (this.ValidResponse)
            {
                // for each byte
                for (int ind = 0; ind < rawAnswer.Length - 3; ind++)
                {
                    // process each bit in the byte
                    for (int bitInd = 1; bitInd <= 8; bitInd++)
                    {
                        // Bits are tested from the top down: bitInd 1 shifts by 7, so the most
                        // significant bit of each byte is the lowest point number in that byte.
                        if ((rawAnswer[ind + 3] >> (8 - bitInd) & 0x01) == 1)
                        {
                            // Point numbers are 1-based, ind * 8 + bitInd. For example, 0x80 in
                            // rawAnswer[4] (ind 1) gives point 9. Every byte after the header is
                            // scanned, so a longer answer yields points above 64.
                            m_faultedPoints.Add((UInt16)((ind * 8) + bitInd));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the list of faulted points.
        /// </summary>
        /// <returns>Formatted string containing the faulted point numbers.</returns>
        public override string ToString()
        {
            StringBuilder log = new StringBuilder();
            // An empty list prints "Faulted points: " with nothing after it.
            log.Append(string.Format(CultureInfo.CurrentCulture, "Faulted points: {0}", string.Join(",", m_faultedPoints)));

            return log.ToString();
        }
    }
}
