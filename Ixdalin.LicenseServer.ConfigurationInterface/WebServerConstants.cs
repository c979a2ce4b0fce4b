/*
 * Fixed port and path segments; the proxy builds its "wcf/" base and its event-stream path from
 * these.
 */
namespace Ixdalin.LicenseServer.ConfigurationInterface
{
    public static class WebServerConstants
    {
        public const int WEB_SERVER_PORT = 9483;
        public const string WEB_SERVER_BASE_FOLDER = "licenseserver/";
        public const string WCF_FOLDER = "wcf";
        public const string EVENTS_STREAM = "sse";
    }
}
