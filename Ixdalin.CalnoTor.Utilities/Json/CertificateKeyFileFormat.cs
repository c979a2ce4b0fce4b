namespace Ixdalin.CalnoTor.Utilities.Json
{
    /// <summary>
    /// The file format of a key or signing request downloaded from the platform's certificate manager.
    /// </summary>
    public enum CertificateKeyFileFormat
    {
        /// <summary>
        /// Base64 text between BEGIN and END lines.
        /// </summary>
        PEM,
    }
}
