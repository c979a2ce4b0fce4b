namespace Ixdalin.CalnoTor.Utilities.Json
{
    #region Using Directives

    #endregion

    /// <summary>
    /// The cerificate key generation parameters.
    /// </summary>
    public class CertificateKeyGenParameters
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the destination application (where the key will be stored).
        /// </summary>
        /// <remarks>
        /// Currently only the value "gds" is sopported.
        /// </remarks>
        public string dstApplicationId { get; set; }

        /// <summary>
        /// Gets or sets the key length.
        /// </summary>
        public string keyLength { get; set; }

        /// <summary>
        /// Gets or sets the name of the key.
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the generation algorithm.
        /// </summary>
        /// <remarks>
        /// Valid values could be RSA and ECDSA
        /// </remarks>
        public string algorithm { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use the hardware security module (HSM).
        /// </summary>
        public bool hsm { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateKeyGenParameters"/> class.
        /// </summary>
        /// <param name="dstApplicationId">Application id</param>
        /// <param name="keyLength">The length of the key.</param>
        /// <param name="name">The name.</param>
        /// <param name="algorithm">The algorithm.</param>
        /// <param name="hsm">if set to <c>true</c> [HSM].</param>
        public CertificateKeyGenParameters(string dstApplicationId, int keyLength, string name, string algorithm, bool hsm)
        {
            // dstApplicationId, name and algorithm are stored unchecked. Values other than those
            // named in the remarks are passed on as given.
            this.dstApplicationId = dstApplicationId;
            // The length is taken as an int but kept as a string formatted with the invariant
            // culture, so it serializes as a JSON string: 2048 becomes "2048". Zero or negative
            // lengths are not rejected.
            this.keyLength = keyLength.ToString(System.Globalization.CultureInfo.InvariantCulture);
            this.name = name;
            this.algorithm = algorithm;
            this.hsm = hsm;
        }
        #endregion
    }
}
