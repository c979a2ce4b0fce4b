namespace Ixdalin.CalnoTor.Utilities.Json
{
    #region Using Directives

    using System;
    using System.Text.Json;

    #endregion

    /// <summary>
    /// This class represents the authorization token
    /// </summary>
    public class AuthorizationToken
    {
        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        public string access_token { get; set; }

        /// <summary>
        /// Gets or sets the expiration time in seconds.
        /// </summary>
        public int expires_in { get; set; }

        /// <summary>
        /// Gets or sets the token type.
        /// </summary>
        public string token_type { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationToken"/> class.
        /// </summary>
        public AuthorizationToken()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationToken"/> class.
        /// </summary>
        /// <param name="token">The access token.</param>
        /// <param name="expiration">The expiration time in seconds.</param>
        /// <param name="type">The token type.</param>
        public AuthorizationToken(string token, int expiration, string type)
        {
            // The values are stored unchecked. expiration is a lifetime in seconds, not an
            // instant, so any expiry time has to be derived from when the token arrived: 3600
            // received at 10:00 runs out at 11:00.
            access_token = token;
            expires_in = expiration;
            token_type = type;
        }

        /// <summary>
        /// Parses an JSON string and returns an AuthorizationToken instance
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>An AuthorizationToken instance</returns>
        public static AuthorizationToken Parse(string json, ILogging logger)
        {
            // Stays null for null or empty input, for the JSON literal null and for any of the
            // three caught exceptions. Callers get null in every failure case and cannot tell them
            // apart.
            AuthorizationToken token = null;

            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // No options are given and matching is case-sensitive, so the snake_case
                    // property names must equal the JSON keys exactly.
                    token = JsonSerializer.Deserialize<AuthorizationToken>(json);

                    if (token != null)
                    {
                        if (logger != null)
                        {
                            // Only the lifetime and the type are logged, which keeps the access
                            // token itself out of the log.
                            logger.LogDebug("AuthorizationToken.Parse: {0} {1}", token.expires_in, token.token_type);
                        }
                    }
                    else
                    {
                        if (logger != null)
                        {
                            logger.LogDebug("AuthorizationToken.Parse null == token");
                        }
                    }
                }
                catch (JsonException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("AuthorizationToken.Parse JsonException");
                    }
                }
                catch (ArgumentException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("AuthorizationToken.Parse ArgumentException");
                    }
                }
                catch (InvalidOperationException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("AuthorizationToken.Parse InvalidOperationException");
                    }
                }
            }

            return token;
        }
    }
}
