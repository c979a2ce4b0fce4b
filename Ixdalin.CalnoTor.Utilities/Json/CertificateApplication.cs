namespace Ixdalin.CalnoTor.Utilities.Json
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Text.Json;

    #endregion

    /// <summary>
    /// The certificate application class.
    /// </summary>
    public class CertificateApplication
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the id of the application
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Gets or sets the name of the application
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the description of the application
        /// </summary>
        public string description { get; set; }

        #endregion

        #region Contructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateApplication"/> class.
        /// </summary>
        public CertificateApplication()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateApplication"/> class.
        /// </summary>
        /// <param name="id">The id of the application.</param>
        /// <param name="name">The name of the application.</param>
        /// <param name="description">The description of the application.</param>
        public CertificateApplication(string id, string name, string description)
        {
            // All three values are assigned unchecked, and null is accepted for each.
            this.id = id;
            this.name = name;
            this.description = description;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Parses a JSON string and returns an instance of a list with CertificateApplications
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>A CertificateApplication collection instance</returns>
        public static IList<CertificateApplication> ParseList(string json, ILogging logger)
        {
            // Stays null for null or empty input, for the JSON literal null and for any of the
            // caught exceptions. An empty JSON array gives an empty list, so null and zero items
            // mean different things.
            IList<CertificateApplication> applications = null;

            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // The document must be a top-level JSON array. With no options, keys must
                    // match id, name and description in exact case. Unknown keys are skipped, and
                    // missing ones leave null.
                    applications = JsonSerializer.Deserialize<IList<CertificateApplication>>(json);

                    if (applications != null)
                    {
                        if (logger != null)
                        {
                            // Only the item count is logged, not the items.
                            logger.LogDebug("CertificateApplication.ParseList: {0} applications", applications.Count);
                        }
                    }
                    else
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("CertificateApplication.ParseList null == applications");
                        }
                    }
                }
                catch (JsonException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CertificateApplication.ParseList JsonException");
                    }
                }
                catch (ArgumentException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CertificateApplication.ParseList ArgumentException");
                    }
                }
                catch (InvalidOperationException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("CertificateApplication.ParseList InvalidOperationException");
                    }
                }
            }

            return applications;
        }

        #endregion
    }
}
