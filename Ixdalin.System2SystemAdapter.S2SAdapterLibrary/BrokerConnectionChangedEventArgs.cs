/*
 * Event data carrying one boolean, set in the constructor and exposed read-only as Connected.
 */
using System;

namespace Ixdalin.System2SystemAdapter.S2SAdapterLibrary
{
	public class BrokerConnectionChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Readonly, so each new state needs a new instance.
		/// </summary>
		private readonly bool m_bConnected;

		public bool Connected
		{
			get { return m_bConnected; }
		}

		public BrokerConnectionChangedEventArgs(bool connected)
		{
			m_bConnected = connected;
		}
	}
}
