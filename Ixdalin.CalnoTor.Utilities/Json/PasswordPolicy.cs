namespace Ixdalin.CalnoTor.Utilities.Json
{
    using System;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Swagger schema: CalnoTor-Auth-Service - PasswordPolicy
    /// </summary>
    public class PasswordPolicy
    {
        /// <summary>
        /// These defaults survive deserialization for any key the JSON omits, because the
        /// serializer runs this constructor first. For {"minLen":12} the result is minLen 12 with
        /// every other rule still at its default.
        /// </summary>
        public PasswordPolicy()
        {
            minLen = 10;
            minDigit = 1;
            minUppercase = 1;
            minLowercase = 1;
            minSpecial = 1;
            rejectUsername = true;
        }

        /// <summary>
        /// Minimum total length of the password.
        /// </summary>
        public int minLen { get; set; }

        /// <summary>
        /// Minimum number of digits (0-9) to be contained in the password.
        /// </summary>
        public int minDigit { get; set; }

        /// <summary>
        /// Minimum number of uppercase letters (A-Z) to be contained in the password.
        /// </summary>
        public int minUppercase { get; set; }

        /// <summary>
        /// Minimum number of lowercase letters (a-z) to be contained in the password.
        /// </summary>
        public int minLowercase { get; set; }

        /// <summary>
        /// Minimum number of special characters (punctuation characters) to be contained in the password.
        /// </summary>
        public int minSpecial { get; set; }

        /// <summary>
        /// Contained username is rejected (Case-insensitive comparison).
        /// </summary>
        public bool rejectUsername { get; set; }

        /// <summary>
        /// Parse the json string and extract the password policy
        /// </summary>
        /// <param name="json">Json string</param>
        /// <param name="logger">Logger</param>
        /// <returns>Password policy instance</returns>
        public static PasswordPolicy? Parse(string json, ILogging? logger)
        {
            PasswordPolicy? passwordPolicy = null;
            // Empty input returns null, not the default policy. Callers that need defaults must
            // construct one themselves.
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // Keys match case-sensitively with default options, so "MinLen" would be
                    // ignored and leave the default 10. A JSON null literal returns null rather
                    // than a default policy.
                    passwordPolicy = JsonSerializer.Deserialize<PasswordPolicy?>(json);
                    if (null != passwordPolicy)
                    {
                        // Braces are doubled so the composite format prints literal { and }.
                        logger?.LogDebug("PasswordPolicy.Parse: {{ minLen = {0}, minDigit = {1}, minUppercase = {2}, minLowercase = {3}, minSpecial = {4}, rejectUsername = {5} }}",
                                           passwordPolicy.minLen, passwordPolicy.minDigit, passwordPolicy.minUppercase, passwordPolicy.minLowercase, passwordPolicy.minSpecial, passwordPolicy.rejectUsername);
                    }
                    else
                    {
                        logger?.LogDebug("PasswordPolicy.Parse null == validity");
                    }
                }
                catch (JsonException)
                {
                    logger?.LogDebug("PasswordPolicy.Parse JsonException");
                }
                catch (ArgumentException)
                {
                    logger?.LogDebug("PasswordPolicy.Parse ArgumentException");
                }
                catch (InvalidOperationException)
                {
                    logger?.LogDebug("PasswordPolicy.Parse InvalidOperationException");
                }
            }
            return passwordPolicy;
        }
    }
}
