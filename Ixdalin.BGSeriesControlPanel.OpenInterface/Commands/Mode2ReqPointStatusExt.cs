using System;
using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// The message requests the state for the specified point (CE-NPA-01 PTI-MID-2)
    /// 
    /// Panel will return a PointStatusExt message.
    /// </summary>
    internal class Mode2ReqPointStatusExt : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// Gets the points for which the state is requested
        /// </summary>
        private ushort[] m_points;
        /// <summary>
        /// Two bytes per point, matching the big-endian pairs written in Marshal.
        /// </summary>
        public override byte Length { get { return (byte)(base.Length + 2 * m_points.Length); } }

        public override byte[] Marshal
        {
            get
            {
                byte[] tempPoints = new byte[m_points.Length * 2];
                for (int i = 0; i < m_points.Length * 2; i += 2)
                {
                    // High byte first: point 258 (0x0102) is sent as 0x01, 0x02.
                    tempPoints[i] = (byte)(m_points[i / 2] >> 8);
                    tempPoints[i + 1] = (byte)(m_points[i / 2]);
                }
                return base.Marshal.Concat(tempPoints).ToArray();
            }
        }
        public Mode2ReqPointStatusExt(ushort[] points)
            :
            base(BGSeriesControlPanelCommandType.Mode2ReqPointStatusExtType)
        {
            // A private copy is taken so later changes to the caller's array do not alter the
            // request; a null array throws here.
            m_points = new ushort[points.Length];
            // BlockCopy counts bytes, not elements, hence two bytes per ushort.
            Buffer.BlockCopy(points, 0, m_points, 0, points.Length * 2);
        }
    }
}
