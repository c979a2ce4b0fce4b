/*
 * A status item that carries only an entry count. Marshal writes the type byte and the count,
 * truncated to one byte. Unmarshal reads the count back from the entry-count position.
 */
using System;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface {
	public class ConfidenceMessage : StatusItem {
		private int m_entries;

		public int Entries {
			get { return m_entries; }
		}

		public override byte[] Marshal {
			get {
				byte[] ret = new byte[2];
				ret[0] = (byte)StatusItemDataType.ConfidenceMessages;
				ret[1] = (byte)m_entries;
                return ret;
            }
        }

		public override bool Unmarshal(byte[] data) {
			Boolean b = false;

			if (data != null && data.Length > 1) {
				b = true;
				m_entries = data[(byte)StatusItemMessagePart.ITEM_ENTRIES];
			}

			return b;
		}

		public override int Length {
			// Two bytes on the wire: the type byte plus the count byte.
			get { return base.Length + 1; }
		}

		public ConfidenceMessage(int entries)
			: base(StatusItemDataType.ConfidenceMessages) {
			m_entries = entries;
		}

		public ConfidenceMessage()
			: base(StatusItemDataType.ConfidenceMessages) {
		}
	}
}
