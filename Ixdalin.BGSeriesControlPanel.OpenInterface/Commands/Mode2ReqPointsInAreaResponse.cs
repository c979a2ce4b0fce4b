/*
 * Turns the panel's points-in-area answer into a list of point numbers by reading every byte from
 * index 3 onward as an 8-bit mask. The list constructor instead stores the given points and builds
 * the mask that Length and Marshal send.
 */
using System.Collections.ObjectModel;
using System.Globalization;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// Request points in area response
    /// </summary>
    public class Mode2ReqPointsInAreaResponse : BGSeriesControlPanelResponse
    {
        /// <summary>
        /// Only the list constructor fills this mask; a parsed instance keeps it empty, so its
        /// Length and Marshal add no mask bytes.
        /// </summary>
        private readonly byte[] m_pointsMask = Array.Empty<byte>();
        private readonly List<ushort> m_points = new List<ushort>();
        public ReadOnlyCollection<ushort> Points => m_points.AsReadOnly();

        public Mode2ReqPointsInAreaResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
            if (ValidResponse && rawAnswer != null && rawAnswer.Length > 3)
            {
                for (int i = 0; i < (rawAnswer.Length - 3); i++)
                {
                    for (int maskBit = 1; maskBit <= 8; maskBit++)
                    {
                        // Bits are read from the most significant down, and bit maskBit of mask
                        // byte i gives point i*8 + maskBit. A first byte of 0xA0 yields points 1
                        // and 3; a second byte of 0x01 yields point 16.
                        if (((rawAnswer[i + 3] >> (8 - maskBit)) & 0x01) == 1)
                            m_points.Add((ushort)(i * 8 + maskBit));
                    }
                }
            }
        }

        public Mode2ReqPointsInAreaResponse(List<ushort> points)
            : base(
          BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType
            .Mode2ReqPointsInAreaType, ResponseType.MoreDataFollows,
          NakErrorType.NoError)
        {
            // Stores the caller's list itself, so Points is a read-only view over that same list.
            m_points = points;
            m_pointsMask = BGSeriesControlPanelHelpers.ListToMask(m_points);
        }

        public override byte Length
        {
            get
            {
                byte len = base.Length;
                len += (byte)m_pointsMask.Length;

                return len;
            }
        }

        public override byte[] Marshal
        {
            get
            {
                byte[] data = base.Marshal;
                data = data.Concat(m_pointsMask).ToArray();

                return data;
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "Points in area: {0}", string.Join(",", m_points));
        }
    }
}
