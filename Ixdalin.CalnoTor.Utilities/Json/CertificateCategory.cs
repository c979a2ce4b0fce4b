namespace Ixdalin.CalnoTor.Utilities.Json
{
    /// <summary>
    /// The category of a certificate of the platform's certificate manager.
    /// </summary>
    public enum CertificateCategory
    {
        /// <summary>
        /// A certificate authority.
        /// </summary>
        CA,

        /// <summary>
        /// A certificate of the application itself.
        /// </summary>
        OWN,
    }
}
