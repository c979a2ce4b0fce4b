namespace Ixdalin.System2SystemAdapter.S2SAdapterLibrary
{
	using System;
	using System.Collections.Generic;
	using S2SInterfaces;
	using ConfigurationInterface;
	using ConfigurationInterface.SystemProperties;

	/// <summary>
	/// Event data argument class for OnActionRequest event. It holds Type and Name information about device and action from a request.
	/// </summary>
	public class ActionRequestEventArgs : EventArgs
	{
		/// <summary>
		/// None of the values are checked, so any of them may be null.
		/// </summary>
		private readonly string m_deviceType;
		private readonly string m_actionType;
		private readonly string m_deviceName;
		private readonly string m_actionName;
		private readonly global::System.Collections.Generic.ICollection<global::Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties.SystemProperty> m_actionProperties;

		/// <summary>
		/// Gets the device type.
		/// </summary>
		public string DeviceType
		{
			get { return m_deviceType; }
		}
		
		/// <summary>
		/// Gets the action type.
		/// </summary>
		public string ActionType
		{
			get { return m_actionType; }
		}
		
		/// <summary>
		/// Gets the device name.
		/// </summary>
		public string DeviceName
		{
			get { return m_deviceName; }
		}
		
		/// <summary>
		/// Gets the action name.
		/// </summary>
		public string ActionName
		{
			get { return m_actionName; }
		}

		/// <summary>
		/// Gets the ICollection of action properties.
		/// </summary>
		public global::System.Collections.Generic.ICollection<global::Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties.SystemProperty> ActionProperties
		{
			get { return m_actionProperties; }
		}

		/// <summary>
		/// Constructor class of ActionRequestEventArgs.
		/// </summary>
		/// <param name="deviceType">The device type.</param>
		/// <param name="deviceName">The device name.</param>
		/// <param name="actionType">The action type.</param>
		/// <param name="actionName">The action name.</param>
		/// <param name="actionProperties">The ICollection of action properties.</param>
		public ActionRequestEventArgs(string deviceType, string deviceName, string actionType, string actionName, global::System.Collections.Generic.ICollection<global::Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties.SystemProperty> actionProperties)
		{
			// Pass the parameter to the private variables
			m_deviceType = deviceType;
			// The constructor takes device name before action type, so callers must follow the
			// parameter order, not the field order.
			m_actionType = actionType;
			m_deviceName = deviceName;
			m_actionName = actionName;
			// Only the collection reference is stored, so later changes by the caller show through
			// ActionProperties.
			m_actionProperties = actionProperties;
		}
	}
}
