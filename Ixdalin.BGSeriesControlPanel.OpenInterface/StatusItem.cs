/*
 * Base type for status items in a panel status message, and the factory that turns raw item bytes
 * into the matching subclass. Subclasses override Marshal, Unmarshal and Length. The base returns
 * null, false and 1, where 1 counts the item type byte that Length overrides add their own bytes
 * to.
 */
using System;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface {
	public class StatusItem {
		private StatusItemDataType m_itemType;

		#region getter/setter
		public StatusItemDataType ItemType {
			get { return m_itemType; }
		}

		public virtual Byte[] Marshal {
			get { return null; }
		}

		public virtual Boolean Unmarshal(Byte[] data) {
			return false;
		}

		public virtual int Length {
			get { return 1; }
		}

		protected StatusItem(StatusItemDataType type) {
			m_itemType = type;
		}

		#endregion getter/setter

		public static StatusItem CreateStatusItem(Byte[] data) {
			StatusItem item = null;

			if (data != null && data.Length > 1) {
				// The first byte selects the subclass. An unrecognized type value leaves item
				// null.
				switch ((StatusItemDataType)data[0]) {
					case StatusItemDataType.ConfidenceMessages:
						item = new ConfidenceMessage();
						break;
					case StatusItemDataType.AlarmMemorySummaryState:
						item = new AlarmMemoryStatusItem();
						break;
					case StatusItemDataType.EventLogEntries:
						item = new EventLogEntriesStatusItem();
						break;
					case StatusItemDataType.ConfigurationChangeState:
						item = new ConfigurationChangeStatusItem();
						break;
					case StatusItemDataType.AreaOnOffState:
						item = new AreaOnOffStatusItem();
						break;
					case StatusItemDataType.AreaReadyState:
						item = new AreaReadyStatusItem();
						break;
					case StatusItemDataType.OutputState:
						item = new OutputStateStatusItem();
						break;
					case StatusItemDataType.PointState:
						item = new PointStateStatusItem();
						break;
					case StatusItemDataType.DoorState:
						item = new DoorStateStatusItem();
						break;
					case StatusItemDataType.WalkTestState:
						item = new WalkTestPointStatusItem();
						break;
				}
				if (item != null) {
					// The Unmarshal result is not checked here, so callers get an item even when
					// parsing failed. PanelStatusMessage only tests for null and a positive
					// Length.
					item.Unmarshal(data);
				}
			}
			return item;
		}
	}
}
