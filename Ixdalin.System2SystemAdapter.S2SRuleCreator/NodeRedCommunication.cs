/*
 * Sends blocking HTTP GET, POST and DELETE requests to a Node-RED admin endpoint and returns each
 * response body as a string, or null on failure. Initialize must run before any request, because
 * it creates the TLS 1.2 handler and the HttpClient that all requests share. Shutdown releases the
 * client, and Dispose releases both the client and the handler. Each request method builds its URL
 * from the scheme flag, the host and the method path. It then adds the API version header and an
 * optional authorization header, and it runs inside one shared lock, so only one request is in
 * flight at a time. Only GetData also checks that the body parses as JSON.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Text;
using System.Text.Json;

using Ixdalin.CalnoTor.Utilities;

using Ixdalin.Omneo.Helpers;
using Ixdalin.System2SystemAdapter.S2SInterfaces;

namespace Ixdalin.System2SystemAdapter.S2SRuleCreator
{
    public class NodeRedCommunication : BaseClass, INodeRedCommunication
    {
        /// <summary>
        /// Node-RED's admin API reads the requested API version from this header; every request
        /// sets it from the caller's version argument.
        /// </summary>
        private const string NODERED_VERSION_HEADER = "Node-RED-API-Version";
        private const string NODERED_DEPLOYMENT_TYPE_HEADER = "Node-RED-Deployment-Type";
        /// <summary>
        /// Sent with each POST so Node-RED treats the posted data as a full deployment.
        /// </summary>
        private const string NODERED_DEPLOYMENT_TYPE = "full";

        private HttpClientHandler m_httpClientHandler;
        private HttpClient m_httpClient;
        private string m_nodeRedHost;
        private readonly ILogging m_logger;
        private readonly bool m_bSecure;
        /// <summary>
        /// Shared by all three request methods, so requests on one instance run strictly one after
        /// another.
        /// </summary>
        private readonly object m_locker = new object();
        
        /// <summary>
        /// hostAndPort is inserted verbatim between the scheme and the path, so it should contain
        /// neither a scheme nor a trailing slash.
        /// </summary>
        public NodeRedCommunication(ILogging logger, string hostAndPort, bool bSecure)
        {
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            m_nodeRedHost = hostAndPort;
            m_bSecure = bSecure;
        }

        public bool Initialize()
        {
            // The TLS restriction matters only for https requests, which are made when bSecure is
            // true.
            m_httpClientHandler = new HttpClientHandler()
            {
                SslProtocols = SslProtocols.Tls12
            };

            m_httpClient = new HttpClient(m_httpClientHandler);
           
            return true;
        }

        /// <summary>
        /// Disposes only the client; requests need Initialize to run again before they can be sent.
        /// </summary>
        public void Shutdown()
        {
            if (m_httpClient != null)
            {
                m_httpClient.Dispose();
                m_httpClient = null;
            }
        }

        public string GetData(string authTokenType, string authAccessToken, string method, string version)
        {
            string result = null;
            
            lock (m_locker)
            {
                using (HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, string.Format(CultureInfo.InvariantCulture, "{0}://{1}/{2}", (m_bSecure ? "https" : "http"), m_nodeRedHost, method)))
                {
                    requestMessage.Headers.Add(NODERED_VERSION_HEADER, version);

                    // Authorization is sent only when both the scheme and the token are non-empty,
                    // for example scheme Bearer plus a token value.
                    if (!string.IsNullOrEmpty(authTokenType) && !string.IsNullOrEmpty(authAccessToken))
                    {
                        requestMessage.Headers.Authorization = new AuthenticationHeaderValue(authTokenType, authAccessToken);
                    }

                    try
                    {
                        // Blocks on the async send. Faults surface from .Result wrapped in
                        // AggregateException, which the catch below logs, leaving result null.
                        using (HttpResponseMessage response = m_httpClient.SendAsync(requestMessage).Result)
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                result = response.Content.ReadAsStringAsync().Result;
                            }
                            else
                            {
                                // A non-success status is logged together with the whole response
                                // and yields null.
                                m_logger.LogWarning("NodeRedCommunication.GetData success={0} res={1}", response.IsSuccessStatusCode ? "TRUE" : "FALSE", response);
                            }
                        }
                    }
                    catch (AggregateException e)
                    {
                        m_logger.LogWarning("NodeRedCommunication.GetData Aggexception: \"{0}\"", e.ToString());
                    }
                }
            }

            // Validation runs after the lock is released, because it only touches the local
            // string.
            if (result != null)
            {
                object resJson = null;

                try
                {
                    // Parsing into object only checks that the body is well-formed JSON; parse
                    // errors are swallowed and leave resJson null.
                    resJson = JsonSerializer.Deserialize(result, typeof(object));
                }
                catch (JsonException) { }
                catch (ArgumentNullException) { }
                catch (NotSupportedException) { }

                // The JSON literal null also deserializes to null, so a body of "null" is rejected
                // the same way as malformed text.
                if (resJson == null)
                {
                    m_logger.LogError("NR.GetData response is not valid JSON: {0}", result);
                    result = null;
                }
            }

            return result;
        }

        public string PostData(string authTokenType, string authAccessToken, string method, string data, string mediaType, string version)
        {
            string result = null;
            
            lock (m_locker)
            {
                using (HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, string.Format(CultureInfo.InvariantCulture, "{0}://{1}/{2}", (m_bSecure ? "https" : "http"), m_nodeRedHost, method)))
                {
                    requestMessage.Headers.Add(NODERED_VERSION_HEADER, version);
                    
                    if (!string.IsNullOrEmpty(authTokenType) && !string.IsNullOrEmpty(authAccessToken))
                    {
                        requestMessage.Headers.Authorization = new AuthenticationHeaderValue(authTokenType, authAccessToken);
                    }

                    // Only POST carries the deployment type header; GET and DELETE do not.
                    requestMessage.Headers.Add(NODERED_DEPLOYMENT_TYPE_HEADER, NODERED_DEPLOYMENT_TYPE);

                    // The body is sent as UTF-8 with the caller's media type, for example
                    // application/json for a flow array.
                    requestMessage.Content = new StringContent(data, Encoding.UTF8, mediaType);

                    try
                    {
                        using (HttpResponseMessage response = m_httpClient.SendAsync(requestMessage).Result)
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                result = response.Content.ReadAsStringAsync().Result;
                            }
                            else
                            {
                                m_logger.LogWarning("NodeRedCommunication.PostData success={0} res={1}", response.IsSuccessStatusCode ? "TRUE" : "FALSE", response);
                            }
                        }
                    }
                    catch (AggregateException e)
                    {
                        m_logger.LogWarning("NodeRedCommunication.PostData Aggexception: \"{0}\"", e.ToString());
                    }
                }
            }
            
            // Unlike GetData, the body is returned without a JSON check, so an empty success body
            // comes back as an empty string.
            return result;
        }

        public string DeleteData(string authTokenType, string authAccessToken, string method, string version)
        {
            string result = null;

            lock (m_locker)
            {
                // Same pattern as GetData, but there is no request content and no JSON check of
                // the response.
                using (HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Delete, string.Format(CultureInfo.InvariantCulture, "{0}://{1}/{2}", (m_bSecure ? "https" : "http"), m_nodeRedHost, method)))
                {
                    requestMessage.Headers.Add(NODERED_VERSION_HEADER, version);

                    if (!string.IsNullOrEmpty(authTokenType) && !string.IsNullOrEmpty(authAccessToken))
                    {
                        requestMessage.Headers.Authorization = new AuthenticationHeaderValue(authTokenType, authAccessToken);
                    }

                    try
                    {
                        using (HttpResponseMessage response = m_httpClient.SendAsync(requestMessage).Result)
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                result = response.Content.ReadAsStringAsync().Result;
                            }
                            else
                            {
                                m_logger.LogWarning("NodeRedCommunication.DeleteData success={0} res={1}", response.IsSuccessStatusCode ? "TRUE" : "FALSE", response);
                            }
                        }
                    }
                    catch (AggregateException e)
                    {
                        m_logger.LogWarning("NodeRedCommunication.DeleteData Aggexception: \"{0}\"", e.ToString());
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Disposes the client and then the handler and clears both fields, so a later Shutdown or
        /// a second Dispose finds null and skips them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_httpClient != null)
                {
                    m_httpClient.Dispose();
                    m_httpClient = null;
                }
                
                if (m_httpClientHandler != null)
                {
                    m_httpClientHandler.Dispose();
                    m_httpClientHandler = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
