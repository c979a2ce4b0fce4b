/*
 * Tests the LicenseServer process, which the Running fixture starts once for the whole class. Most
 * tests reach it through the HTTPS base address THROUGH_NGINX, with either a
 * ServerCommunicationProxy subclass or a plain HttpClient. One test goes straight to the program's
 * own port, and one starts a second process with a SNAP folder that lacks the client library.
 * Every token comes from the platform's authorization service for the scopes a test names. The
 * tests check that no feature is licensed, that capability requests are refused without server
 * errors, and that endpoints reject tokens lacking the needed scope.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using Ixdalin.CalnoTor.Utilities.Json;
using Ixdalin.CalnoTor.Utilities.PlatformProxies;
using Ixdalin.LicenseServer.ConfigurationInterface.Proxies;
using Ixdalin.LicenseServer.ConfigurationInterface.SystemProperties;

namespace Program.Tests.LicenseServer;

/// <summary>
/// The LicenseServer over the refusing FlexNet client stand-in, reached as S2SLicenses reaches it
/// (023's proxy, https://localhost/licenseserver/ through nginx, a token from the platform's auth service).
/// </summary>
public class LicenseServerTests : IClassFixture<LicenseServerTests.Running>
{
    private const string READ_SCOPE = "calnotor-ixdalin-st-licenseserver.web.configuration.r";
    private const string READ_WRITE_SCOPE = "calnotor-ixdalin-st-licenseserver.web.configuration.rw";
    private static readonly Uri THROUGH_NGINX = new Uri("https://localhost/licenseserver/");

    private readonly Running m_running;

    public LicenseServerTests(Running running)
    {
        m_running = running;
    }

    public sealed class Running : IDisposable
    {
        public Running()
        {
            // The fixed port must be free, otherwise the tests would talk to another server
            // instead of this process.
            Assert.False(LicenseServerProcess.PortInUse(), $"port {LicenseServerProcess.Port} is taken: stop the LicenseServer running there");
            Server = new LicenseServerProcess();
            // On a failed start the output is read before Dispose so it can go into the message.
            // Failing in the fixture's constructor fails every test of the class.
            if (!Server.WaitForWebApi(TimeSpan.FromSeconds(30)))
            {
                string output = Server.Output;
                Server.Dispose();
                Assert.Fail("the web API did not come up:\n" + output);
            }
        }

        public LicenseServerProcess Server { get; }

        public void Dispose() => Server.Dispose();
    }

    private sealed class LicenseServerProxy : ServerCommunicationProxy
    {
        private readonly string[] m_scopes;

        public LicenseServerProxy(Uri baseUrl, params string[] scopes)
            : base(null!, baseUrl)
        {
            m_scopes = scopes;
        }

        /// <summary>
        /// A token is fetched on every call with this proxy's own scopes, so proxies with different
        /// scope sets can coexist.
        /// </summary>
        protected override AuthorizationToken? GetAuthorizationToken() => Token(m_scopes);
    }

    private static async Task<bool> Within(Task task, int milliseconds)
    {
        // True only when the task ends before the delay; on false the task keeps running.
        return await Task.WhenAny(task, Task.Delay(milliseconds)) == task;
    }

    private static AuthorizationToken Token(params string[] scopes)
    {
        // The authorization service is reached through the runtime's SNAP_DATA folder.
        AuthorizationServiceProxy authorizationService = new AuthorizationServiceProxy(null!, LicenseServerProcess.Env("SNAP_DATA"));
        return authorizationService.GetAuthorizationToken("LicenseServer.Tests", 1, scopes);
    }

    [Fact]
    public async Task StartsWithTheStandInLibraryAndServesItsWebApiAndDiagnostics()
    {
        using LicenseServerProxy proxy = new LicenseServerProxy(THROUGH_NGINX, READ_WRITE_SCOPE);
        proxy.Start();
        Authorizations? authorizations = proxy.GetAuthorizations();
        Assert.NotNull(authorizations);
        // With the read-write scope, canAccessApp must be true.
        Assert.True(authorizations!.canAccessApp);

        using HttpClient http = new HttpClient { BaseAddress = new Uri(THROUGH_NGINX, "wcf/") };
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token(READ_WRITE_SCOPE).access_token);
        // The body is a JSON string, which System.Text.Json reads into bytes as base64; those
        // bytes must form a zip archive.
        byte[] zip = JsonSerializer.Deserialize<byte[]>(await http.GetStringAsync("GetDiagnosticsInformation"))!;
        using ZipArchive archive = new ZipArchive(new MemoryStream(zip));
        Assert.NotNull(archive.GetEntry("application/licensefeatures.json"));
        proxy.Stop();
    }

    [Fact]
    public async Task EveryFeatureIsUnlicensedAndEveryCapabilityExchangeRefused()
    {
        using LicenseServerProxy proxy = new LicenseServerProxy(THROUGH_NGINX, READ_WRITE_SCOPE);
        TaskCompletionSource established = new TaskCompletionSource();
        TaskCompletionSource licensesChanged = new TaskCompletionSource();
        // The handlers are attached before Start so that an early event cannot be missed.
        proxy.EventStreamConnectionEstablished += (s, e) => established.TrySetResult();
        proxy.LicensesChanged += (s, e) => licensesChanged.TrySetResult();
        proxy.Start();
        Assert.True(await Within(established.Task, 10000), "no event stream through nginx");

        LicenseFeatures? features = proxy.GetFeatures();
        Assert.NotNull(features);
        Assert.Empty(features!.licenses);
        // The device id must equal the serial number on the platform's type plate.
        Assert.Equal(new SystemServiceProxy(null!).GetTypePlate().serialNumber, features.deviceId);
        // CheckFeature answers 0 for a feature that is not licensed.
        Assert.Equal(0, proxy.CheckFeature("PXI-LICB"));

        // refused by the library: no capability and no server error
        using HttpClient http = new HttpClient { BaseAddress = new Uri(THROUGH_NGINX, "wcf/") };
        string token = Token(READ_WRITE_SCOPE).access_token;
        string generateData = JsonSerializer.Serialize(new GenerateCapabilityData
        {
            Activations = new List<string> { "ACT-0001" },
            CustomerName = "name",
            CustomerLocation = "location",
            CustomerAddress = "address",
            CustomerCity = "city",
            CustomerCountry = "country",
        });
        // A refusal shows as 204 with an empty body for the two capability requests, and as 200
        // with "-1" for ProcessCapability, not as a server error.
        Assert.Equal((HttpStatusCode.NoContent, ""), Send(http, HttpMethod.Get, "GetEmptyCapability", token));
        Assert.Equal((HttpStatusCode.NoContent, ""), Send(http, HttpMethod.Put, "GenerateCapability", token, generateData));
        Assert.Equal((HttpStatusCode.OK, "-1"), Send(http, HttpMethod.Post, "ProcessCapability", token, "\"AQID\""));
        // A refused capability must not raise LicensesChanged within one second.
        Assert.False(await Within(licensesChanged.Task, 1000), "LicensesChanged sent after a refused capability");
        proxy.Stop();
    }

    [Fact]
    public void RefusesRequestsWithoutTheScopeTheyNeed()
    {
        using HttpClient http = new HttpClient { BaseAddress = new Uri($"http://localhost:{LicenseServerProcess.Port}/licenseserver/wcf/") };
        string read = Token(READ_SCOPE).access_token;
        string otherApplication = Token("calnotor-ixdalin-st-mosquittoadmin.web.configuration.rw").access_token;

        // A request without any token is refused.
        Assert.Equal(HttpStatusCode.Forbidden, Send(http, HttpMethod.Get, "GetFeatures", null).Status);
        Assert.Equal(HttpStatusCode.Forbidden, Send(http, HttpMethod.Get, "CheckFeature?fn=PXI-LICB", otherApplication).Status);
        // The read scope is enough for CheckFeature, while a token for another application's scope
        // is refused.
        Assert.Equal(HttpStatusCode.OK, Send(http, HttpMethod.Get, "CheckFeature?fn=PXI-LICB", read).Status);
        // The capability endpoints need more than the read scope.
        Assert.Equal(HttpStatusCode.Forbidden, Send(http, HttpMethod.Get, "GetEmptyCapability", read).Status);
        Assert.Equal(HttpStatusCode.Forbidden, Send(http, HttpMethod.Post, "ProcessCapability", read, "\"AQID\"").Status);
    }

    private static (HttpStatusCode Status, string Body) Send(HttpClient http, HttpMethod method, string url, string? token, string? json = null)
    {
        using HttpRequestMessage request = new HttpRequestMessage(method, url);
        if (token != null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
        if (json != null)
        {
            request.Content = new StringContent(json, new MediaTypeHeaderValue("application/json"));
        }
        using HttpResponseMessage response = http.Send(request);
        // HttpClient.Send returns error statuses rather than throwing, so 403 and 204 come back as
        // values for the callers to compare.
        return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void AStartWithoutTheLibraryEndsWithoutWaitingForATerminal()
    {
        // A fresh temporary folder serves as SNAP. Only the logging configuration from the
        // runtime's bin folder is copied into it, leaving out the client library.
        string snap = Directory.CreateTempSubdirectory("licenseserver-snap").FullName;
        try
        {
            // the runtime's SNAP without the FlexNet client library
            Directory.CreateDirectory(Path.Combine(snap, "bin"));
            File.Copy(Path.Combine(LicenseServerProcess.Env("SNAP"), "bin", "log4netLin.config"), Path.Combine(snap, "bin", "log4netLin.config"));
            using LicenseServerProcess program = new LicenseServerProcess(snap);
            // The failed start must end by itself within 30 seconds, although stdin stays open.
            Assert.True(program.Process.WaitForExit(30000), "the failed start did not end:\n" + program.Output);
            // WaitForExit without a timeout also waits for asynchronous output handling to finish,
            // so the assertion below sees the last lines.
            program.Process.WaitForExit(); // the rest of its output
            Assert.Contains("Failed to start the NativeFlexeraServer", program.Output);
        }
        finally
        {
            // The recursive delete runs even when an assertion above fails.
            Directory.Delete(snap, true);
        }
    }
}
