/*
 * Wraps an application's web API for synchronous JSON calls over HTTPS, with an optional
 * server-sent event stream. Request helpers append a method name to a fixed base URL, add JSON and
 * authorization headers, and report each outcome as one of the derived class's TConfigResult
 * values (OK, request failed, unable to parse). When an events path is configured, a background
 * thread keeps the stream open, reconnects after a one-second pause, hands each non-blank line to
 * DispatchEvent, and raises established and lost events. Start must run before any request, and
 * Stop cancels the shared token before it disposes the web client and joins the event thread.
 */
namespace Ixdalin.CalnoTor.Utilities.ApplicationProxies
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Net.Security;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using System.Text.Json;
    using System.Threading;
    using System.Threading.Tasks;
    using Ixdalin.CalnoTor.Utilities.Json;
    using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
    using Ixdalin.CalnoTor.Utilities.WebInterfaces;
    using Ixdalin.Omneo.Helpers;

    public abstract partial class BaseApplicationProxy<TConfigResult> : BaseClass, IBaseServerCommunication
        where TConfigResult : Enum
    {
        /// <summary>
        /// Optional: every log call in this class goes through the null-conditional operator, so a
        /// null logger only turns logging off.
        /// </summary>
        private ILogging? m_logger;

        private string m_wcfBaseUrl;

        /// <summary>
        /// Null when no events path was given, in which case Start creates no event client.
        /// </summary>
        private Uri? m_eventsUrl;

        /// <summary>
        /// Created by Start and released by Stop or Dispose; DownloadString and UploadString throw
        /// InvalidOperationException while it is null.
        /// </summary>
        private InternalWebClient? m_webClient;

        /// <summary>
        /// Exists only while started with an events URL; Stop and Dispose stop its thread and drop
        /// it, so the next Start builds a new one.
        /// </summary>
        private EventClient? m_eventClient;

        /// <summary>
        /// Shared with the event worker, which waits on its token for the stream and for each line.
        /// Stop cancels it and Start replaces a cancelled one, so a cancelled source is never
        /// reused.
        /// </summary>
        private CancellationTokenSource m_cancellationTokenSource;

        /// <summary>
        /// Cleared to null when the event stream is lost; the event worker treats a connection as
        /// established only once this and m_applicationVersion are both non-empty.
        /// </summary>
        private string m_connectionId;

        /// <summary>
        /// Cleared together with m_connectionId on connection loss, and checked alongside it before
        /// the established event is raised.
        /// </summary>
        private string m_applicationVersion;

        private bool m_isDevelopment;

        protected BaseApplicationProxy(ILogging? logger, Uri baseUrl, string wcfBase, string events)
        {
            if (null == baseUrl)
            {
                throw new ArgumentNullException(nameof(baseUrl));
            }

            if (!baseUrl.IsAbsoluteUri)
            {
                throw new ArgumentException("The value should be an absolute URL", nameof(baseUrl));
            }

            if (string.IsNullOrWhiteSpace(wcfBase))
            {
                throw new ArgumentNullException(nameof(wcfBase));
            }

            if (!wcfBase.EndsWith("/", StringComparison.Ordinal))
            {
                throw new ArgumentException("Value should end with a slash", nameof(wcfBase));
            }

            m_logger = logger;
            m_wcfBaseUrl = baseUrl.ToString() + wcfBase;
            // A null, empty or whitespace events path leaves m_eventsUrl null and disables the
            // event stream.
            if (!string.IsNullOrWhiteSpace(events))
            {
                m_eventsUrl = new Uri(baseUrl.ToString() + events);
            }

            // Created here, not in Start, so Stop and Dispose can cancel it even if Start was
            // never called.
            m_cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Raised on the event worker thread, at most once per stream connection, after a
        /// dispatched line leaves both ConnectionId and ApplicationVersion non-empty.
        /// </summary>
        public event EventHandler<EventArgs>? EventStreamConnectionEstablished;

        /// <summary>
        /// Raised on the event worker thread when the server closes the stream, or when a read
        /// fails after the connection was established. ConnectionId and ApplicationVersion are
        /// cleared after the handlers return.
        /// </summary>
        public event EventHandler<EventArgs>? EventStreamConnectionLost;

        public event EventHandler<ProgressData>? BulkProgress;

        /// <summary>
        /// Null until assigned, and null again after the event stream is lost.
        /// </summary>
        public string ConnectionId
        {
            get
            {
                return m_connectionId;
            }
        }

        public string ApplicationVersion
        {
            get
            {
                return m_applicationVersion;
            }
        }

        public bool IsDevelopment
        {
            get
            {
                return m_isDevelopment;
            }
        }

        /// <summary>
        /// Can be called again after Stop: a cancelled token source is swapped for a fresh one. The
        /// web and event clients are created only when missing, so repeated calls while running
        /// change nothing.
        /// </summary>
        public void Start()
        {
            if (m_cancellationTokenSource.IsCancellationRequested)
            {
                m_cancellationTokenSource.Dispose();
                m_cancellationTokenSource = new CancellationTokenSource();
            }

            if (null == m_webClient)
            {
                m_webClient = new InternalWebClient(this);
            }

            // The event stream is optional; without an events URL only the request/response
            // helpers work.
            if (null != m_eventsUrl && m_eventClient == null)
            {
                m_eventClient = new EventClient(this, m_eventsUrl);
                m_eventClient.Start();
            }
        }

        /// <summary>
        /// Cancels the shared token first so the event worker's pending waits end and the Join
        /// inside EventClient.Stop can return. The worker may still sleep up to a second before it
        /// exits.
        /// </summary>
        public void Stop()
        {
            m_cancellationTokenSource.Cancel();
            if (null != m_webClient)
            {
                m_webClient.Dispose();
                m_webClient = null;
            }

            if (m_eventClient != null)
            {
                m_eventClient.Stop();
                m_eventClient = null;
            }
        }

        protected ILogging? Logger
        {
            get
            {
                return m_logger;
            }
        }

        /// <summary>
        /// Uses default serializer options, so property names are written exactly as declared on T.
        /// </summary>
        protected static string SerializeRequest<T>(T obj)
        {
            return JsonSerializer.Serialize<T>(obj);
        }

        /// <summary>
        /// The status starts as OK and becomes UnableToParseResponse for blank text or any
        /// deserialization exception, with result left at default. Property names match
        /// case-insensitively. A JSON literal null parses without error, so the status stays OK
        /// while result is null for reference types.
        /// </summary>
        protected void DeserializeResponse<T>(string response, out TConfigResult configurationResult, out T result)
        {
            configurationResult = GetConfigurationResultOk();
            result = default(T)!;
            if (!string.IsNullOrWhiteSpace(response))
            {
                try
                {
                    result = JsonSerializer.Deserialize<T>(response, new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) !;
                }
                catch (Exception ex)
                {
                    result = default(T)!;
                    configurationResult = GetConfigurationResultUnableToParseResponse();
                    m_logger?.LogDebug("Exception on deserializing: {0}: {1}", ex.GetType().FullName, ex.Message);
                }
            }
            else
            {
                // Reached for null as well as for empty or whitespace text; null is what the
                // download and upload helpers return after a failed request.
                configurationResult = GetConfigurationResultUnableToParseResponse();
                m_logger?.LogDebug("Trying to parse empty string");
            }
        }

        /// <summary>
        /// Delegates to InternalWebClient. After a failed request the returned string is null and
        /// configurationResult is RequestFailed, so callers check the status before parsing, as
        /// AuthorizedApplicationProxy.GetAuthorizations does.
        /// </summary>
        protected string DownloadString(string wcfMethod, out TConfigResult configurationResult)
        {
            if (null == m_webClient)
            {
                throw new InvalidOperationException("The proxy is not started");
            }

            string completeUrl = string.Format(CultureInfo.InvariantCulture, "{0}{1}", m_wcfBaseUrl, wcfMethod);
            return m_webClient.DownloadString(completeUrl, out configurationResult);
        }

        /// <summary>
        /// Builds the URL the same way as DownloadString; data becomes the body, sent with the
        /// given HTTP method and a JSON content type.
        /// </summary>
        protected string UploadString(string wcfMethod, HttpMethod httpMethod, string data, out TConfigResult configurationResult)
        {
            if (null == m_webClient)
            {
                throw new InvalidOperationException("The proxy is not started");
            }

            if (null == httpMethod)
            {
                throw new ArgumentNullException(nameof(httpMethod));
            }

            string completeUrl = string.Format(CultureInfo.InvariantCulture, "{0}{1}", m_wcfBaseUrl, wcfMethod);
            return m_webClient.UploadString(completeUrl, httpMethod, data, out configurationResult);
        }

        /// <summary>
        /// Queried before every web request and every event stream connection attempt, so a changed
        /// token is used on the next call; null means no Authorization header is sent.
        /// </summary>
        protected abstract AuthorizationToken? GetAuthorizationToken();

        /// <summary>
        /// The derived class maps the three outcomes reported by the helpers onto its own
        /// TConfigResult values; results are compared with Equals against these values.
        /// </summary>
        protected abstract TConfigResult GetConfigurationResultOk();

        protected abstract TConfigResult GetConfigurationResultUnableToParseResponse();

        protected abstract TConfigResult GetConfigurationResultRequestFailed();

        protected abstract void HandleServerSentEvent(ServerSentEvent sse);

        /// <summary>
        /// Order matters: the web client is released first, then the token is cancelled before the
        /// event client is stopped so its blocked waits end and the thread join completes. The
        /// token source is disposed last because the worker reads it until it exits.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    if (null != m_webClient)
                    {
                        m_webClient.Dispose();
                        m_webClient = null;
                    }

                    if (m_eventClient != null)
                    {
                        m_cancellationTokenSource?.Cancel();
                        m_eventClient.Stop();
                        m_eventClient = null;
                    }

                    if (m_cancellationTokenSource != null)
                    {
                        m_cancellationTokenSource.Dispose();
                        m_cancellationTokenSource = null !;
                    }
                }
            }

            base.Dispose(disposing);
        }

        [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:File may only contain a single class", Justification = "Internal helper class")]
        private class InternalWebClient : BaseClass
        {
            private const string MIME_TYPE_JSON = "application/json";

            private BaseApplicationProxy<TConfigResult> m_parent;

            private HttpClientHandler m_httpClientHandler;

            private HttpClient m_httpClient;

            /// <summary>
            /// Builds one HttpClient on its own handler, restricted to TLS 1.2, and reuses it for
            /// every request until disposed.
            /// </summary>
            public InternalWebClient(BaseApplicationProxy<TConfigResult> parent)
            {
                if (null == parent)
                {
                    throw new ArgumentNullException(nameof(parent));
                }

                m_parent = parent;
                m_httpClientHandler = new HttpClientHandler();
                m_httpClientHandler.ServerCertificateCustomValidationCallback = (HttpRequestMessage sender, X509Certificate2 cert, X509Chain chain, SslPolicyErrors sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None || (sender.RequestUri?.IsLoopback ?? false); };
                m_httpClientHandler.SslProtocols = SslProtocols.Tls12;
                m_httpClient = new HttpClient(m_httpClientHandler);
            }

            /// <summary>
            /// Sends a blocking GET and returns the body text when the status code is a success. A
            /// non-success status or an HttpRequestException yields null and RequestFailed; other
            /// exceptions propagate to the caller.
            /// </summary>
            public string DownloadString(string address, out TConfigResult configurationResult)
            {
                string? result = null;
                m_parent.m_logger?.LogDebug("Download request {0}", address);
                configurationResult = m_parent.GetConfigurationResultOk();

                try
                {
                    using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, address);
                    {
                        SetRequestHeaders(request);
                        using HttpResponseMessage response = m_httpClient.Send(request) !;
                        {
                            if (response != null && response.IsSuccessStatusCode)
                            {
                                // Blocks on the async read because the whole method is
                                // synchronous.
                                result = response.Content.ReadAsStringAsync().Result;
                            }
                            else
                            {
                                configurationResult = m_parent.GetConfigurationResultRequestFailed();
                                m_parent.m_logger?.LogWarning("Failed server GET {0}: status code = {1}", address, response.StatusCode);
                            }
                        }
                    }
                }
                catch (HttpRequestException ex)
                {
                    configurationResult = m_parent.GetConfigurationResultRequestFailed();
                    result = null;
                    m_parent.m_logger?.LogWarning("Failed server GET {0}: exception = {1}", address, ex?.Message);
                }

                m_parent.m_logger?.LogDebug("Download request {0}: configurationResult = {1}, response = {2}", address, configurationResult, result);
                return result!;
            }

            /// <summary>
            /// Same flow as DownloadString, with data sent as the body; the status and
            /// null-on-failure rules are the same.
            /// </summary>
            public string UploadString(string address, HttpMethod method, string data, out TConfigResult configurationResult)
            {
                string? result = null;
                m_parent.m_logger?.LogDebug("Upload request {0} {1}: data = {2}", method, address, data);
                configurationResult = m_parent.GetConfigurationResultOk();
                try
                {
                    using HttpRequestMessage request = new HttpRequestMessage(method, address);
                    {
                        // The content must be set before SetRequestHeaders, which sets the JSON
                        // content type only when a body is present.
                        request.Content = new StringContent(data);
                        SetRequestHeaders(request);
                        using HttpResponseMessage response = m_httpClient.Send(request) !;
                        {
                            if (response != null && response.IsSuccessStatusCode)
                            {
                                result = response.Content.ReadAsStringAsync().Result;
                            }
                            else
                            {
                                configurationResult = m_parent.GetConfigurationResultRequestFailed();
                                m_parent.m_logger?.LogWarning("Failed server {0} {1}: status code = {2}", method.Method, address, response.StatusCode);
                            }
                        }
                    }
                }
                catch (HttpRequestException ex)
                {
                    configurationResult = m_parent.GetConfigurationResultRequestFailed();
                    result = null;
                    m_parent.m_logger?.LogWarning("Failed server {0} {1}: exception = {2}", method.Method, address, ex?.Message);
                }

                m_parent.m_logger?.LogDebug("Upload request {0} {1}: configurationResult = {2}, response = {3}", method.Method, address, configurationResult, result);
                return result!;
            }

            /// <summary>
            /// Resets Accept to JSON on each request, and for a body replaces StringContent's
            /// default text/plain type with application/json. The token is fetched from the parent
            /// per request: token_type "Bearer" with access_token "abc" gives the header
            /// "Authorization: Bearer abc".
            /// </summary>
            private void SetRequestHeaders(HttpRequestMessage request)
            {
                request.Headers.Accept.Clear();
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(MIME_TYPE_JSON));
                if (request.Content != null)
                {
                    request.Content.Headers.ContentType = new MediaTypeWithQualityHeaderValue(MIME_TYPE_JSON);
                }

                AuthorizationToken? authorizationToken = m_parent.GetAuthorizationToken();
                if (authorizationToken != null)
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue(authorizationToken.token_type, authorizationToken.access_token);
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (!Disposed)
                {
                    if (disposing)
                    {
                        if (m_httpClient != null)
                        {
                            m_httpClient.Dispose();
                            m_httpClient = null !;
                        }

                        if (m_httpClientHandler != null)
                        {
                            m_httpClientHandler.Dispose();
                            m_httpClientHandler = null !;
                        }
                    }
                }

                base.Dispose(disposing);
            }
        }

        [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:File may only contain a single class", Justification = "Internal helper class")]
        private partial class EventClient
        {
            private const string MIME_TYPE_EVENT_STREAM = "text/event-stream";

            private const string EVENT_DATA_MESSAGE_TYPE = "data: ";

            private BaseApplicationProxy<TConfigResult> m_parent;

            private Uri m_eventUrl;

            /// <summary>
            /// Created once by Start; Stop joins it but does not clear it.
            /// </summary>
            private Thread? m_workerThread;

            /// <summary>
            /// Volatile so the worker thread sees the write made by Stop on another thread; the
            /// worker checks it before each reconnect attempt and before each line.
            /// </summary>
            private volatile bool m_keepReading;

            public EventClient(BaseApplicationProxy<TConfigResult> parent, Uri eventUrl)
            {
                if (null == parent)
                {
                    throw new ArgumentNullException(nameof(parent));
                }

                if (null == eventUrl)
                {
                    throw new ArgumentNullException(nameof(eventUrl));
                }

                m_parent = parent;
                m_eventUrl = eventUrl;
            }

            /// <summary>
            /// Sets the flag before the thread starts so the worker's first loop check passes; a
            /// later call only resets the flag and starts no second thread.
            /// </summary>
            public void Start()
            {
                m_keepReading = true;
                if (m_workerThread == null)
                {
                    m_workerThread = new Thread(() =>
                    {
                        EventWorker();
                    });

                    // As a background thread it does not keep the process alive if Stop is never
                    // called.
                    m_workerThread.IsBackground = true;
                    m_workerThread.Name = "EventClient";
                    m_workerThread.Start();
                }
            }

            /// <summary>
            /// Blocks the caller until the worker loop ends. It returns promptly only if the
            /// parent's token was cancelled first, because otherwise the worker may still be
            /// waiting on a stream read.
            /// </summary>
            public void Stop()
            {
                m_keepReading = false;
                if (m_workerThread != null)
                {
                    m_workerThread.Join();
                }
            }

            /// <summary>
            /// Each pass opens a new connection with a fresh client and handler and reads lines
            /// until a stop request, end of stream or an error. It then sleeps one second and
            /// retries while m_keepReading is true.
            /// </summary>
            private void EventWorker()
            {
                while (m_keepReading)
                {
                    m_parent.m_logger?.LogDebug("EventClient.EventWorker create new http client");
                    using (HttpClientHandler httpClientHandler = new HttpClientHandler())
                    {
                        httpClientHandler.ServerCertificateCustomValidationCallback = (HttpRequestMessage sender, X509Certificate2 cert, X509Chain chain, SslPolicyErrors sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None || m_eventUrl.IsLoopback; };
                        httpClientHandler.SslProtocols = SslProtocols.Tls12;
                        using (HttpClient httpClient = new HttpClient(httpClientHandler))
                        {
                            // The 5-second timeout applies to the request made by GetStreamAsync.
                            httpClient.Timeout = TimeSpan.FromSeconds(5);
                            httpClient.DefaultRequestHeaders.Accept.Clear();
                            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(MIME_TYPE_EVENT_STREAM));
                            bool connectionEstablished = false;
                            try
                            {
                                // Read on every attempt so a reconnect uses the current token; the
                                // header is added as "{token_type} {access_token}".
                                AuthorizationToken? authorizationToken = m_parent.GetAuthorizationToken();
                                m_parent.m_logger?.LogDebug("EventClient.EventWorker authorization authorizationToken.access_token = {0}", authorizationToken != null ? "<set>" : "<nil>");
                                if (authorizationToken != null)
                                {
                                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", string.Format(CultureInfo.InvariantCulture, "{0} {1}", authorizationToken.token_type, authorizationToken.access_token));
                                }

                                m_parent.m_logger?.LogDebug("Going to retrieve event stream at {0}", m_eventUrl);
                                Task<Stream> task = httpClient.GetStreamAsync(m_eventUrl);
                                // Waits with the shared token so Stop can abandon a pending
                                // connection; cancellation throws OperationCanceledException,
                                // which the catch below swallows.
                                task.Wait(m_parent.m_cancellationTokenSource.Token);

                                m_parent.m_logger?.LogDebug("Going to read event stream from {0}", m_eventUrl);
                                // The token registration that follows disposes the response stream
                                // on cancellation, which ends any pending read so the worker can
                                // exit.
                                using (StreamReader sr = new StreamReader(task.Result))
                                using (m_parent.m_cancellationTokenSource.Token.Register(() => task.Result.Dispose()))
                                {
                                    // Blank lines separate server-sent events and are skipped;
                                    // every other line goes to DispatchEvent in the order it
                                    // arrives.
                                    while (m_keepReading && !sr.EndOfStream)
                                    {
                                        Task<string?> linesTask = sr.ReadLineAsync();
                                        linesTask.Wait(m_parent.m_cancellationTokenSource.Token);
                                        string? line = linesTask.Result;
                                        if (!string.IsNullOrWhiteSpace(line))
                                        {
                                            DispatchEvent(line);
                                            // For example, the first line after which both
                                            // ApplicationVersion and ConnectionId are set raises
                                            // EventStreamConnectionEstablished. Later lines on the
                                            // same connection do not raise it again, because
                                            // connectionEstablished stays true until the next
                                            // attempt.
                                            if (!connectionEstablished && !string.IsNullOrEmpty(m_parent.ApplicationVersion) && !string.IsNullOrEmpty(m_parent.ConnectionId))
                                            {
                                                m_parent.m_logger?.LogDebug("Connected to event stream from {0}: connection id = {1}", m_eventUrl, m_parent.ConnectionId);
                                                m_parent.EventStreamConnectionEstablished?.Invoke(m_parent, EventArgs.Empty);
                                                connectionEstablished = true;
                                            }
                                        }
                                    }

                                    // The loop ends either because m_keepReading turned false or
                                    // because the server closed the stream; only the second case
                                    // reports a lost connection.
                                    if (sr.EndOfStream)
                                    {
                                        m_parent.m_logger?.LogWarning("Event stream from {0} closed by remote peer", m_eventUrl);
                                        HandleConnectionLost();
                                    }
                                }
                            }
                            catch (OperationCanceledException)
                            {
                            }
                            catch (Exception) when (!m_keepReading)
                            {
                            }
                            catch (Exception ex)
                            {
                                // Any other failure is logged. Connection lost is raised only if
                                // established had been raised on this attempt, so repeated failed
                                // connects do not fire it.
                                m_parent.m_logger?.LogWarning("Unable to connect to event stream at {0}: {1}", m_eventUrl, ex.Message);
                                if (connectionEstablished)
                                {
                                    HandleConnectionLost();
                                }
                            }
                        }
                    }

                    // Fixed retry delay; it also runs after a stop request, so Stop may wait about
                    // a second before Join returns.
                    Thread.Sleep(1000);
                }
            }

            /// <summary>
            /// Handlers run before the values are cleared, so they can still read the old
            /// ConnectionId and ApplicationVersion. Clearing them makes the next connection wait
            /// for fresh values before it raises established again.
            /// </summary>
            private void HandleConnectionLost()
            {
                m_parent.EventStreamConnectionLost?.Invoke(m_parent, EventArgs.Empty);
                m_parent.m_applicationVersion = null !;
                m_parent.m_connectionId = null !;
            }
        }
    }
}
