namespace Ixdalin.CalnoTor.Utilities.Json
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Text.Json;

    #endregion

    /// <summary>
    /// The certificate signing request class.
    /// </summary>
    public class CertificateCsrResult
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the id of the key
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Gets or sets the name of the CSR
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the creation date of the CSR
        /// </summary>
        public long creationDate { get; set; }

        /// <summary>
        /// Gets or sets the subject
        /// </summary>
        public CertificateDistinguishedName subject { get; set; }

        #endregion

        #region Contructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateCsrResult"/> class.
        /// </summary>
        public CertificateCsrResult()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateCsrResult"/> class.
        /// </summary>
        /// <param name="id">The id of the certificate.</param>
        /// <param name="name">The name of the certificate.</param>
        /// <param name="creationDate">The creation date.</param>
        /// <param name="subject">The subject.</param>
        /// <exception cref="ArgumentNullException">subject</exception>
        public CertificateCsrResult(string id, string name, long creationDate, CertificateDistinguishedName subject)
        {
            // Only subject is required here. id and name may be null, and creationDate is kept as
            // given.
            this.id = id;
            this.name = name;
            this.creationDate = creationDate;
            // A null subject throws here. Parse goes through the parameterless constructor
            // instead, so a parsed result can still have a null subject when the JSON lacks one.
            this.subject = subject ?? throw new ArgumentNullException(nameof(subject));
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Parses an JSON string and returns an instance of CertificateCsrResult.
        /// Returns null if the instance could not be created.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>A CertificateCsrResult instance</returns>
        public static CertificateCsrResult Parse(string json, ILogging logger)
        {
            // Stays null for null or empty input, for the JSON literal null and for any of the
            // three caught exceptions. Whitespace-only input reaches the deserializer and ends in
            // the JsonException branch.
            CertificateCsrResult csr = null;

            if (!string.IsNullOrEmpty(json))
            {
                // Exceptions of any other type are not handled here and reach the caller.
                try
                {
                    // No options are given, so keys must match id, name, creationDate and subject
                    // in exact case. creationDate must be a JSON integer that fits a long. A
                    // quoted number or a fraction throws JsonException, and the method returns
                    // null.
                    csr = JsonSerializer.Deserialize<CertificateCsrResult>(json);

                    if (csr != null)
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("CertificateCsrResult.Parse");
                        }
                    }
                    else
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("CertificateCsrResult.Parse null == taskResult");
                        }
                    }
                }
                catch (JsonException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CertificateCsrResult.Parse JsonException");
                    }
                }
                catch (ArgumentException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CertificateCsrResult.Parse ArgumentException");
                    }
                }
                catch (InvalidOperationException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CertificateCsrResult.Parse InvalidOperationException");
                    }
                }
            }

            return csr;
        }

        /// <summary>
        /// Parses a JSON string and returns an instance of a list with CertificateCsrResults
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>A CertificateInformation collection instance</returns>
        public static IList<CertificateCsrResult> ParseList(string json, ILogging logger)
        {
            // The null rules are the same as in Parse. An empty array gives an empty list rather
            // than null.
            IList<CertificateCsrResult> csrs = null;

            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // The whole document must be a JSON array. A single object throws
                    // JsonException and yields null.
                    csrs = JsonSerializer.Deserialize<IList<CertificateCsrResult>>(json);

                    if (csrs != null)
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("CertificateCsrResult.ParseList: {0} CSRs", csrs.Count);
                        }
                    }
                    else
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("CertificateCsrResult.ParseList null == csrs");
                        }
                    }
                }
                catch (JsonException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CertificateCsrResult.ParseList JsonException");
                    }
                }
                catch (ArgumentException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CertificateCsrResult.ParseList ArgumentException");
                    }
                }
                catch (InvalidOperationException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CertificateCsrResult.ParseList InvalidOperationException");
                    }
                }
            }

            return csrs;
        }

        #endregion
    }
}
