/*
 * Reads and builds the reply that lists which doors are configured. Each payload bit after the
 * three-byte header marks one door. The raw-answer constructor turns that bitmask into door
 * numbers. The list constructor takes door numbers and precomputes the mask with
 * BGSeriesControlPanelHelpers.ListToMask; Length counts that mask and Marshal appends it after the
 * base bytes. ToString prints the number list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2ReqConfiguredDoorsResponse : BGSeriesControlPanelResponse
    {
        /// <summary>
        /// Read-only view over the live list, so later changes to a list passed to the second
        /// constructor show through here.
        /// </summary>
        public ReadOnlyCollection<byte> ConfiguredDoors { get { return m_configuredDoors.AsReadOnly(); } }

        private byte[] m_doorsMask = Array.Empty<byte>();
        private List<byte> m_configuredDoors = new List<byte>();

        public Mode2ReqConfiguredDoorsResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer) :
          base(cmd, rawAnswer)
        {
            if (ValidResponse && rawAnswer != null)
            {
                // Every byte from index 3 on is a mask byte; with fewer than four bytes the bound
                // is zero or negative and the list stays empty. Bit 7 of a byte is its lowest
                // number: 0xA0 at index 3 gives doors 1 and 3, and 0x01 at index 4 gives door 16.
                for (int i = 0; i < rawAnswer.Length - 3; i++)
                {
                    for (int j = 1; j <= 8; j++)
                    {
                        if (((rawAnswer[i + 3] >> (8 - j)) & 0x01) == 1)
                        {
                            m_configuredDoors.Add((byte)((i * 8) + j));
                        }
                    }
                }
            }
        }

        public Mode2ReqConfiguredDoorsResponse(List<byte> configuredDoors) :
          base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqConfiguredDoorsType, ResponseType.MoreDataFollows, NakErrorType.NoError)
        {
            // Keeps the caller's list itself and computes the mask only once here, so Length and
            // Marshal do not follow later edits to that list.
            m_configuredDoors = configuredDoors;
            m_doorsMask = BGSeriesControlPanelHelpers.ListToMask(m_configuredDoors);
        }

        public override byte Length
        {
            get
            {
                return (byte)(base.Length + m_doorsMask.Length);
            }
        }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal.Concat(m_doorsMask).ToArray();
            }
        }

        public override string ToString()
        {
            string ret = "No Configured doors";
            if (m_configuredDoors.Count > 0)
            {
                ret = string.Format(System.Globalization.CultureInfo.CurrentCulture
                    , "Configured doors: {0}", string.Join(",", m_configuredDoors));
            }
            return ret;
        }
    }
}
