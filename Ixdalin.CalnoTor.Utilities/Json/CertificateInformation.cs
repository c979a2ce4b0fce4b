namespace Ixdalin.CalnoTor.Utilities.Json
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    #endregion

    /// <summary>
    /// The certificate information class.
    /// </summary>
    public class CertificateInformation
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the id of the certificate
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Gets or sets the certificate's category
        /// </summary>
        public CertificateCategory category { get; set; }

        /// <summary>
        /// Gets or sets the name of the certificate
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the version of the certificate
        /// </summary>
        public string version { get; set; }

        /// <summary>
        /// Gets or sets the serial number of the certificate
        /// </summary>
        public string serialnumber { get; set; }

        /// <summary>
        /// Gets or sets the signature algorithm of the certificate
        /// </summary>
        public string signaturealgorithm { get; set; }

        /// <summary>
        /// Gets or sets the hash algorithm of the certificate
        /// </summary>
        public string hashalgorithm { get; set; }

        /// <summary>
        /// Gets or sets the issuer of the certificate
        /// </summary>
        public CertificateDistinguishedName issuer { get; set; }

        /// <summary>
        /// Gets or sets the beginning of the certificate validity since in unix time (milliseconds)
        /// </summary>
        public long validfrom { get; set; }

        /// <summary>
        /// Gets or sets the end of the certificate validity since in unix time (milliseconds)
        /// </summary>
        public long validto { get; set; }

        /// <summary>
        /// Gets or sets the subject of the certificate
        /// </summary>
        public CertificateDistinguishedName subject { get; set; }

        /// <summary>
        /// Gets or sets the public key of the certificate
        /// </summary>
        public string publickey { get; set; }

        /// <summary>
        /// Gets or sets the public key parameters of the certificate
        /// </summary>
        public string publickeyparameters { get; set; }

        /// <summary>
        /// Gets or sets the indictor if the certificate is a CA (certificate authority) if it's an intermediate certificate
        /// </summary>
        public bool isCA { get; set; }

        /// <summary>
        /// Gets or sets the validity of the certificate
        /// </summary>
        public CertificateValidity validity { get; set; }

        #endregion

        #region Contructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateInformation"/> class.
        /// </summary>
        public CertificateInformation()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateInformation"/> class.
        /// </summary>
        /// <param name="id">The id of the certificate.</param>
        /// <param name="category">The category of the certificate.</param>
        /// <param name="name">The name of the certificate.</param>
        /// <param name="version">The version of the certificate.</param>
        /// <param name="serialnumber">The serial number of the certificate.</param>
        /// <param name="signaturealgorithm">The signature algorithm.</param>
        /// <param name="hashalgorithm">The hash algorithm.</param>
        /// <param name="issuer">The issuer.</param>
        /// <param name="validfrom">The beginning of the certificate validity.</param>
        /// <param name="validto">The end of the certificate validity.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="publickey">The public key.</param>
        /// <param name="publickeyparameters">The public key parameters.</param>
        /// <param name="isCA">The indictor if the certificate is a CA (certificate authority).</param>
        /// <param name="validity">The validity of the certificate.</param>
        public CertificateInformation(string id, CertificateCategory category, string name, string version, string serialnumber, string signaturealgorithm, string hashalgorithm, CertificateDistinguishedName issuer, long validfrom, long validto, CertificateDistinguishedName subject, string publickey, string publickeyparameters, bool isCA, CertificateValidity validity)
        {
            // Values are stored as given. Nothing checks that validfrom precedes validto or that
            // issuer and subject are set.
            this.id = id;
            this.category = category;
            this.name = name;
            this.version = version;
            this.serialnumber = serialnumber;
            this.signaturealgorithm = signaturealgorithm;
            this.hashalgorithm = hashalgorithm;
            this.issuer = issuer;
            // Per the property docs these are Unix times in milliseconds. A validto minus
            // validfrom of 31536000000 is 31536000 seconds, which is 365 days.
            this.validfrom = validfrom;
            this.validto = validto;
            this.subject = subject;
            this.publickey = publickey;
            this.publickeyparameters = publickeyparameters;
            this.isCA = isCA;
            this.validity = validity;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Parses a JSON string and returns an instance of a list with CertificateInformations
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>A CertificateInformation collection instance</returns>
        public static IList<CertificateInformation> ParseList(string json, ILogging logger)
        {
            // Stays null for null or empty input, for the JSON literal null and for any of the
            // three caught exceptions. An empty JSON array gives an empty list, not null.
            IList<CertificateInformation> certifactes = null;

            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // The shared options let enum-typed members arrive as camelCase names or,
                    // since the second converter argument is true, as integers. One item that
                    // fails to convert throws JsonException, and the whole list comes back as
                    // null, not just that item.
                    certifactes = JsonSerializer.Deserialize<IList<CertificateInformation>>(json, JSON_SERIALIZATER_OPTIONS);

                    // Property matching stays case-sensitive, so keys must be spelled like the
                    // properties: serialnumber and validfrom all lowercase, while isCA keeps its
                    // capitals. A key in other casing is skipped and leaves the default.
                    if (certifactes != null)
                    {
                        if (logger != null)
                        {
                            // Only the count is logged, not the certificate contents.
                            logger.LogDebug("CertificateInformation.ParseList: {0} certificates", certifactes.Count);
                        }
                    }
                    else
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("CertificateInformation.ParseList null == certificates");
                        }
                    }
                }
                catch (JsonException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CertificateInformation.ParseList JsonException");
                    }
                }
                catch (ArgumentException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CertificateInformation.ParseList ArgumentException");
                    }
                }
                catch (InvalidOperationException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CertificateInformation.ParseList InvalidOperationException");
                    }
                }
            }

            return certifactes;
        }
        #endregion

        #region Private fields

        /// <summary>
        /// The parser options (to allow string enums)
        /// </summary>
        private static readonly JsonSerializerOptions JSON_SERIALIZATER_OPTIONS = new JsonSerializerOptions
        {
            Converters =
                {
                    new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true),
                },
        };

        #endregion
    }
}
