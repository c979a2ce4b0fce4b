namespace Ixdalin.CalnoTor.Utilities.Json
{
    /// <summary>
    /// The type of a task of the platform's certificate manager.
    /// </summary>
    public enum CertificateTaskType
    {
        /// <summary>
        /// Generates a key.
        /// </summary>
        KeyGen,

        /// <summary>
        /// Moves a key or certificate.
        /// </summary>
        Move,

        /// <summary>
        /// Copies a key or certificate.
        /// </summary>
        Copy,
    }
}
