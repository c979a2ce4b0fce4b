namespace Ixdalin.CalnoTor.Utilities.Json
{
    using System;
    using System.Text.Json;

    /// <summary>
    /// Swagger schema: CalnoTor-Auth-Service - Validity
    /// </summary>
    public class Validity
    {
        /// <summary>
        /// Default constructor for automatic deserialization
        /// </summary>
        public Validity() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="valid"><c>True</c> if validated successfully, otherwise false</param>
        public Validity(bool valid)
        {
            this.valid = valid;
        }

        /// <summary>
        /// Whether validating the value or password was successful
        /// </summary>
        public bool valid { get; set; }

        /// <summary>
        /// Parse the json string and extract the validity
        /// </summary>
        /// <param name="json">Json string</param>
        /// <param name="logger">Logger</param>
        /// <returns>Validity instance</returns>
        public static Validity? Parse(string json, ILogging? logger)
        {
            Validity? validity = null;
            // Empty input returns null rather than an invalid result, so callers must handle null
            // separately from false.
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // A missing "valid" key leaves false, which looks the same as a failed check.
                    // A quoted "true" is not a JSON boolean and throws JsonException.
                    validity = JsonSerializer.Deserialize<Validity?>(json);
                    if (null != validity)
                    {
                        logger?.LogDebug("Validity.Parse: {0}", validity.valid);
                    }
                    else
                    {
                        logger?.LogDebug("Validity.Parse null == validity");
                    }
                }
                catch (JsonException)
                {
                    logger?.LogDebug("Validity.Parse JsonException");
                }
                catch (ArgumentException)
                {
                    logger?.LogDebug("Validity.Parse ArgumentException");
                }
                catch (InvalidOperationException)
                {
                    logger?.LogDebug("Validity.Parse InvalidOperationException");
                }
            }
            // Null means no usable answer: empty input, a JSON null literal or a caught error.
            return validity;
        }
    }
}
