/*
 * Requests access tokens from a local authorization service over a Unix domain socket instead of
 * HTTPS. The constructor joins the system data directory with a fixed relative socket path and
 * passes that to the base class. GetAuthorizationToken serializes the service name, validity and
 * scopes to JSON, posts them through PostCommunicationSocket, and parses the reply into a token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Ixdalin.CalnoTor.Utilities.Json;

namespace Ixdalin.CalnoTor.Utilities.PlatformProxies
{
    public class AuthorizationServiceProxy : BaseServiceProxy
    {
        private const string AUTHORIZATION_SERVICE_SOCKET = "auth-service/auth-service.sock";
        private const string GET_TOKEN_URL = "/services/auth/token";

        /// <summary>
        /// Used only to decide whether the parsed token's expiry is overwritten; an empty directory
        /// leaves it unchanged.
        /// </summary>
        private string m_systemDataDirectory;

        public AuthorizationServiceProxy(ILogging logger, string systemDataDirectory) :
            base(logger, Path.Combine(systemDataDirectory, AUTHORIZATION_SERVICE_SOCKET))
        {
            this.m_systemDataDirectory = systemDataDirectory;
        }

        public AuthorizationToken GetAuthorizationToken(string applicationServiceName, int validity, params string[] scopes)
        {
            // Blank names are rejected, but an empty scopes array is accepted and is sent as an
            // empty JSON list.
            if (string.IsNullOrWhiteSpace(applicationServiceName))
            {
                throw new ArgumentNullException("applicationServiceName");
            }

            if (scopes == null)
            {
                throw new ArgumentNullException("scopes");
            }

            ServiceCredentials serviceCredentials = new ServiceCredentials()
            {
                name = applicationServiceName,
                validity = validity,
                scopes = scopes.ToList()
            };

            var serviceCredentialsBody = JsonSerializer.Serialize(serviceCredentials);
            // A failed socket call yields a null body, which still goes to
            // AuthorizationToken.Parse; a null result skips the expiry override and is returned as
            // is.
            AuthorizationToken authorizationToken = AuthorizationToken.Parse(PostCommunicationSocket(GET_TOKEN_URL, serviceCredentialsBody), this.Logger);
            if (authorizationToken != null)
            {
                if(string.IsNullOrEmpty(m_systemDataDirectory) == false)
                {
                    // Validity is treated as hours: a validity of 2 gives 2 * 60 * 60 = 7200,
                    // replacing the expires_in the service sent.
                    authorizationToken.expires_in = validity * 60 * 60;
                }

                this.Logger?.LogDebug("AuthorizationServiceProxy.GetAuthorizationToken: {0} {1}", authorizationToken.expires_in, authorizationToken.token_type);
            }

            return authorizationToken;
        }

        private class ServiceCredentials
        {
            public string name { get; set; }
            public int validity { get; set; }
            public IList<string> scopes { get; set; }
        }
    }
}
