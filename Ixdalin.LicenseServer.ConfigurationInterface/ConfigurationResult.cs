using System.Runtime.Serialization;

namespace Ixdalin.LicenseServer.ConfigurationInterface
{
    // ReSharper disable once InvalidXmlDocComment
    /// <summary>
    /// Result of the configuration request
    /// </summary>
    [DataContract]
    public enum ConfigurationResult
    {
        // ReSharper disable once InvalidXmlDocComment
        /// <summary>
        /// Configurationrequest executed successfully
        /// </summary>
        [EnumMember]
        Ok,
        /// <summary>
        /// Requesting the configuration failed
        /// </summary>
        RequestFailed,
        /// <summary>
        /// Received data cannot be parsed
        /// </summary>
        UnableToParseResponse
    }
}
