/*
 * Announces a configuration change by sending a 32-bit CRC as a six-byte status item. The layout
 * is the type byte, a fixed entry count of 1, then the CRC big-endian. The server sends one when
 * the panel raises ConfigurationChanged.
 */
using System;
using System.Collections.Generic;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface {
	public class ConfigurationChangeStatusItem : StatusItem {
		private UInt32 m_crc;

		public UInt32 Crc {
			get { return m_crc; }
		}

		public override int Length {
			get { return base.Length + 1 + 4; }
		}

		public override bool Unmarshal(byte[] data) {
			Boolean b = false;

			// Needs at least six bytes and a count of exactly 1. Any other input leaves Crc
			// unchanged.
			if (data != null && data.Length > 5 && data[(byte)StatusItemMessagePart.ITEM_ENTRIES] == 1) {
				m_crc = (UInt32)(data[2] << 24 | data[3] << 16 | data[4] << 8 | data[5]);
				b = true;
			}

			return b;
		}

		public override byte[] Marshal {
			get {
				List<byte> list = new List<byte>();

				list.Add((byte)StatusItemDataType.ConfigurationChangeState);
				list.Add(1);
				// Example: CRC 0x12345678 is written as 12 34 56 78.
				list.Add((byte)(Crc >> 24));
				list.Add((byte)(Crc >> 16));
				list.Add((byte)(Crc >> 8));
				list.Add((byte)(Crc));

				return list.ToArray();
			}
		}

		public ConfigurationChangeStatusItem(uint crc)
			: base(StatusItemDataType.ConfigurationChangeState) {
			m_crc = crc;
		}

		public ConfigurationChangeStatusItem()
			: base(StatusItemDataType.ConfigurationChangeState) {
		}
	}
}
