/*
 * Reports which areas are on or off as one status item. The layout is the item type byte, an entry
 * count byte, then for each entry a big-endian area number and one status byte. The server builds
 * single-entry items from area change events. Unmarshal parses received bytes through the nested
 * entry class, moving three bytes per entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface {
	public class AreaOnOffStatusItem : StatusItem {
		/// <summary>
		/// Entries in wire order. The list constructor keeps the caller's list, so later changes to
		/// that list show up in Marshal and Length.
		/// </summary>
		private List<AreaOnOffStateEntry> m_entries = new List<AreaOnOffStateEntry>();

		public ReadOnlyCollection<AreaOnOffStateEntry> Entries {
			// The result is a read-only wrapper over the live list, not a snapshot.
			get { return m_entries.AsReadOnly(); }
		}

		public override int Length {
			get { return base.Length + 1 + (3 * m_entries.Count); }
		}

		public override bool Unmarshal(byte[] data) {
			Boolean b = false;

			if (data != null && data.Length > 1) {
				// A count of zero still returns true. If an entry fails to parse, parsing stops
				// and the entries read before it stay in m_entries.
				b = true;
				Byte item_entries = data[(byte)StatusItemMessagePart.ITEM_ENTRIES];
				Int32 dataOffset = (byte)StatusItemMessagePart.ITEM_DATA;
				Byte[] tempdata = new Byte[data.Length];

				for (Byte no = 0; no < item_entries; no++) {
					Array.Copy(data, dataOffset, tempdata, 0, data.Length - dataOffset);
					AreaOnOffStateEntry entry = new AreaOnOffStateEntry();

					if (entry.Unmarshal(tempdata)) {
						dataOffset = dataOffset + AreaOnOffStateEntry.Length;
						m_entries.Add(entry);
					}
					else {
						b = false;
						break;
					}
				}
			}

			return b;
		}

		public override byte[] Marshal {
			get {
				List<byte> list = new List<byte>();

				list.Add((byte)StatusItemDataType.AreaOnOffState);
				list.Add((byte)m_entries.Count);

				foreach (AreaOnOffStateEntry entry in m_entries) {
					list.AddRange(entry.Marshal);
				}

				return list.ToArray();
			}
		}

		public class AreaOnOffStateEntry {
			private UInt16 m_AreaNumber;
			private AreaStatus m_AreaStatus;

			public UInt16 AreaNumber {
				get { return m_AreaNumber; }
			}
			public AreaStatus AreaStatus {
				get { return m_AreaStatus; }
			}

			public static int Length {
				get { return 3; }
			}

			public Byte[] Marshal {
				get {
					// Example: area 258 (0x0102) becomes 01 02, followed by the status value cast
					// to a byte.
					return new Byte[] { (Byte)(AreaNumber >> 8), (Byte)(AreaNumber), (Byte)(AreaStatus) };
				}
			}

			public Boolean Unmarshal(Byte[] data) {
				Boolean b = false;

				if (data != null && data.Length >= 3) {
					b = true;
					// Reverses Marshal. The enum cast accepts any byte value for the status.
					m_AreaNumber = (UInt16)(data[0] << 8 | data[1]);
					m_AreaStatus = (AreaStatus)data[2];
				}

				return b;
			}

			public AreaOnOffStateEntry(UInt16 areaNumber, AreaStatus onOff) {
				m_AreaNumber = areaNumber;
				m_AreaStatus = onOff;
			}

			public AreaOnOffStateEntry() {
			}
		}

		public AreaOnOffStatusItem(List<AreaOnOffStateEntry> entries)
			: base(StatusItemDataType.AreaOnOffState) {
			m_entries = entries;
		}

		public AreaOnOffStatusItem()
			: base(StatusItemDataType.AreaOnOffState) {
		}
	}
}
