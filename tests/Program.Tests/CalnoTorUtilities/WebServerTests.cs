/*
 * Checks that the web server serves both the static index page and a controller route when it gets
 * a valid read token.
 */
using System.Net;
using System.Net.Http.Headers;

namespace Program.Tests.CalnoTorUtilities;

public class WebServerTests
{
    [Fact]
    public void ServesTheIndexPageAndTheControllerRoutes()
    {
        using TestWebApplication app = new TestWebApplication();

        // An empty path resolves to the base URL /test/, which serves index.html.
        Assert.Equal("<html>test page</html>", app.Http.GetStringAsync("").Result);

        using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "wcf/GetAuthorizations");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", TestWebApplication.Token(false, "test.read"));
        using HttpResponseMessage response = app.Http.Send(request);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The JSON body must show loggedIn as true.
        Assert.Contains("\"loggedIn\":true", response.Content.ReadAsStringAsync().Result);
    }
}
