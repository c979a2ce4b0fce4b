/*
 * Shared web server settings; the proxy builds "wcf/" from WCF_FOLDER and passes it to its base
 * together with EVENTS_STREAM.
 */
namespace Ixdalin.MosquittoAdmin.ConfigurationInterface;

public static class WebServerConstants
{
    public const int WEB_SERVER_PORT = 9482;
    public const string WEB_SERVER_BASE_FOLDER = "mqttbroker/";
    public const string WCF_FOLDER = "wcf";
    public const string EVENTS_STREAM = "sse";
}
