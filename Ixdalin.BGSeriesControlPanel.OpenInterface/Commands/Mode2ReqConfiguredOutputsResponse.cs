/*
 * Parses and builds the configured-outputs reply. It uses the same bitmask layout as the doors
 * reply but holds 16-bit output numbers. Received answers are decoded bit by bit into numbers. A
 * list given to the second constructor is turned into the mask that Length and Marshal use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2ReqConfiguredOutputsResponse : BGSeriesControlPanelResponse
    {
        public ReadOnlyCollection<UInt16> ConfiguredOutputs { get { return m_configuredOutputs.AsReadOnly(); } }

        private byte[] m_outputsMask = Array.Empty<byte>();
        private List<UInt16> m_configuredOutputs = new List<UInt16>();

        public Mode2ReqConfiguredOutputsResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer) :
          base(cmd, rawAnswer)
        {
            if (ValidResponse && rawAnswer != null)
            {
                // The mask starts at index 3, high bit first: bit j (j = 1 is 0x80) of mask byte i
                // maps to output i * 8 + j, so 0x40 at index 5 is output 18.
                for (int i = 0; i < rawAnswer.Length - 3; i++)
                {
                    for (int j = 1; j <= 8; j++)
                    {
                        if (((rawAnswer[i + 3] >> (8 - j)) & 0x01) == 1)
                        {
                            m_configuredOutputs.Add((UInt16)((i * 8) + j));
                        }
                    }
                }
            }
        }

        public Mode2ReqConfiguredOutputsResponse(List<UInt16> configuredOutputs) :
          base(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqConfiguredOutputsType, ResponseType.MoreDataFollows, NakErrorType.NoError)
        {
            // The list is kept by reference and the mask is fixed here; changing the list
            // afterwards alters ConfiguredOutputs but not what is sent.
            m_configuredOutputs = configuredOutputs;
            m_outputsMask = BGSeriesControlPanelHelpers.ListToMask(m_configuredOutputs);
        }

        public override byte Length
        {
            get
            {
                // Cast to byte, so the base length plus the mask must stay below 256 to be
                // represented.
                return (byte)(base.Length + m_outputsMask.Length);
            }
        }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal.Concat(m_outputsMask).ToArray();
            }
        }
    }
}
