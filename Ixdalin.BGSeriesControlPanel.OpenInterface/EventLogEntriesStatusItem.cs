/*
 * Transports event-log text lines as a status item: a type byte, an entry count byte, then each
 * entry in a variable-length layout. An entry holds 18 bytes of big-endian numeric fields, an
 * ASCII contact id with a NUL, a two-byte text length, and the ASCII text with a NUL. Because
 * entries differ in size, Length and Unmarshal step through the data by each entry's own Length,
 * which depends on its TextLength. SendEventLog builds entries from text alone, so their numeric
 * fields keep the field defaults.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Globalization;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface {
	public class EventLogEntriesStatusItem : StatusItem {
		private List<EventLogEntry> m_entries = new List<EventLogEntry>();

		public ReadOnlyCollection<EventLogEntry> Entries {
			get { return m_entries.AsReadOnly(); }
		}

		public override int Length {
			get {
				int length = 1; //length of ENTRY in bytes

				foreach (EventLogEntry entry in m_entries) {
					length += entry.Length;
				}
				// Example: one entry with the text "Alarm", after its Marshal has run, gives 1 + 1
				// + 31 = 33.
				return base.Length + length;
			}
		}

		public override byte[] Marshal {
			get {
				List<byte> list = new List<byte>();

				list.Add((byte)StatusItemDataType.EventLogEntries);
				// The count is truncated to one byte.
				list.Add((byte)m_entries.Count);

				foreach (EventLogEntry entry in m_entries) {
					list.AddRange(entry.Marshal);
				}

				return list.ToArray();
			}
		}

		public override bool Unmarshal(byte[] data) {
			Boolean b = false;

			if (data != null && data.Length > 1) {
				b = true;
				Byte item_entries = data[(byte)StatusItemMessagePart.ITEM_ENTRIES];
				Int32 dataOffset = (byte)StatusItemMessagePart.ITEM_DATA;
				Byte[] tempdata = new Byte[data.Length];

				for (Byte no = 0; no < item_entries; no++) {
					Array.Copy(data, dataOffset, tempdata, 0, data.Length - dataOffset);
					EventLogEntry entry = new EventLogEntry();

					if (entry.Unmarshal(tempdata)) {
						// entry.Length uses the TextLength just parsed, so the offset lands on the
						// start of the next entry.
						dataOffset = dataOffset + entry.Length;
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

		public EventLogEntriesStatusItem(List<EventLogEntry> entries)
			: base(StatusItemDataType.EventLogEntries) {
			m_entries = entries;
		}

		public EventLogEntriesStatusItem()
			: base(StatusItemDataType.EventLogEntries) {
		}

		public override string ToString() {
			// Create a string builder for a bit more efficient addition
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(string.Format(CultureInfo.CurrentCulture, "EventLogEntriesStatusItem with {0} items: ", m_entries.Count));


			foreach (EventLogEntry entry in m_entries) {
				sb.AppendLine(entry.ToString());
			}

			return sb.ToString();
		}

		public class EventLogEntry {
			/// <summary>
			/// These are the field defaults that an entry built from text keeps. The text
			/// constructor sets only the event string.
			/// </summary>
			private UInt32 m_EventLogNumber = 2864434397;
			private UInt16 m_EventId = 1024;
			private UInt16 m_AreaNumber = 1;
			private UInt16 m_Parm1;
			private UInt16 m_Parm2;
			private UInt16 m_Parm3;
			private uint m_timestamp = 3721182122;
			private Boolean m_isNew;
			private String m_contactId = "1300";
			/// <summary>
			/// Includes the trailing NUL. Only Marshal and Unmarshal set it, so a new entry reports
			/// a Length of 25 until one of them runs.
			/// </summary>
			private UInt16 m_TextLength;
			private String m_EventString = String.Empty;

			#region getter/setter
			public UInt32 EventLogNumber {
				get { return m_EventLogNumber; }
			}

			public UInt16 EventId {
				get { return m_EventId; }
			}
			public UInt16 AreaNumber {
				get { return m_AreaNumber; }
			}

			public UInt16 Parameter1 {
				get { return m_Parm1; }
			}
			public UInt16 Parameter2 {
				get { return m_Parm2; }
			}
			public UInt16 Parameter3 {
				get { return m_Parm3; }
			}

			public UInt32 Timestamp {
				get { return m_timestamp; }
			}

			public Boolean IsNew {
				get { return m_isNew; }
			}

			public String ContactId {
				get { return m_contactId; }
			}

			public UInt16 TextLength {
				get { return m_TextLength; }
			}

			public String EventString {
				get { return m_EventString; }
			}

			public int Length {
				// 18 Bytes of data plus 7 Bytes for 'ContactId' and 'TextLength'
				// EventString is variable Length, include trimmed text length and trailing NULL byte.
				get { return 25 + TextLength; }
			}

			public Byte[] Marshal {
				get {
					List<byte> list = new List<byte>(new Byte[] { 
				    (byte)(EventLogNumber >> 24),
                    (byte)(EventLogNumber >> 16),
                    (byte)(EventLogNumber >> 8),
                    (byte)(EventLogNumber),
                    (byte)(EventId >> 8),
                    (byte)(EventId),
                    (byte)(AreaNumber >> 8),
                    (byte)(AreaNumber),
                    (byte)(Parameter1 >> 8),
                    (byte)(Parameter1),
                    (byte)(Parameter2 >> 8),
                    (byte)(Parameter2),
				    (byte)(Parameter3 >>8),
				    (byte)(Parameter3),
				    (byte)(Timestamp >> 24),
				    (byte)(Timestamp >> 16),
				    (byte)(Timestamp >> 8),
				    (byte)(Timestamp) });

					list.AddRange(System.Text.Encoding.ASCII.GetBytes(ContactId));
					list.Add(0);
					// This value is computed as a side effect of the getter. Example: "Alarm"
					// gives 6, and the whole entry is 18 + 4 + 1 + 2 + 5 + 1 = 31 bytes with the
					// default contact id, which equals 25 + 6.
					m_TextLength = (UInt16)(EventString.Length + 1);
					list.Add((byte)(m_TextLength >> 8));
					list.Add((byte)(m_TextLength));
					// For ASCII text, each char becomes one byte, so the byte count agrees with
					// EventString.Length.
					list.AddRange(System.Text.Encoding.ASCII.GetBytes(EventString));
					list.Add(0);

					return list.ToArray();
				}
			}
			#endregion getter/setter

			public Boolean Unmarshal(Byte[] data) {
				Boolean b = false;

				if ((data != null) && (data.Length >= 25)) {
					m_EventLogNumber = (UInt32)(data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3]);
					m_EventId = (UInt16)(data[4] << 8 | data[5]);
					m_AreaNumber = (UInt16)(data[6] << 8 | data[7]);
					m_Parm1 = (UInt16)(data[8] << 8 | data[9]);
					m_Parm2 = (UInt16)(data[10] << 8 | data[11]);
					m_Parm3 = (UInt16)(data[12] << 8 | data[13]);
					m_timestamp = (UInt32)(data[14] << 24 | data[15] << 16 | data[16] << 8 | data[17]);
					m_isNew = (data[18] == '1') ? true : false;
					m_contactId = System.Text.Encoding.UTF8.GetString(data, 18, 4);
					m_TextLength = (UInt16)(data[23] << 8 | data[24]);

					// Success also requires the buffer to hold TextLength bytes after the 25-byte
					// fixed part.
					if (data.Length >= 25 + TextLength) {
						b = true;
					}
					if (TextLength > 0) {
						// Subtracting 1 leaves out the terminating NUL.
						m_EventString = System.Text.Encoding.UTF8.GetString(data, 25, (TextLength - 1));
					}
				}
				return b;
			}

			public EventLogEntry(string eventValue) {
				m_EventString = eventValue;
			}
			public EventLogEntry() {
			}
			public override string ToString() {
				// Create a string builder for a bit more efficient addition
				var sb = new StringBuilder();
				sb.AppendLine(string.Format(CultureInfo.CurrentCulture, "  Id: {0} Txt: \"{1}\"", EventId, EventString));

				return sb.ToString();
			}
		}
	}
}
