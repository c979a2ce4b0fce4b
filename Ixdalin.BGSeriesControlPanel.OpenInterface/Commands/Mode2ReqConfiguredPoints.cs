/*
 * Pairs the configured-points request, which sends only its command type, with its reply. The
 * reply keeps the points as 16-bit numbers. Parsing copies the mask bytes after the three-byte
 * header and lets BGSeriesControlPanelHelpers.MaskToUInt16Array turn them into numbers. Building
 * from a list instead computes the mask with ListToMask, and Length and Marshal use that mask.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2ReqConfiguredPoints : BGSeriesControlPanelCommand
    {
        public Mode2ReqConfiguredPoints() :
          base(BGSeriesControlPanelCommandType.Mode2ReqConfiguredPointsType)
        {
        }
    }

    public class Mode2ReqConfiguredPointsResponse : BGSeriesControlPanelResponse
    {
        public ReadOnlyCollection<UInt16> ConfiguredPoints { get { return m_configuredPoints.AsReadOnly(); } }

        public override byte Length
        {
            get
            {
                return (byte)(base.Length + m_pointsMask.Length);
            }
        }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal.Concat(m_pointsMask).ToArray();
            }
        }

        private byte[] m_pointsMask = Array.Empty<byte>();
        private List<UInt16> m_configuredPoints = new List<UInt16>();

        public Mode2ReqConfiguredPointsResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer) :
          base(cmd, rawAnswer)
        {
            // Needs at least one mask byte beyond the header, otherwise the point list stays
            // empty; a 7-byte answer yields a 4-byte mask copied from indices 3 to 6.
            if (ValidResponse && rawAnswer != null && rawAnswer.Length > 3)
            {
                byte[] pointsMask = new byte[rawAnswer.Length - 3];
                Array.Copy(rawAnswer, 3, pointsMask, 0, rawAnswer.Length - 3);
                m_configuredPoints = BGSeriesControlPanelHelpers.MaskToUInt16Array(pointsMask);
            }
        }

        public Mode2ReqConfiguredPointsResponse(List<UInt16> configuredPoints)
          : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqConfiguredPointsType, ResponseType.MoreDataFollows, NakErrorType.NoError)
        {
            // Stored by reference, with the mask computed once from it.
            m_configuredPoints = configuredPoints;
            m_pointsMask = BGSeriesControlPanelHelpers.ListToMask(m_configuredPoints);
        }

        public override string ToString()
        {
            // Returned whenever the list is empty, which includes every answer that failed the
            // ValidResponse check.
            string ret = "No Configured points";
            if (m_configuredPoints.Count > 0)
            {
                ret = string.Format(System.Globalization.CultureInfo.CurrentCulture
                    , "Configured points: {0}", string.Join(",", m_configuredPoints));
            }
            return ret;
        }
    }
}
