namespace Ixdalin.CalnoTor.Utilities.Json
{
    /// <summary>
    /// The state of a task of the platform's certificate manager.
    /// </summary>
    public enum CertificateTaskState
    {
        /// <summary>
        /// The task has been created.
        /// </summary>
        TASK_CREATED,

        /// <summary>
        /// The task is being executed.
        /// </summary>
        TASK_EXECUTING,

        /// <summary>
        /// The task finished successfully.
        /// </summary>
        TASK_FINISHED,

        /// <summary>
        /// The task failed.
        /// </summary>
        TASK_FAILED,
    }
}
