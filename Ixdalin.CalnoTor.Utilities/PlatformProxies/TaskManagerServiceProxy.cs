namespace Ixdalin.CalnoTor.Utilities.PlatformProxies
{
    #region Using Directives

    using Ixdalin.CalnoTor.Utilities.Json;

    #endregion

    /// <summary>
    /// The task manager service proxy class
    /// </summary>
    public class TaskManagerServiceProxy : BaseServiceProxy
    {
        #region Private fields

        /// <summary>
        /// Base URL of the REST-API
        /// </summary>
        private const string BASE_URL = "/task-manager/api/v1/";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskManagerServiceProxy"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        public TaskManagerServiceProxy(ILogging logger)
            : base(logger)
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the system metrics.
        /// </summary>
        /// <returns>A <see cref="SystemMetrics"/> instance.</returns>
        public SystemMetrics GetMetrics()
        {
            // BASE_URL ends with a slash, so the suffix must not begin with one. The result is
            // "/task-manager/api/v1/system/metrics".
            string url = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", BASE_URL, "system/metrics");
            return SystemMetrics.Parse(GetRemoteHost(url), Logger);
        }

        /// <summary>
        /// Gets the running processes.
        /// </summary>
        /// <returns>A <see cref="ProcessList"/> instance.</returns>
        public ProcessList GetProcesses()
        {
            // The result is "/task-manager/api/v1/processes". This proxy passes no authorization
            // token to its base class.
            string url = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", BASE_URL, "processes");
            return ProcessList.Parse(GetRemoteHost(url), Logger);
        }

        #endregion
    }
}
