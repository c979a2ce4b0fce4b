namespace Ixdalin.CalnoTor.Utilities.Json
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Runtime.Serialization;

    #endregion

    /// <summary>
    /// Class for generation of the capability request zip file
    /// </summary>
    [DataContract]
    public class GenerateCapabilityData
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the location of the customer.
        /// </summary>
        public string CustomerLocation { get; set; }

        /// <summary>
        /// Gets or sets the name of the customer.
        /// </summary>
        public string CustomerName { get; set; }

        /// <summary>
        /// Gets or sets the address of the customer.
        /// </summary>
        public string CustomerAddress { get; set; }

        /// <summary>
        /// Gets or sets the city of the customer.
        /// </summary>
        public string CustomerCity { get; set; }

        /// <summary>
        /// Gets or sets the country of the customer.
        /// </summary>
        public string CustomerCountry { get; set; }

        /// <summary>
        /// Gets or sets the capability activation ids.
        /// </summary>
        public IList<string> Activations { get; set; }

        #endregion
    }
}
