using System;
using System.IdentityModel.Tokens.Jwt;
using System.Globalization;

namespace Ixdalin.CalnoTor.Utilities
{
    /// <summary>
    /// Defines an authorization scopes parser
    /// </summary>
    /// <typeparam name="TAuthorizations">The authorizations</typeparam>
    /// <param name="scope">The the scope string (among all available string)</param>
    /// <returns>The authorization corresponding to the scope</returns>
    public delegate TAuthorizations AuthorizationScopeParser<TAuthorizations>(string scope);

    /// <summary>
    /// Defines the delegate for getting all available authorizations
    /// </summary>
    /// <typeparam name="TAuthorizations">The authorizations </typeparam>
    /// <returns>All available authorizations</returns>
    public delegate TAuthorizations AllAuthorizationsValueGetter<TAuthorizations>();

    /// <summary>
    /// Utility class used to parse authorization header and determine authorizations
    /// </summary>
    public static class AuthorizationParser
    {
        private const string CALLALOR_ADMINISTRATOR_SCOPE = "callalor-device.all.rwx";
        private const string SCOPE_CLAIM_TYPE = "scope";

        /// <summary>
        /// Parses the authorization header and determines authorizations in the <typeparamref name="TAuthorizations"/>
        /// </summary>
        /// <typeparam name="TAuthorizations">The authorizations type</typeparam>
        /// <param name="authorizationHeader">The incoming authorization header</param>
        /// <param name="scopeParser">The authorization scopes parser</param>
        /// <param name="allValueGetter">A delegate for getting all available authorizations</param>
        /// <param name="userLoggedIn">Set to TRUE if at least a user or attribute is logged in</param>
        /// <returns>Determine authorizations</returns>
        public static TAuthorizations ParseWebAuthorizations<TAuthorizations>(ILogging logger, string authorizationHeader, AuthorizationScopeParser<TAuthorizations> scopeParser, AllAuthorizationsValueGetter<TAuthorizations> allValueGetter, out bool userLoggedIn) where TAuthorizations : Enum
        {
            // Both delegates are checked before the header is looked at, so a null delegate throws
            // even when no header is sent.
            if (scopeParser == null)
            {
                throw new ArgumentNullException("scopeParser");
            }
            if (allValueGetter == null)
            {
                throw new ArgumentNullException("allValueGetter");
            }

            // The zero value of the enum means no authorizations. It is returned for a blank
            // header, a header without a second space-separated part, a token outside its validity
            // window or an unreadable token.
            TAuthorizations authorizations = default(TAuthorizations);
            if (logger != null)
            {
                logger.LogDebug("Authorization header present: {0}", !String.IsNullOrWhiteSpace(authorizationHeader));
            }
            // This becomes true for any non-blank header, even when the token later fails to parse
            // or has expired.
            userLoggedIn = false;

            if (!String.IsNullOrWhiteSpace(authorizationHeader))
            {
                userLoggedIn = true;
                // format is "Bearer [value]"
                string[] parts = authorizationHeader.Split(' ');
                // The header is split on single spaces and only the second part is read as the
                // token. The first word is never compared with "Bearer".
                if (parts.Length >= 2)
                {
                    JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
                    try
                    {
                        JwtSecurityToken token = handler.ReadJwtToken(parts[1]);
                        if (logger != null)
                        {
                            logger.LogDebug("SecurityToken valid between {0:s} and {1:s}", token?.Payload?.ValidFrom, token?.Payload?.ValidTo);
                        }
                        DateTime now = DateTime.UtcNow;
                        // The validity window uses strict comparisons against UTC now, so a token
                        // is rejected at exactly its start or end instant.
                        if (token != null && token.Claims != null && token.Payload != null && token.Payload.ValidFrom < now && token.Payload.ValidTo > now)
                        {
                            foreach (var claim in token.Claims)
                            {
                                // The claim type match is ordinal and case-sensitive. Each
                                // matching claim's whole value goes to the parser as one string.
                                if (String.Equals(SCOPE_CLAIM_TYPE, claim.Type, StringComparison.Ordinal))
                                {
                                    if (logger != null)
                                    {
                                        logger.LogDebug("Scope {0} found", claim.Value);
                                    }
                                    // The administrator scope replaces what was merged so far with
                                    // all authorizations. Scopes in later claims are still ORed on
                                    // top.
                                    if (String.Equals(CALLALOR_ADMINISTRATOR_SCOPE, claim.Value, StringComparison.Ordinal))
                                    {
                                        authorizations = allValueGetter.Invoke();
                                    }
                                    else
                                    {
                                        // Flags are merged through Int64. For example, current 3
                                        // ORed with a parsed 4 gives 7.
                                        long mergedValues = Convert.ToInt64(authorizations, CultureInfo.InvariantCulture);
                                        mergedValues |= Convert.ToInt64(scopeParser(claim.Value), CultureInfo.InvariantCulture);
                                        authorizations = (TAuthorizations)Enum.ToObject(typeof(TAuthorizations), mergedValues);
                                    }
                                }
                            }
                        }
                    }
                    catch (ArgumentException)
                    {
                        // Only ArgumentException is handled. Anything merged before the throw is
                        // still returned, and other exception types reach the caller.
                        if (logger != null)
                        {
                            logger.LogDebug("Try to parse invalid token");
                        }
                    }
                }
            }
            return authorizations;
        }
    }
}
