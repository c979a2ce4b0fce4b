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

        public int NrRequested { get; private set; }

        public int NrProcessed { get; private set; }

        public int NrLockFailed { get; private set; }

        public int NrFailed { get; private set; }

        public bool Done { get; private set; }
    }
}
