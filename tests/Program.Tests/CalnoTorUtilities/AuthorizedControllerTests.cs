/*
 * Sends GET wcf/GetAuthorizations with various bearer tokens and checks that only a valid,
 * unexpired JWT whose scopes include read access gets 200.
 */
using System.Net;
using System.Net.Http.Headers;

namespace Program.Tests.CalnoTorUtilities;

public class AuthorizedControllerTests
{
    [Fact]
    public void GrantsOrRefusesByTheScopesOfAValidToken()
    {
        using TestWebApplication app = new TestWebApplication();

        // A request with no Authorization header is refused with 403.
        Assert.Equal(HttpStatusCode.Forbidden, Get(app, null));
        Assert.Equal(HttpStatusCode.Forbidden, Get(app, TestWebApplication.Token(false, "test.write")));
        Assert.Equal(HttpStatusCode.OK, Get(app, TestWebApplication.Token(false, "test.write", "test.read")));
        // The scope is right, but the token has expired, so the request is refused.
        Assert.Equal(HttpStatusCode.Forbidden, Get(app, TestWebApplication.Token(true, "test.read")));
        // TestController maps this scope to None, so the grant to all rights comes from the
        // AuthorizedController base class.
        Assert.Equal(HttpStatusCode.OK, Get(app, TestWebApplication.Token(false, "callalor-device.all.rwx")));
        // A value that cannot be read as a JWT gets 403, just as a missing token does.
        Assert.Equal(HttpStatusCode.Forbidden, Get(app, "not-a-token"));
    }

    private static HttpStatusCode Get(TestWebApplication app, string? token)
    {
        using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "wcf/GetAuthorizations");
        // A null token leaves the header off entirely.
        if (token != null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
        using HttpResponseMessage response = app.Http.Send(request);
        return response.StatusCode;
    }
}
