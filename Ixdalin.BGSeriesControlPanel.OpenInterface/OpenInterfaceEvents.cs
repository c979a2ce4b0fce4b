/*
 * Immutable argument types for the panel's change events. Each carries the changed item's number
 * and its new state, or, for configuration changes, a CRC. The server's handlers copy these values
 * into single-entry status items and send them to the connected client.
 */
using System;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface {
	public class PointStateChangedEventArgs : EventArgs {
		private UInt16 m_nr;
		private PointStatus m_state;

		public UInt16 Number {
			get { return m_nr; }
		}

		public PointStatus State {
			get { return m_state; }
		}

		public PointStateChangedEventArgs(UInt16 pointNr, PointStatus state) {
			m_nr = pointNr;
			m_state = state;
		}
	}

	public class OutputStateChangedEventArgs : EventArgs {
		private UInt16 m_nr;
		private OutputStatus m_state;

		public UInt16 Number {
			get { return m_nr; }
		}

		public OutputStatus State {
			get { return m_state; }
		}

		public OutputStateChangedEventArgs(UInt16 ouputNr, OutputStatus state) {
			m_nr = ouputNr;
			m_state = state;
		}
	}

	public class DoorStateChangedEventArgs : EventArgs {
		private UInt16 m_nr;
		/// <summary>
		/// Door state is a raw byte rather than an enum. It is handed as is to the DoorStateEntry
		/// constructor.
		/// </summary>
		private byte m_state;

		public UInt16 Number {
			get { return m_nr; }
		}

		public byte State {
			get { return m_state; }
		}

		public DoorStateChangedEventArgs(UInt16 doorNumber, byte state) {
			m_nr = doorNumber;
			m_state = state;
		}
	}

	public class AreaStateChangedEventArgs : EventArgs {
		private UInt16 m_nr;
		private AreaStatus m_state;

		public UInt16 Number {
			get { return m_nr; }
		}

		public AreaStatus State {
			get { return m_state; }
		}

		public AreaStateChangedEventArgs(UInt16 areaNumber, AreaStatus state) {
			m_nr = areaNumber;
			m_state = state;
		}
	}

	public class ConfigurationChangedEventArgs : EventArgs {
		/// <summary>
		/// The value that ConfigurationChangeStatusItem sends as its four CRC bytes.
		/// </summary>
		private UInt32 m_crc;

		public UInt32 CRC {
			get { return m_crc; }
		}

		public ConfigurationChangedEventArgs(UInt32 crc) {
			m_crc = crc;
		}
	}
}
