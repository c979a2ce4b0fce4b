namespace Ixdalin.CalnoTor.Utilities.Json
{
    #region Using Directives


    #endregion

    /// <summary>
    /// The certificate distinguished name class.
    /// </summary>
    public class CertificateDistinguishedName
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the country of the certificate holder
        /// </summary>
        public string country { get; set; }

        /// <summary>
        /// Gets or sets the state of the certificate holder
        /// </summary>
        public string state { get; set; }

        /// <summary>
        /// Gets or sets the locality of the certificate holder
        /// </summary>
        public string locality { get; set; }

        /// <summary>
        /// Gets or sets the organization of the certificate holder
        /// </summary>
        public string organization { get; set; }

        /// <summary>
        /// Gets or sets the organizational unit of the certificate holder
        /// </summary>
        public string organizationalUnit { get; set; }

        /// <summary>
        /// Gets or sets the common name of the certificate holder
        /// </summary>
        public string commonName { get; set; }

        /// <summary>
        /// Gets or sets the street address of the certificate holder
        /// </summary>
        public string streetAddress { get; set; }

        /// <summary>
        /// Gets or sets the postal code of the certificate holder's street address
        /// </summary>
        public string postalCode { get; set; }

        #endregion

        #region Contructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateDistinguishedName"/> class.
        /// </summary>
        public CertificateDistinguishedName()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateDistinguishedName"/> class.
        /// </summary>
        /// <param name="country">The country.</param>
        /// <param name="state">The state.</param>
        /// <param name="locality">The locality.</param>
        /// <param name="organization">The organization.</param>
        /// <param name="organizationalUnit">The organizational unit.</param>
        /// <param name="commonName">The common name.</param>
        /// <param name="streetAddress">The street address.</param>
        /// <param name="postalCode">The postal code.</param>
        public CertificateDistinguishedName(string country, string state, string locality, string organization, string organizationalUnit, string commonName, string streetAddress, string postalCode)
        {
            // Every field is optional. Null or whitespace-only values are later left out of
            // ToEncodedString.
            this.country = country;
            this.state = state;
            this.locality = locality;
            this.organization = organization;
            this.organizationalUnit = organizationalUnit;
            this.commonName = commonName;
            this.streetAddress = streetAddress;
            this.postalCode = postalCode;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Encodes the distinguished name to a specified string.
        /// </summary>
        /// <returns>A string</returns>
        public string ToEncodedString()
        {
            // Builds attribute=value pairs joined by ';' in a fixed order: C, ST, L, O, OU, CN,
            // STREET, PostalCode. For example, country "DE", organization "Dev" and commonName
            // "host1" give "C=DE;O=Dev;CN=host1".
            var sb = new System.Text.StringBuilder();

            if (!string.IsNullOrWhiteSpace(this.country))
            {
                // Each pair is written with a leading ';' that is stripped at the end. Values are
                // inserted as they are, without trimming. Only the emptiness test ignores
                // whitespace.
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ";C={0}", this.country);
            }

            if (!string.IsNullOrWhiteSpace(this.state))
            {
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ";ST={0}", this.state);
            }

            if (!string.IsNullOrWhiteSpace(this.locality))
            {
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ";L={0}", this.locality);
            }

            if (!string.IsNullOrWhiteSpace(this.organization))
            {
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ";O={0}", this.organization);
            }

            if (!string.IsNullOrWhiteSpace(this.organizationalUnit))
            {
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ";OU={0}", this.organizationalUnit);
            }

            if (!string.IsNullOrWhiteSpace(this.commonName))
            {
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ";CN={0}", this.commonName);
            }

            if (!string.IsNullOrWhiteSpace(this.streetAddress))
            {
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ";STREET={0}", this.streetAddress);
            }

            if (!string.IsNullOrWhiteSpace(this.postalCode))
            {
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ";PostalCode={0}", this.postalCode);
            }

            // Remove first seperator ";"
            var encodedString = sb.ToString();
            // This check keeps Substring(1) from throwing on an empty string. When every field is
            // blank, the result is an empty string.
            if (encodedString.Length > 0)
            {
                encodedString = encodedString.Substring(1);
            }

            return encodedString;
        }
        #endregion
    }
}
