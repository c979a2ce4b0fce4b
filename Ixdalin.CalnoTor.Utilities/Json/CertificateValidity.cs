namespace Ixdalin.CalnoTor.Utilities.Json
{
    /// <summary>
    /// The validity of a certificate of the platform's certificate manager.
    /// </summary>
    public enum CertificateValidity
    {
    }
}
