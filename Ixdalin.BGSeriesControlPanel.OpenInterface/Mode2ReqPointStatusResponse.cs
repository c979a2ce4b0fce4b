using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    /// <summary>
    /// Handles command Mode2ReqPointStatusType.
    /// </summary>
    public class Mode2ReqPointStatusResponse : BGSeriesControlPanelResponse
    {
        /// <summary>The point status per point requested in the command.</summary>
        public Dictionary<UInt16, PointStatus> PointStatus
        {
            // The class is public and this returns the live dictionary, so outside code can modify
            // it.
            get { return m_pointStatus; }
        }

        /// <summary>See property PointStatus</summary>
        private Dictionary<UInt16, PointStatus> m_pointStatus = new Dictionary<UInt16, PointStatus>();

        /// <summary>
        /// Constructor taking raw Data and command.
        /// </summary>
        /// <param name="cmd">Intrusion Client command that generated this response.</param>
        /// <param name="rawAnswer">The Data received from the Intrusion Client for the noted command.</param>
        public Mode2ReqPointStatusResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
            // rawAnswer[3-4] = Point1Id, [5] = PointStatus, [6-7], [8] = ... rawAnswer[3-4] + any number of 3 bytes triples (max 60 points)

            // extract point and status
            if (this.ValidResponse && rawAnswer != null && rawAnswer.Length > 3 )
            {
                // The loop reads as many complete 3-byte records as the array holds, with no cap
                // on the count. It needs at least 6 bytes to run once, so an answer of 4 or 5
                // bytes yields an empty dictionary.
                for (int offset = 0; offset + 5 < rawAnswer.Length; offset += 3)
                {
                    // The point number is big-endian: bytes 0x00, 0x2A give 42.
                    UInt16 pointNumber = (UInt16)((rawAnswer[offset + 3] << 8) | rawAnswer[offset + 4]);
                    // The cast is not range-checked, so undefined values pass through as numbers.
                    PointStatus status = (PointStatus)rawAnswer[offset + 5];
                    // A duplicate point number makes Dictionary.Add throw ArgumentException out of
                    // the constructor.
                    m_pointStatus.Add(pointNumber, status);
                } 
            }
        }

        /// <summary>
        /// Returns point number and status of each point, or the base class string for an invalid response.
        /// </summary>
        /// <returns>Formatted string containing point and point status.</returns>
        public override string ToString()
        {
            StringBuilder log = new StringBuilder();

            if (this.ValidResponse)
            {
                foreach (var status in m_pointStatus)
                {
                    // Every entry ends with ", ".
                    log.Append(string.Format(CultureInfo.CurrentCulture, "Point#{0}: {1}, ", status.Key, status.Value));
                }
            }
            else
                log.Append(base.ToString());

            return log.ToString();
        }
    }
}
