/*
 * Talks to an identity manager API over HTTPS: logging in with credentials, checking a token's
 * validity, and reading the password policy. Two static helpers read the "name" and "nonce" claims
 * straight out of a token's JWT access string without any network call.
 */
using System;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using Ixdalin.CalnoTor.Utilities.Json;

namespace Ixdalin.CalnoTor.Utilities.PlatformProxies
{
    public class IdentityManagerServiceProxy : BaseServiceProxy
    {
        private const string BASE_URL = "/identity-manager/api/v1/";

        public IdentityManagerServiceProxy(ILogging logger)
            : base(logger)
        {
        }

        public IdentityManagerServiceProxy(ILogging logger, Uri remoteHost)
            : base(logger, remoteHost)
        {
        }

        /// <summary>
        /// Returns null when the token or its access string is missing, malformed, or lacks the
        /// claim.
        /// </summary>
        public static string GetUserNameFromToken(AuthorizationToken authorizationToken)
        {

            return GetClaimValueFromToken(authorizationToken?.access_token, "name");
        }

        public static string GetSessionIdFromToken(AuthorizationToken authorizationToken)
        {
            return GetClaimValueFromToken(authorizationToken?.access_token, "nonce");
        }

        public AuthorizationToken LogIn(LoginCredentials credentials)
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL, "auth/token");

            return AuthorizationToken.Parse(PostJsonRemoteHost(url, credentials), Logger);
        }

        /// <summary>
        /// The token is passed explicitly because these constructors set no default token, so it is
        /// the only one sent.
        /// </summary>
        public Validity GetAuthTokenValidity(AuthorizationToken authorizationToken)
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL, "auth/token/validity");

            return Validity.Parse(GetRemoteHost(url, authorizationToken), Logger);
        }

        public PasswordPolicy GetPasswordPolicy()
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL, "policies/users/passwords");

            return PasswordPolicy.Parse(GetRemoteHost(url), Logger);
        }

        /// <summary>
        /// ReadJwtToken only parses the token; the signature and expiry are not checked here. Claim
        /// types match case-insensitively and the first match wins. An ArgumentException from
        /// parsing is swallowed, leaving null.
        /// </summary>
        private static string GetClaimValueFromToken(string bearerToken, string type)
        {
            string result = null;

            if (string.IsNullOrWhiteSpace(bearerToken) == false)
            {
                var handler = new JwtSecurityTokenHandler();
                try
                {
                    var token = handler.ReadJwtToken(bearerToken);
                    if (token.Claims != null)
                    {
                        result = token.Claims.Where((c) => string.Equals(c.Type, type, StringComparison.OrdinalIgnoreCase)).Select((c) => c.Value).FirstOrDefault();
                    }
                }
                catch (System.ArgumentException)
                {
                }
            }

            return result;
        }
    }
}
