/*
 * Holds counters for a batch run (requested, processed, lock-failed and failed items plus a done
 * flag), set once through the constructor or by the deserializer.
 */
namespace Ixdalin.CalnoTor.Utilities.Json
{
    /// <summary>
    /// Swagger schema: Auth-Service - PackageAdministration
    /// </summary>
    public class ProgressData
    {
        public ProgressData()
        { }

        public ProgressData(int nrRequested, int nrProcessed, int nrLockFailed, int nrFailed, bool done = false)
        {
            NrRequested = nrRequested;
            NrProcessed = nrProcessed;
            NrLockFailed = nrLockFailed;
            NrFailed = nrFailed;
            Done = done;
        }

        /// <summary>
        /// JsonInclude lets System.Text.Json set these properties through their private setters
        /// when reading JSON; without it they would be written out but stay 0 and false after
        /// reading.
        /// </summary>
        [System.Text.Json.Serialization.JsonInclude]
        public int NrRequested { get; private set; }

        [System.Text.Json.Serialization.JsonInclude]
        public int NrProcessed { get; private set; }

        [System.Text.Json.Serialization.JsonInclude]
        public int NrLockFailed { get; private set; }

        [System.Text.Json.Serialization.JsonInclude]
        public int NrFailed { get; private set; }

        [System.Text.Json.Serialization.JsonInclude]
        public bool Done { get; private set; }
    }
}
