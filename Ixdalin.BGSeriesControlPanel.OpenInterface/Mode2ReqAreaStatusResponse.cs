using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    /// <summary>
    /// Handles command Mode2ReqAreaStatusType.
    /// </summary>
    internal class Mode2ReqAreaStatusResponse : BGSeriesControlPanelResponse
    {
        /// <summary>The area status per area requested in the command.</summary>
        public Dictionary<UInt16, AreaStatus> AreaStatus
        {
            // Returns the live dictionary rather than a copy, so callers can change it.
            get { return m_areaStatus; }
        }

        /// <summary>See property AreaStatus</summary>
        private Dictionary<UInt16, AreaStatus> m_areaStatus = new Dictionary<UInt16, AreaStatus>();

        /// <summary>
        /// Constructor taking raw Data and command.
        /// </summary>
        /// <param name="cmd">Intrusion Client command that generated this response.</param>
        /// <param name="rawAnswer">The Data received from the Intrusion Client for the noted command.</param>
        public Mode2ReqAreaStatusResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
            // rawAnswer[3-4] = Area1, [5] = AreaStatus, [6-7], [8] = ... rawAnswer[3-4] + any number of 3 bytes triples
            
            // extract area and status
            if (this.ValidResponse)
            {
                // Each record is 3 bytes starting at index 3. The loop runs only while the whole
                // record fits, so 1 or 2 trailing bytes are ignored. For example, a length of 9
                // gives records at 3 and 6.
                for (int offset = 0; offset + 5 < rawAnswer.Length; offset += 3)
                {
                    // The area number is big-endian: bytes 0x01, 0x02 give 258.
                    UInt16 areaNumber = (UInt16)((rawAnswer[offset + 3] << 8) | rawAnswer[offset + 4]);
                    // The cast does no validation, so a byte with no AreaStatus member is kept as
                    // its raw number.
                    AreaStatus areaStatus = (AreaStatus)rawAnswer[offset + 5];
                    // If the same area appears twice in one response, Dictionary.Add throws
                    // ArgumentException out of the constructor.
                    m_areaStatus.Add(areaNumber, areaStatus);
                } 
            }
        }

        /// <summary>
        /// Returns the area number and status of each area.
        /// </summary>
        /// <returns>Formatted string containing area and area status.</returns>
        public override string ToString()
        {
            StringBuilder log = new StringBuilder();

            foreach (UInt16 area in m_areaStatus.Keys)
            {
                log.Append(string.Format(CultureInfo.CurrentCulture, "Area: {0} status: {1}  ", area, m_areaStatus[area]));
            }

            return log.ToString();
        }
    }
}
