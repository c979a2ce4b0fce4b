namespace Ixdalin.Omneo.Helpers
{
	/// <summary>
	/// Enumeration of the logger severities.
	/// </summary>
	public enum LogLevel
	{
		/// <summary>
		/// Indicates that no logs should be displayed.
		/// </summary>
		None,

		/// <summary>
		/// Indicates that only error logs should be displayed.
		/// </summary>
		Error,

		/// <summary>
		/// Indicates that error and warning logs should be displayed.
		/// </summary>
		Warning,

		/// <summary>
		/// Indicates that error, warning, and info logs should be displayed.
		/// </summary>
		Info,

		/// <summary>
		/// Indicates that error, warning, info, and trace logs should be displayed.
		/// </summary>
		Trace
	}
}
