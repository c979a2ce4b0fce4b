/*
 * Frames a list of status items as one panel status message: a message type byte, a two-byte
 * big-endian payload length, then the items back to back. Marshal builds that frame. Unmarshal
 * walks the payload, lets StatusItem.CreateStatusItem choose each item's type from its first byte,
 * and advances by that item's Length.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface {
	public class PanelStatusMessage {
		private UInt16 m_length;
		private List<StatusItem> m_statusItems = new List<StatusItem>();

		public ReadOnlyCollection<StatusItem> StatusItems {
			get { return new ReadOnlyCollection<StatusItem>(m_statusItems); }
		}

		public virtual UInt16 Length {
			get { return m_length; }
		}

		public virtual Byte[] Marshal {
			get {
				List<byte> list = new List<byte>();

				list.Add((Byte)MessageType.PanelStatus);
				list.Add(0);
				list.Add(0);

				foreach (StatusItem item in m_statusItems) {
					list.AddRange(item.Marshal);
				}

				Byte[] ret = list.ToArray();

				// The length counts the bytes after the three-byte header. Example: one six-byte
				// configuration change item gives a 9-byte frame with 00 06 here.
				ret[(byte)BGSeriesControlPanelMessagePart.LENGTH_H] = (byte)((ret.Length-3) >> 8);
				ret[(byte)BGSeriesControlPanelMessagePart.LENGTH_L] = (byte)((ret.Length-3));

				return ret;
			}
		}

		public virtual Boolean Unmarshal(Byte[] data) {
			Boolean b = false;

			if (data != null && data.Length >= 3 && data[(byte)BGSeriesControlPanelMessagePart.MESSAGETYPE] == (Byte)MessageType.PanelStatus) {
				b = true;
				// m_length holds the whole frame size, with the header included.
				m_length = (UInt16)(((data[(byte)BGSeriesControlPanelMessagePart.LENGTH_H] << 8) | data[(byte)BGSeriesControlPanelMessagePart.LENGTH_L]) + 3);

				if (m_length > 0) {
					Byte[] tempdata = new Byte[m_length];
					Int32 dataOffset = 3;

					while (dataOffset < m_length && dataOffset < data.Length) {
						// Copies the bytes from dataOffset up to the frame end, or up to the
						// buffer end if the buffer is shorter, into tempdata starting at index 0.
						Array.Copy(data, dataOffset, tempdata, 0, Math.Min((Int32)m_length, data.Length) - dataOffset);
						StatusItem item = StatusItem.CreateStatusItem(tempdata);

						// An unknown item type or a zero Length ends parsing with false. Items
						// already read stay in the list.
						if (item != null && item.Length > 0) {
							m_statusItems.Add(item);
							dataOffset += item.Length;
						}
						else {
							b = false;
							break;
						}
					}
				}
			}
			return b;
		}

		public void AddStatusItem(StatusItem item) {
			m_statusItems.Add(item);
		}

		public static int GetLength(byte[] rawData) {
			if (rawData == null)
				throw new ArgumentNullException("rawData");

			if (rawData.Length < 3)
				throw new ArgumentException("Should contain at least 3 bytes", "rawData");

			// Returns the payload length without the three header bytes, unlike the Length
			// property after Unmarshal, which includes them.
			return (rawData[(byte)BGSeriesControlPanelMessagePart.LENGTH_H] << 8) | rawData[(byte)BGSeriesControlPanelMessagePart.LENGTH_L];
		}
	}
}
