/*
 * Builds and parses the request that arms panel areas, and the reply to it. The request payload is
 * one arming-type byte followed by an area bitmask, which BGSeriesControlPanelHelpers converts to
 * and from a list of area numbers. Length, Marshal and Unmarshal all follow that layout after the
 * base command bytes. The reply adds a single status byte read from offset 3 of the raw answer.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2ArmPanelAreas : BGSeriesControlPanelCommand
    {
        public Mode2ArmPanelAreas(ArmingType typeOfArming, List<ushort> areas)
            : base(BGSeriesControlPanelCommandType.Mode2ArmPanelAreasType)
        {
            m_armingType = typeOfArming;
            // The mask is built once here, and the list passed in is not kept. Areas, Length,
            // Marshal and ToString all read the mask back.
            m_areaMask = BGSeriesControlPanelHelpers.ListToMask(areas);
        }

        /// <summary>
        /// Leaves the mask unset, so Unmarshal must run before Length or Marshal is used.
        /// </summary>
        public Mode2ArmPanelAreas()
            : base(BGSeriesControlPanelCommandType.Mode2ArmPanelAreasType)
        {
        }

        public List<ushort> Areas
        {
            get
            {
                return BGSeriesControlPanelHelpers.MaskToUInt16Array(m_areaMask);
            }
        }

        public ArmingType ArmingRequest
        {
            get
            {
                return m_armingType;
            }
        }

        public override byte Length
        {
            // One byte for the arming type plus one byte per mask byte, added to the base length.
            get { return (byte)(base.Length + 1 + m_areaMask.Length); }
        }

        public override byte[] Marshal
        {
            get
            {
                // Wire order is base bytes, then the arming type, then the mask bytes unchanged.
                return base.Marshal.Concat(new byte[] { (byte)m_armingType }.Concat(m_areaMask)).ToArray();
            }
        }

        public override void Unmarshal(byte[] data)
        {
            // Data of three bytes or fewer is ignored and leaves every field as it was.
            if (data != null && data.Length > 3)
            {
                base.Unmarshal(data);

                m_armingType = (ArmingType)data[3];
                var areaMask = new List<byte>();
                // Copies at most CommandLength - 2 mask bytes starting at offset 4, and stops
                // early at the end of data. For example, CommandLength 6 takes bytes 4 to 7 when
                // they are present.
                for (int i = 4; i < (4 + (CommandLength - 2)) && i < data.Length; i++)
                {
                    areaMask.Add(data[i]);
                }
                m_areaMask = areaMask.ToArray();
            }
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, "Mode2ArmPanelAreas: {0} for areas: {1}", m_armingType, string.Join(",", BGSeriesControlPanelHelpers.MaskToUInt16Array(m_areaMask)));
        }

        // fields
        private ArmingType m_armingType;
        private byte[] m_areaMask;
    }

    public class Mode2ArmPanelAreasResponse : BGSeriesControlPanelResponse
    {
        public Mode2ArmPanelAreasResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
            : base(cmd, rawAnswer)
        {
            // The status byte stays 0 when the base rejects the answer or the answer has no byte
            // at offset 3.
            if (this.ValidResponse && rawAnswer is object && rawAnswer.Length > 3)
            {
                m_status = rawAnswer[3];
            }
        }

        public Mode2ArmPanelAreasResponse()
        : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ArmPanelAreasType, ResponseType.Ack, NakErrorType.NoError)
        { }

        public Mode2ArmPanelAreasResponse(ResponseType responseType, NakErrorType errorType)
        : base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ArmPanelAreasType, responseType, errorType)
        { }

        public override byte Length
        {
            get { return (byte)(base.Length + 1); }
        }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal.Concat(new byte[] { m_status }).ToArray();
            }
        }

        private byte m_status;
    }
}
