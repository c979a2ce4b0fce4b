namespace Ixdalin.System2SystemAdapter.S2SAdapterLibrary
{
	using global::System;

	/// <summary>
	/// Event data argument class for remote client present status event.
	/// </summary>
	public class RemoteClientAvailableEventArgs : EventArgs
	{
		/// <summary>
		/// The constructor's available argument is stored here and exposed as IsPresent, fixed at
		/// construction.
		/// </summary>
		private readonly bool m_bIsPresent;

		/// <summary>
		/// Gets the status of the present event.
		/// Returns the parameter 'available' value.
		/// </summary>
		public bool IsPresent
		{
			get
			{
				return m_bIsPresent;
			}
		}

		/// <summary>
		/// Constructor class of RemoteClientAvailableEventArgs.
		/// </summary>
		/// <param name="available">An event is available or not.</param>
		public RemoteClientAvailableEventArgs(bool available)
		{
			// Pass the parameter to the private variables.
			m_bIsPresent = available;
		}
	}
}
