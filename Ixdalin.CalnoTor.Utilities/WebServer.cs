/*
 * Hosts a Kestrel server on localhost that serves static web files from one folder, streams
 * server-sent events and can host MVC controllers. Initialize checks the folder, picks index.html
 * or index.min.html, then builds and starts the host once; later calls while a host exists return
 * false. Paths under the entry point go either to an event stream, which holds the request until
 * the client disconnects, or to HandleRegularRequest, which resolves a file inside the folder and
 * sends it with a content type and cache header. Every other path is redirected under the entry
 * point. The nested WebServerLogger forwards framework log output to the ILogging instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Ixdalin.Omneo.Helpers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace Ixdalin.CalnoTor.Utilities;

/// <summary>
/// The task of the WebServer class is to serve the web assets of the given location: .htm, .css, .js, .png, ...
/// </summary>
public class WebServer : BaseClass
{
    /// <summary>
    /// Threshold in milliseconds: HandleRegularRequest logs a warning for any file request that
    /// takes longer than this.
    /// </summary>
    public const long WEBSERVER_REQUEST_WARNING_TIME = 10000; // 10 seconds 

    //Content type for server-sent-events from web server
    private const string EVENT_STREAM_MIME_TYPE = "text/event-stream";

    /// <summary>
    /// A request path that starts with one of these prefixes has the prefix removed and is then
    /// looked up in the top level of the web location.
    /// </summary>
    private static readonly ReadOnlyCollection<string> SUB_FOLDERS_TO_MAP_TO_ROOT
        = new List<string>() { "~@bci-web-core/common-styles/fonts/" }.AsReadOnly();

    private readonly ILogging? m_logger;
    /// <summary>
    /// Either empty or ending with "/". It is prepended to every route, so "app/" gives routes such
    /// as "/app/{*path}".
    /// </summary>
    private readonly string m_webEntryPoint;

    private string? m_webLocation;
    /// <summary>
    /// Set by Initialize to index.html, or to index.min.html when index.html is absent. Served for
    /// root and extensionless requests.
    /// </summary>
    private string? m_indexFile;

    /// <summary>
    /// Null until Initialize starts a host and again after Dispose. While it is set, further
    /// Initialize calls return false.
    /// </summary>
    private IWebHost? m_webServer;

    public WebServer(ILogging? logger, string webEntryPoint)
    {
        if (webEntryPoint == null)
            throw new ArgumentNullException("webEntryPoint");
        // An empty entry point maps routes at the site root. A non-empty one must end with "/"
        // because route templates append directly to it.
        if ((webEntryPoint.Length > 0) && (false == webEntryPoint.EndsWith("/", StringComparison.Ordinal)))
            throw new ArgumentException("Value should end with a slash", "webEntryPoint");

        m_logger = logger;
        m_webEntryPoint = webEntryPoint;
    }

    /// <summary>
    /// Loads web resources and start web server.
    /// </summary>
    /// <param name="webLocation">Path to web resources</param>
    /// <param name="webServerPort">The web server port</param>
    public bool Initialize(string webLocation, int webServerPort, string? wcfServiceRoot, Type? wcfServiceType, params IEventServer[] eventServers)
    {
        // Stays true when no web location is given, so the host still starts; file requests then
        // get 404 because the location is blank.
        bool result = true;

        m_webLocation = webLocation;

        if (false == string.IsNullOrWhiteSpace(m_webLocation))
        {
            m_indexFile = "index.html";
            // The minified name is picked without checking that it exists; the File.Exists check
            // below decides whether the server starts.
            if (false == File.Exists(Path.Combine(m_webLocation, m_indexFile)))
                m_indexFile = "index.min.html";

            m_logger?.LogInfo("Weblocation is: \"{0}\"", m_webLocation);
            result = Directory.Exists(m_webLocation);

            if (result)
            {
                result = File.Exists(Path.Combine(m_webLocation, m_indexFile));
                if (result)
                {
                    m_logger?.LogDebug("Found web pages in {0}", m_webLocation);
                }
                else
                {
                    m_logger?.LogError("Web pages are not found in {0}, so web server is not started", m_webLocation);
                }
            }
            else
            {
                m_logger?.LogError("The web location {0} does not exist", m_webLocation);
            }
        }

        // Gives false when a host already exists, so a repeated call neither builds nor starts a
        // second one.
        result = (result && (null == m_webServer));
        if (result && (null == m_webServer))
		{

            m_webServer = new WebHostBuilder()
                            .ConfigureLogging((logging) =>
                            {
                                // Removing the default providers sends framework logging only to
                                // the bridge below, or nowhere when no logger was given.
                                logging.ClearProviders();

                                if (m_logger != null)
                                {
                                    logging.AddProvider(new WebServerLogger(m_logger));
                                }
                            })
                            .Configure((configureapp) =>
                            {
                                // Middleware runs in registration order. Compression comes before
                                // routing and the header step, so every endpoint response passes
                                // through all three.
                                configureapp.UseResponseCompression();
                                configureapp.UseRouting();
                                // Adds the frame and XSS headers to each response before the
                                // endpoint runs.
                                configureapp.Use(async (context, next) =>
                                        {
                                            context.Response.Headers.XFrameOptions = "SAMEORIGIN";
                                            context.Response.Headers.XXSSProtection = "1";

                                            await next();
                                        });

                                configureapp.UseEndpoints(endpoints =>
                                {
                                    // Controllers are mapped only when both a service root and a
                                    // type are given. ConfigureServices checks the same condition
                                    // to register them.
                                    if (!string.IsNullOrWhiteSpace(wcfServiceRoot) && (null != wcfServiceType))
                                    {
                                        endpoints.MapControllers();
                                    }

                                    //do mapping of the server side events
                                    foreach (IEventServer eventServer in eventServers)
                                    {
                                        // Each event server gets its own route; for example, entry
                                        // point "app/" and stream "events" give "/app/events".
                                        endpoints.MapGet(string.Format(CultureInfo.InvariantCulture, "/{0}{1}", m_webEntryPoint, eventServer.Stream),
                                                                            async context =>
                                                                            {
                                                                                // Only an Accept header exactly equal to
                                                                                // text/event-stream is streamed. Any other value,
                                                                                // including a list with extra media types, gets 406.
                                                                                if (string.Equals(EVENT_STREAM_MIME_TYPE, context.Request.Headers.Accept, StringComparison.Ordinal))
                                                                                {
                                                                                    context.Response.StatusCode = 200;
                                                                                    context.Response.ContentLength = long.MaxValue;
                                                                                    context.Response.ContentType = EVENT_STREAM_MIME_TYPE;

                                                                                    // Flushing sends the status line and headers now,
                                                                                    // before any event is written.
                                                                                    await context.Response.Body.FlushAsync().ConfigureAwait(true);

                                                                                    // The request stays inside the synchronous
                                                                                    // WaitForDisconnect call until it returns. Only then
                                                                                    // is the client removed, so the connection stays
                                                                                    // open for the whole stream.
                                                                                    string connectionId = eventServer.AddEventClient(context);

                                                                                    eventServer.WaitForDisconnect(connectionId);

                                                                                    eventServer.RemoveEventClient(connectionId);

                                                                                    await Task.FromResult(true).ConfigureAwait(true);
                                                                                }
                                                                                else
                                                                                {
                                                                                    context.Response.StatusCode = (int)System.Net.HttpStatusCode.NotAcceptable;
                                                                                    // Writing an empty body completes the 406 response.
                                                                                    await context.Response.WriteAsync(string.Empty).ConfigureAwait(true);
                                                                                }
                                                                            });
                                    }

                                    //do mapping 
                                    endpoints.MapGet(string.Format(CultureInfo.InvariantCulture, "/{0}{{*path}}", m_webEntryPoint),
                                                                    async context =>
                                                                    {
                                                                        // The catch-all segment after the entry point is the
                                                                        // file to serve. For the entry point itself the
                                                                        // value is null, which HandleRegularRequest treats
                                                                        // as empty.
                                                                        await HandleRegularRequest(context, m_webLocation, context.Request.RouteValues["path"]?.ToString()).ConfigureAwait(true);
                                                                    });

                                    // Lowest-priority catch-all: any GET outside the entry point
                                    // is redirected into it.
                                    endpoints.MapGet("/{*path}", context =>
                                        {
                                            string actualPath = "/" + m_webEntryPoint;
                                            if (!string.Equals(context.Request.Path + "/", m_webEntryPoint, StringComparison.Ordinal))
                                            {
                                                // The original path is appended under the entry
                                                // point; for example, "/logo.png" with entry point
                                                // "app/" goes to "/app/logo.png".
                                                actualPath = "/" + m_webEntryPoint + context.Request.RouteValues["path"];
                                            }

                                            m_logger?.LogDebug("Redirecting client to: {0}", actualPath);
                                            // Passing true makes the redirect permanent (301), so
                                            // browsers may cache it.
                                            context.Response.Redirect(actualPath, true);
                                            return Task.CompletedTask;
                                        });
                                });
                            })
                            .UseUrls(string.Format(CultureInfo.InvariantCulture, "http://localhost:{0}", webServerPort))
                            .UseShutdownTimeout(new TimeSpan(0, 0, 10))
                            .UseKestrel(serverOptions =>
                            {
                                // Suppresses the Server response header.
                                serverOptions.AddServerHeader = false;

                                // Configure the 'Keep alive' to 120 seconds, so when a client 'historyLoggerReady' and afterwards 'historyLoggerLost'
                                // this client will be disconnected within 120 seconds
                                serverOptions.Limits.KeepAliveTimeout = TimeSpan.FromSeconds(60 * 2);
                                // Caps open connections at 1000. Event streams hold their
                                // connection for as long as they run, so they count toward this
                                // cap.
                                serverOptions.Limits.MaxConcurrentConnections = 1000;
                                // Zero allowed upgraded connections means upgrade requests such as
                                // WebSocket are refused.
                                serverOptions.Limits.MaxConcurrentUpgradedConnections = 0;
                            })
                            .ConfigureServices(delegate (IServiceCollection services)
                            {
                                services.AddResponseCompression();

                                if (!string.IsNullOrWhiteSpace(wcfServiceRoot) && (null != wcfServiceType))
                                {
                                    // Loads controllers from the given type's assembly and
                                    // registers them as services. Non-nullable reference
                                    // properties are not treated as implicitly required during
                                    // validation.
                                    services.AddControllers(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true).AddApplicationPart(wcfServiceType.Assembly).AddControllersAsServices();
                                }

                                services.AddRouting();
                            })
                            .Build();

            // Start is synchronous: when it returns, the server is listening and handles requests
            // in the background.
            m_webServer.Start();
            m_logger?.LogInfo("Web Server is running on port {0}", webServerPort);
        }

        return result;
    }

    /// <summary>
    /// Shutdown web server gracefully
    /// </summary>
    public void Shutdown()
    {
        if (null != m_webServer)
        {
            // Waits for the host to stop, with the 10-second shutdown timeout set on the builder.
            // The host object itself is kept until Dispose.
            m_webServer.StopAsync().Wait();
        }
    }

    /// <summary>
    /// Maps the request path to a file inside webLocation and sends it with status 200, or sends
    /// 404 or 405 with an empty body. Also times the request against
    /// WEBSERVER_REQUEST_WARNING_TIME.
    /// </summary>
    private async Task HandleRegularRequest(HttpContext context, string webLocation, string? requestedFile)
    {
        if (requestedFile == null)
            requestedFile = string.Empty;

        m_logger?.LogDebug("Regular request: {0} /{1}", context.Request.Method, requestedFile);

        Stopwatch stopWatch = Stopwatch.StartNew();

        if (false == string.IsNullOrWhiteSpace(webLocation))
        {
            // Only GET reaches the file lookup; any other method gets 405.
            if (string.Equals(HttpMethod.Get.Method, context.Request.Method, StringComparison.Ordinal))
            {
                foreach (string subfolder in SUB_FOLDERS_TO_MAP_TO_ROOT)
                {
                    if (requestedFile.StartsWith(subfolder, StringComparison.Ordinal))
                    {
                        requestedFile = requestedFile.Remove(0, subfolder.Length);
                        // The search pattern inserts ".*" before the extension. For example,
                        // "~@bci-web-core/common-styles/fonts/icons.woff2" becomes "icons.woff2"
                        // and searches for "icons.*.woff2".
                        string[] files = Directory.GetFiles(webLocation, System.IO.Path.GetFileNameWithoutExtension(requestedFile) + ".*" + System.IO.Path.GetExtension(requestedFile));
                        // Only a single match replaces the request. With zero or several matches,
                        // the stripped name is kept and looked up directly.
                        if (1 == files.Length)
                        {
                            requestedFile = files[0];
                        }
                    }
                }

                // Empty paths, paths ending in "/" and extensionless paths all get the index file;
                // for example, "settings/users" is served the index file.
                if (string.IsNullOrEmpty(requestedFile) || requestedFile.EndsWith("/", StringComparison.Ordinal) || string.IsNullOrEmpty(Path.GetExtension(requestedFile)))
                {
                    requestedFile = m_indexFile;    // Plain request to file system root or a path should always return the index file
                }

                // GetFullPath resolves ".." segments before the prefix check below.
                string actualFile = Path.GetFullPath(Path.Combine(webLocation, requestedFile));
                // The trailing separator means a sibling folder such as "web2" next to "web" does
                // not pass as inside the root, and "../x.txt" fails the check too.
                string rootPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(webLocation)) + Path.DirectorySeparatorChar;
                bool insideRoot = actualFile.StartsWith(rootPath, StringComparison.Ordinal);

                // Logs whether the resolved file exists, even when it lies outside the root.
                m_logger?.LogDebug("Need to serve {0} file: {1}", File.Exists(actualFile) ? "existing" : "missing", actualFile);

                if (insideRoot && File.Exists(actualFile))
                {
                    context.Response.StatusCode = 200;
                    // Content length comes from the file on disk, so it matches the bytes that
                    // SendFileAsync writes.
                    context.Response.ContentLength = new FileInfo(actualFile).Length;
                    context.Response.ContentType = GetContentType(actualFile);

                    SetCacheControlHeader(context.Response.Headers, actualFile);

                    await context.Response.SendFileAsync(actualFile).ConfigureAwait(true);
                }
                else
                {
                    m_logger?.LogWarning("Regular request {0} /{1}: file not found", context.Request.Method, requestedFile);
                    context.Response.StatusCode = (int)System.Net.HttpStatusCode.NotFound;
                    await context.Response.WriteAsync(string.Empty).ConfigureAwait(true);
                }
            }
            else
            {
                m_logger?.LogWarning("Regular request {0} /{1}: method not allowed", context.Request.Method, requestedFile);
                context.Response.StatusCode = (int)System.Net.HttpStatusCode.MethodNotAllowed;
                await context.Response.WriteAsync(string.Empty).ConfigureAwait(true);
            }
        }
        else
        {
            context.Response.StatusCode = (int)System.Net.HttpStatusCode.NotFound;
            await context.Response.WriteAsync(string.Empty).ConfigureAwait(true);
        }

        // The timing covers every branch, including the 404 and 405 responses.
        stopWatch.Stop();

        if (stopWatch.ElapsedMilliseconds > WEBSERVER_REQUEST_WARNING_TIME)
        {
            m_logger?.LogWarning("Regular request {0} /{1} took {2} ms", context.Request.Method, requestedFile, stopWatch.ElapsedMilliseconds);
        }
    }

    /// <summary>
    /// Sets the Cache-Control header only for image and font files; the extension check here
    /// ignores case.
    /// </summary>
    private void SetCacheControlHeader(IHeaderDictionary headers, string actualFile)
    {
        //add cache rule for images and fonts because they are not likely to change very often: cache for 7 days
        if (actualFile.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ||
            actualFile.EndsWith(".gif", StringComparison.OrdinalIgnoreCase) ||
            actualFile.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
            actualFile.EndsWith(".woff", StringComparison.OrdinalIgnoreCase) ||
            actualFile.EndsWith(".woff2", StringComparison.OrdinalIgnoreCase))
        {
            // 60 × 60 × 24 × 7 = 604800 seconds.
            const int Week = (60 * 60 * 24) * 7;
            m_logger?.LogDebug("Adding CacheControl header for {0}", actualFile);
            // "private" keeps shared caches from storing the response, and "no-transform" stops
            // intermediaries from changing it.
            headers["Cache-Control"] = string.Format(CultureInfo.InvariantCulture, "private, max-age={0}, no-transform", Week);
        }
    }

    /// <summary>
    /// Returns a content type based on file extension.
    /// </summary>
    private string GetContentType(string actualFile)
    {
        string? result = null;

        // Path.GetExtension keeps the dot and the switch compares case-sensitively, so "logo.PNG"
        // is served as text/plain. Any unlisted extension also falls back to text/plain.
        switch (Path.GetExtension(actualFile))
        {
            case ".gif": result = "image/gif"; break;
            case ".jpg": result = "image/jpeg"; break;
            case ".png": result = "image/png"; break;
            case ".svg": result = "image/svg+xml"; break;
            case ".js": result = "application/javascript"; break;
            case ".json": result = "application/json"; break;
            case ".css": result = "text/css"; break;
            case ".ico": result = "image/vnd.microsoft.icon"; break;
            case ".woff": result = "font/woff"; break;
            case ".woff2": result = "font/woff2"; break;
            case ".ttf": result = "font/ttf"; break;
            case ".html": result = "text/html"; break;
            default: result = "text/plain"; break;
        }

        m_logger?.LogDebug("Return ContentType for {0}: {1}", actualFile, result);

        return result;
    }

    /// <summary>
    /// Release all allocated managed and unmanaged resources used by this instance.
    /// </summary>
    /// <param name="disposing">Is true when called from Dispose(), otherwise false.</param>
    protected override void Dispose(bool disposing)
    {
        // Do not re-create Dispose clean-up code here.
        // Calling Dispose(false) is optimal in terms of
        // readability and maintainability.
        if (false == Disposed)
        {
            // Only the host is released here; a stop through Shutdown is a separate call.
            if (disposing)
            {
                if (null != m_webServer)
                {
                    m_webServer.Dispose();
                    m_webServer = null;
                }
            }
            // Dispose unmanaged resources here - no need for this instance
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Serves as both the logger provider and the logger. Every category gets this one instance, so
    /// all framework messages share the same prefix and target.
    /// </summary>
    private class WebServerLogger : BaseClass, ILogger, ILoggerProvider
    {
        private ILogging? m_logger;

        public WebServerLogger(ILogging logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// Scopes are not supported, so null is returned.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state) => null!;
        /// <summary>
        /// Every level is reported as enabled, so each framework message reaches Log.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string?> formatter)
        {
            // The formatter builds the message text; it is prefixed with "WebServer:" and the
            // event id's text.
            string message = string.Format(CultureInfo.InvariantCulture, "WebServer: event {0}:  {1}", eventId, formatter(state, exception));

            // Critical goes to LogFatal. Information, Debug and Trace all go to LogDebug.
            // LogLevel.None matches no case and is dropped.
            switch (logLevel)
            {
                case LogLevel.Critical: m_logger?.LogFatal(message); break;
                case LogLevel.Error: m_logger?.LogError(message); break;
                case LogLevel.Warning: m_logger?.LogWarning(message); break;
                case LogLevel.Information:
                case LogLevel.Debug:
                case LogLevel.Trace: m_logger?.LogDebug(message); break;
            }

            // Whatever the level, an exception's type and stack trace are logged again as an
            // error. Only the first inner exception is included.
            if (null != exception)
            {
                m_logger?.LogError("WebServer exception: {0}\n{1}", exception.GetType().FullName, exception.StackTrace);
                if (exception.InnerException != null)
                {
                    m_logger?.LogError("WebServer inner exception: {0}\n{1}", exception.InnerException.GetType().FullName, exception.InnerException.StackTrace);
                }
            }
        }

        /// <summary>
        /// Returns the same instance for every category name.
        /// </summary>
        public ILogger CreateLogger(string categoryName) => this;
    }
}
