using System;
using System.Runtime.Serialization;

namespace Ixdalin.LicenseServer.ConfigurationInterface.SystemProperties
{
    /// <summary>
    /// Single License Feature
    /// </summary>
    [DataContract]
    public class LicenseFeature
    {
        /// <summary>
        /// <see cref="LicenseFeature.featureName"/>
        /// </summary>
        [DataMember]
        public string featureName { get; set; }
        /// <summary>
        /// <see cref="LicenseFeature.quantity"/>
        /// </summary>
        [DataMember]
        public int quantity { get; set; }
        /// <summary>
        /// <see cref="LicenseFeature.activationDate"/>
        /// </summary>
        [DataMember]
        public string activationDate { get; set; }
        /// <summary>
        /// <see cref="LicenseFeature.expirationDate"/>
        /// </summary>
        [DataMember]
        public string expirationDate { get; set; }
    }
}
