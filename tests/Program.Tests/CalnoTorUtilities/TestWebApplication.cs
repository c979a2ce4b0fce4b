/*
 * Holds the test scaffolding shared by the web tests. TestAuthorizations has read and write flags;
 * TestController turns the scopes "test.read" and "test.write" into them and grants
 * GetAuthorizations only with Read. TestWebApplication starts an EventServer and a WebServer on a
 * free localhost port, with an index page in a temporary folder, and gives tests an HttpClient
 * rooted at /test/. Token builds unsigned JWTs carrying scope claims. Disposal stops the client,
 * the web server and the event server in turn and then deletes the folder.
 */
using System.IdentityModel.Tokens.Jwt;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.CalnoTor.Utilities.Controllers;
using Ixdalin.CalnoTor.Utilities.Json;
using Microsoft.AspNetCore.Mvc;

namespace Program.Tests.CalnoTorUtilities;

/// <summary>
/// Flag values, so that All is Read | Write = 3.
/// </summary>
[Flags]
public enum TestAuthorizations : long
{
    None = 0,
    Read = 1L << 0,
    Write = 1L << 1,
    All = Read | Write
}

/// <summary>
/// The smallest application controller: one method that needs the read scope.
/// </summary>
[ApiController]
[Route("test/wcf")]
public class TestController : AuthorizedController<TestAuthorizations>
{
    /// <summary>
    /// The null or false overrides switch logging, snap data, diagnostics and logbook off for this
    /// controller.
    /// </summary>
    protected override ILogging? Logger => null;
    protected override bool SnapInformationAllowed => false;
    protected override string? ApplicationServiceName => null;
    protected override string? SnapSystemDataDirectory => null;
    protected override bool DiagnosticsAllowed => false;
    protected override IEnumerable<string>? LogbookUnits => null;

    protected override void AddApplicationDiagnosticsInfo(ZipArchive archive)
    {
    }

    protected override TestAuthorizations ParseAuthorizationScope(string scope)
    {
        // Any other scope string maps to None and adds no rights.
        return scope switch
        {
            "test.read" => TestAuthorizations.Read,
            "test.write" => TestAuthorizations.Write,
            _ => TestAuthorizations.None
        };
    }

    protected override TestAuthorizations GetAllAuthorizationsValue() => TestAuthorizations.All;

    [HttpGet]
    [Route("GetAuthorizations")]
    public Authorizations? GetAuthorizations()
    {
        // Returns null without Read; the tests read that null as a refused call.
        return IsAuthorized(TestAuthorizations.Read) ? new Authorizations(true, true, new List<PageAuthorization>()) : null;
    }
}

/// <summary>
/// A WebServer on a free localhost port with the test controller, an index page and the event stream "sse", as the programs start theirs.
/// </summary>
public sealed class TestWebApplication : IDisposable
{
    /// <summary>
    /// A temporary folder that serves as the web root; Dispose deletes it recursively.
    /// </summary>
    private readonly string m_webLocation = Directory.CreateTempSubdirectory().FullName;

    public TestWebApplication()
    {
        File.WriteAllText(Path.Combine(m_webLocation, "index.html"), "<html>test page</html>");
        // The port is found before the servers are built, because BaseUrl and Initialize both need
        // it.
        Port = FreePort();
        EventServer = new EventServer(false, "sse", null!);
        // The event server is started before the web server that serves its stream.
        EventServer.Start();
        WebServer = new WebServer(null, "test/");
        // Initialize returns false on failure, and a false fails the fixture at once.
        Assert.True(WebServer.Initialize(m_webLocation, Port, "test/wcf", typeof(TestController), EventServer));
        Http = new HttpClient { BaseAddress = BaseUrl };
    }

    public int Port { get; }
    /// <summary>
    /// The trailing slash makes relative paths resolve below /test/: "wcf/GetAuthorizations"
    /// becomes /test/wcf/GetAuthorizations.
    /// </summary>
    public Uri BaseUrl => new Uri($"http://localhost:{Port}/test/");
    public EventServer EventServer { get; }
    public WebServer WebServer { get; }
    public HttpClient Http { get; }

    /// <summary>
    /// An unsigned JWT with the given scopes, valid for an hour unless <paramref name="expired"/>.
    /// </summary>
    public static string Token(bool expired, params string[] scopes)
    {
        DateTime now = DateTime.UtcNow;
        // There are no signing credentials, so the token is unsigned. An expired token runs from 2
        // h ago to 1 h ago; a valid one runs from 1 min ago to 1 h ahead.
        JwtSecurityToken token = new JwtSecurityToken(
            claims: scopes.Select(s => new Claim("scope", s)),
            notBefore: expired ? now.AddHours(-2) : now.AddMinutes(-1),
            expires: expired ? now.AddHours(-1) : now.AddHours(1));
        return new JwtSecurityTokenHandler().WriteToken(token);
    }

    public static int FreePort()
    {
        // Port 0 lets the operating system choose a free port, which is read back and then
        // released with Stop.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        Http.Dispose();
        WebServer.Shutdown();
        WebServer.Dispose();
        EventServer.Stop();
        Directory.Delete(m_webLocation, true);
    }
}
