/*
 * Provides the shared transport for the platform proxies, which build endpoint paths and parse the
 * returned strings. A proxy is built for one of two channels. With a remote host URI, the Get,
 * Post, Put, Delete and multipart helpers funnel into ExecuteSendRemoteHost, which sends one HTTPS
 * request and returns the response body, or null on a failed status or caught transport error.
 * With a socket path, GetCommunicationSocket and PostCommunicationSocket write a hand-built
 * HTTP/1.1 request to a Unix domain socket, read until IsResponseComplete is satisfied, and
 * extract the body with HttpMessage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using Ixdalin.CalnoTor.Utilities.Json;

namespace Ixdalin.CalnoTor.Utilities.PlatformProxies
{
    /// <summary>
    /// Describes one part of a multipart form: a required form field name and content, plus an
    /// optional file name.
    /// </summary>
    public class MultipartFormDataInformation
    {
        private string m_formName;
        private string m_fileName;
        private HttpContent m_content;

        public MultipartFormDataInformation(string formName, HttpContent content)
            : this(formName, null, content)
        {
        }

        public MultipartFormDataInformation(string formName, string fileName, HttpContent content)
        {
            m_formName = formName ?? throw new ArgumentNullException("formName");
            m_fileName = fileName;
            m_content = content ?? throw new ArgumentNullException("content");
        }

        public string FormName => m_formName;

        public string FileName => m_fileName;

        public HttpContent Content  => m_content;
    }

    /// <summary>
    /// Each instance holds one host URI, an optional default token and an optional socket path;
    /// derived proxies pick which channel to use through the constructor they call.
    /// </summary>
    public abstract class BaseServiceProxy
    {
        private const string LOCAL_HOST_BASE_URL = "https://localhost";
        /// <summary>
        /// Both templates end header lines with a bare newline and a blank line; the POST
        /// template's Content-Length is filled with the body string's character count.
        /// </summary>
        private const string GET_SOCKET_HTTP_REQUEST = "GET {0} HTTP/1.1\nHost: localhost\n\n";
        private const string POST_SOCKET_HTTP_REQUEST = "POST {0} HTTP/1.1\nHost: localhost\nContent-Length: {1}\n\n{2}";

        private ILogging m_logger;
        private Uri m_remoteHost;
        /// <summary>
        /// Default token used when a call passes none; null means requests go out without an
        /// Authorization header.
        /// </summary>
        private AuthorizationToken m_authorizationToken;
        /// <summary>
        /// Null for every URI-based constructor, which makes the socket methods throw
        /// InvalidOperationException on those instances.
        /// </summary>
        private string m_communicationSocket;

        protected BaseServiceProxy(ILogging logger)
            : this(logger, new Uri(LOCAL_HOST_BASE_URL), null)
        {
        }

        protected BaseServiceProxy(ILogging logger, AuthorizationToken authorizationToken)
            : this(logger, new Uri(LOCAL_HOST_BASE_URL), authorizationToken)
        {
        }

        protected BaseServiceProxy(ILogging logger, Uri remoteHost)
            : this(logger, remoteHost, null)
        {
        }

        protected BaseServiceProxy(ILogging logger, Uri remoteHost, AuthorizationToken authorizationToken)
        {
            m_logger = logger;
            m_remoteHost = remoteHost ?? throw new ArgumentNullException("remoteHost");
            m_authorizationToken = authorizationToken;
            m_communicationSocket = null;
        }

        /// <summary>
        /// Used for socket communication; the host is set to localhost and the default token is
        /// left null.
        /// </summary>
        protected BaseServiceProxy(ILogging logger, string communicationSocket)
        {
            m_logger = logger;
            m_remoteHost = new Uri(LOCAL_HOST_BASE_URL);
            m_communicationSocket = communicationSocket;
        }

        protected ILogging Logger => m_logger;

        protected string GetRemoteHost(string url)
        {
            return this.GetRemoteHost(url, null);
        }

        /// <summary>
        /// An explicit token here takes precedence over the instance token for this one request
        /// only.
        /// </summary>
        protected string GetRemoteHost(string url, AuthorizationToken authorizationToken)
        {
            return this.ExecuteSendRemoteHost(url, authorizationToken, HttpMethod.Get, null);
        }

        protected string PostJsonRemoteHost(string url, object value)
        {
            return this.ExecuteSendJsonRemoteHost(url, HttpMethod.Post, value);
        }

        protected string PutJsonRemoteHost(string url, object value)
        {
            return this.ExecuteSendJsonRemoteHost(url, HttpMethod.Put, value);
        }

        protected string PostMultipartFormDataRemoteHost(string url, IEnumerable<MultipartFormDataInformation> data)
        {
            return this.ExecuteSendMultipartFormDataRemoteHost(url, HttpMethod.Post, data);
        }

        protected string DeleteRemoteHost(string url)
        {
            return this.ExecuteSendRemoteHost(url, null, HttpMethod.Delete, null);
        }

        protected string GetCommunicationSocket(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentNullException("url");
            }

            return this.ExecuteSocketHttpRequest(string.Format(CultureInfo.InvariantCulture, GET_SOCKET_HTTP_REQUEST, url));
        }

        /// <summary>
        /// Both arguments must be non-blank; the whole request, body included, is built as one
        /// string and sent in a single write.
        /// </summary>
        protected string PostCommunicationSocket(string url, string body)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentNullException("url");
            }

            if (string.IsNullOrWhiteSpace(body))
            {
                throw new ArgumentNullException("body");
            }

            return this.ExecuteSocketHttpRequest(string.Format(CultureInfo.InvariantCulture, POST_SOCKET_HTTP_REQUEST, url, body.Length, body));
        }

        private string ExecuteSendJsonRemoteHost(string url, HttpMethod method, object value)
        {
            return this.ExecuteSendRemoteHost(url, null, method, JsonContent.Create(value));
        }

        /// <summary>
        /// Parts are added in enumeration order; a part with a blank file name is added as a plain
        /// form field, otherwise as a file field.
        /// </summary>
        private string ExecuteSendMultipartFormDataRemoteHost(string url, HttpMethod method, IEnumerable<MultipartFormDataInformation> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            MultipartFormDataContent multipartFormDataContent = new MultipartFormDataContent();
            foreach (MultipartFormDataInformation mfdi in data)
            {
                if(string.IsNullOrWhiteSpace(mfdi.FileName))
                {
                    multipartFormDataContent.Add(mfdi.Content, mfdi.FormName);
                }
                else
                {
                    multipartFormDataContent.Add(mfdi.Content, mfdi.FormName, mfdi.FileName);
                }
            }

            return this.ExecuteSendRemoteHost(url, null, method, multipartFormDataContent);
        }

        /// <summary>
        /// Returns the response body on a success status; returns null on a non-success status, an
        /// HttpRequestException or an AggregateException, each logged as a warning. Any other
        /// exception propagates to the caller.
        /// </summary>
        private string ExecuteSendRemoteHost(string url, AuthorizationToken authorizationToken, HttpMethod method, HttpContent content)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentNullException("url");
            }

            string stringContent = null;
            // Removing the leading slash keeps the concatenation below from producing a double
            // slash after the host's trailing slash.
            if (url.StartsWith("/", StringComparison.Ordinal))
            {
                url = url.Substring(1);
            }

            using (HttpClientHandler clientHandler = new HttpClientHandler())
            {
                // the local system uses self signed certificates, so accept them only for the loopback host
                clientHandler.ServerCertificateCustomValidationCallback =
                    (sender, cert, chain, sslPolicyErrors) =>
                    {
                        // Hosts that are not loopback still receive standard validation, because
                        // any policy error then returns false.
                        return sslPolicyErrors == SslPolicyErrors.None || m_remoteHost.IsLoopback;
                    };

                clientHandler.SslProtocols = SslProtocols.Tls12;

                // A new handler and client are created and disposed on every call, so no
                // connection state carries over between requests.
                using (HttpClient httpClient = new HttpClient(clientHandler))
                {
                    string uri = string.Format(CultureInfo.InvariantCulture, "{0}{1}", m_remoteHost, url);
                    using (HttpRequestMessage requestMessage = new HttpRequestMessage(method, uri))
                    {
                        // Falls back to the instance token when the caller passed none.
                        if (authorizationToken == null)
                        {
                            authorizationToken = m_authorizationToken;
                        }

                        if (authorizationToken != null)
                        {
                            // token_type becomes the scheme and access_token the credentials, for
                            // example "Bearer <token>".
                            requestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(authorizationToken.token_type, authorizationToken.access_token);
                        }
                        requestMessage.Content = content;

                        try
                        {
                            using (HttpResponseMessage responseMessage = httpClient.Send(requestMessage))
                            {
                                if (responseMessage.IsSuccessStatusCode)
                                {
                                    // The body is read synchronously by blocking on the task.
                                    stringContent = responseMessage.Content.ReadAsStringAsync().Result;
                                }
                                else
                                {
                                    m_logger?.LogWarning("Unable to retrieve {0}: returned status {1}", uri, responseMessage.StatusCode);
                                }
                            }
                        }
                        catch (System.Net.Http.HttpRequestException fileLoadingException)
                        {
                            m_logger?.LogWarning("Unable to retrieve {0}: {1}", uri, fileLoadingException.Message);
                            if (fileLoadingException.InnerException != null)
                            {
                                m_logger?.LogWarning("Unable to retrieve {0}: {1}", uri, fileLoadingException.InnerException.Message);
                            }
                        }
                        catch (System.AggregateException aggr)
                        {
                            m_logger?.LogWarning("Unable to to retrieve {0}: {1}", uri, aggr.InnerException.Message);
                        }
                    }
                }
            }

            return stringContent;
        }

        /// <summary>
        /// Connects, sends the request as ASCII, and accumulates the reply in 40K chunks until
        /// IsResponseComplete returns true or the peer closes (Receive returns 0). Returns the
        /// parsed body, or null when nothing arrived, no header terminator was found, or a
        /// SocketException or ArgumentNullException was caught and logged.
        /// </summary>
        private string ExecuteSocketHttpRequest(string httpRequest)
        {
            if (string.IsNullOrWhiteSpace(m_communicationSocket))
            {
                throw new InvalidOperationException();
            }

            string body = null;
            using (Socket httpSocket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP))
            {
                try
                {
                    EndPoint socketEp = null;
                    socketEp = new UnixDomainSocketEndPoint(m_communicationSocket);

                    httpSocket.Connect(socketEp);
                    byte[] requestBytes = Encoding.ASCII.GetBytes(httpRequest);

                    httpSocket.Send(requestBytes);

                    byte[] responseBytes = new byte[40 * 1024]; // 40K bytes
                    StringBuilder response = new StringBuilder();
                    int length;
                    while ((length = httpSocket.Receive(responseBytes)) > 0)
                    {
                        response.Append(Encoding.ASCII.GetString(responseBytes, 0, length));
                        // The accumulated text is rechecked after every chunk, since a header or
                        // body may be split across reads.
                        if (IsResponseComplete(response.ToString()))
                        {
                            break;
                        }
                    }

                    if (response.Length > 0)
                    {
                        HttpMessage message = HttpMessage.Create(response.ToString());

                        if (message != null && message.Body != null)
                        {
                            body = message.Body;
                        }
                    }
                }
                catch (SocketException ex)
                {
                    m_logger?.LogWarning("AuthorizationServiceProxy.GetAuthenticationToken exception: {0}", ex);
                }
                catch (ArgumentNullException anex)
                {
                    m_logger?.LogWarning("AuthorizationServiceProxy.GetAuthenticationToken ArgumentNullException: {0}", anex);
                }
            }

            return body;
        }

        /// <summary>
        /// Decides whether enough bytes have arrived. It finds the header end at CRLFCRLF or,
        /// failing that, LFLF; without either it returns false. With a Content-Length, the text
        /// after the separator must reach that count: header end at 38, separator 4, length 10
        /// means complete once the response holds 52 characters. Without one, it waits for the
        /// "0\r\n\r\n" that ends a chunked body.
        /// </summary>
        private static bool IsResponseComplete(string response)
        {
            int separatorLength = 4;
            int headerEnd = response.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (headerEnd < 0)
            {
                separatorLength = 2;
                headerEnd = response.IndexOf("\n\n", StringComparison.Ordinal);
            }

            if (headerEnd < 0)
            {
                return false;
            }

            foreach (string line in response.Substring(0, headerEnd).Split('\n'))
            {
                string trimmed = line.Trim();
                int contentLength;
                if (trimmed.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase) &&
                    int.TryParse(trimmed.Substring(15).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out contentLength))
                {
                    return response.Length - headerEnd - separatorLength >= contentLength;
                }
            }

            return response.EndsWith("0\r\n\r\n", StringComparison.Ordinal);
        }
    }
}
