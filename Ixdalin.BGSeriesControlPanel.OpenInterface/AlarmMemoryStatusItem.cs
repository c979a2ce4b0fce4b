/*
 * Carries alarm-memory summary counts as one status item, where each entry is a priority byte plus
 * a 16-bit alarm count. Marshal writes the item type byte, an entry count byte and three bytes per
 * entry. Unmarshal reads the same layout back, starting at the entry count. Length gives the
 * item's byte size, so a containing message can step to the next item.
 */
using System;
using System.Collections.Generic;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface {
	public class AlarmMemoryStatusItem : StatusItem {
		/// <summary>
		/// Entries in wire order. The list constructor stores the caller's list itself rather than
		/// a copy, and Unmarshal appends to whatever this list already holds.
		/// </summary>
		private List<AlarmMemoryStateEntry> m_entries = new List<AlarmMemoryStateEntry>();

		public override int Length {
			// Example: two entries give 1 type byte + 1 count byte + 6 = 8 bytes, which matches
			// what Marshal produces.
			get { return base.Length + 1 + (3 * m_entries.Count); }
		}

		public override bool Unmarshal(byte[] data) {
			Boolean b = false;

			if (data != null && data.Length > 1) {
				b = true;
				Byte item_entries = data[(byte)StatusItemMessagePart.ITEM_ENTRIES];
				Int32 dataOffset = (byte)StatusItemMessagePart.ITEM_DATA;
				Byte[] tempdata = new Byte[data.Length];

				for (Byte no = 0; no < item_entries; no++) {
					// Each pass moves the unread tail of data to index 0 of tempdata, so the entry
					// parser reads its three bytes from the start of its buffer.
					Array.Copy(data, dataOffset, tempdata, 0, data.Length - dataOffset);
					AlarmMemoryStateEntry entry = new AlarmMemoryStateEntry();

					if (entry.Unmarshal(tempdata)) {
						dataOffset = dataOffset + AlarmMemoryStateEntry.Length;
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

				list.Add((byte)StatusItemDataType.AlarmMemorySummaryState);
				list.Add((byte)m_entries.Count);

				foreach (AlarmMemoryStateEntry entry in m_entries) {
					list.AddRange(entry.Marshal);
				}

				return list.ToArray();
			}
		}

		public class AlarmMemoryStateEntry {
			#region variables
			private Byte m_priority;
			private UInt16 m_alarmCount;
			#endregion

			#region getter/setter
			public Byte Priority {
				get { return m_priority; }
			}

			public UInt16 AlarmCount {
				get { return m_alarmCount; }
			}

			public static int Length {
				get { return 3; }
			}

			public Byte[] Marshal {
				get {
					// Example: priority 2 and count 300 (0x012C) become 02 01 2C, with the count
					// high byte first.
					return new Byte[] { Priority, (Byte)(AlarmCount >> 8), (Byte)(AlarmCount) };
				}
			}

			public Boolean Unmarshal(Byte[] data) {
				Boolean b = false;

				if (data != null && data.Length >= 3) {
					b = true;

					m_priority = data[0];
					m_alarmCount = (UInt16)((data[1] << 8) | data[2]);

				}
				return b;
			}
			#endregion

			public AlarmMemoryStateEntry(Byte priority, UInt16 count) {
				m_priority = priority;
				m_alarmCount = count;
			}

			public AlarmMemoryStateEntry() {
			}
		}

		public AlarmMemoryStatusItem(List<AlarmMemoryStateEntry> entries)
			: base(StatusItemDataType.AlarmMemorySummaryState) {
			m_entries = entries;
		}

		public AlarmMemoryStatusItem()
			: base(StatusItemDataType.AlarmMemorySummaryState) {
		}
	}
}
