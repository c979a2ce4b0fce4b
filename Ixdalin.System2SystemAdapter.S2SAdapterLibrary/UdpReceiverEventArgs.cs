namespace Ixdalin.System2SystemAdapter.S2SAdapterLibrary
{
	using global::System;

	/// <summary>
	/// Event data argument class for Udp receive event.
	/// </summary>
	public class UdpReceiverEventArgs : EventArgs
	{
		/// <summary>
		/// Both values come only from the constructor and cannot change afterwards.
		/// </summary>
		private readonly string m_hostname;
		private readonly int m_port;

		/// <summary>
		/// Gets the host name of the provider.
		/// </summary>
		public string Hostname
		{
			get
			{
				return m_hostname;
			}
		}

		/// <summary>
		/// Gets the port number of the service provider.
		/// </summary>
		public int Port
		{
			get
			{
				return m_port;
			}
		}

		/// <summary>
		/// Constructor class of UdpReceiverEventArgs.
		/// </summary>
		/// <param name="hostname">Hostname of the newly joined service.</param>
		/// <param name="port">A port number of the new service.</param>
		public UdpReceiverEventArgs(string hostname, int port)
		{
			// Pass the parameter to the private variables.
			m_hostname = hostname;
			// The port is not range-checked, and hostname may be null or empty.
			m_port = port;
		}
	}
}
