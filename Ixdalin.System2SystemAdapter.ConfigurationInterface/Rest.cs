using System.Net.Mime;
using System.Text.Json;
using Ixdalin.CalnoTor.Utilities.WebInterfaces;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;
using System.Net.Http.Json;
using System.Net.Http;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface;

/// <summary>
/// Only WEB_SERVER_BASE_FOLDER ends with a slash, so code that combines these segments must supply
/// the separators for the others. Changing the port or any segment also changes the address clients
/// must use.
/// </summary>
public static class WebServerConstants
{
    /// <summary>
    /// The port on which the web service listens 
    /// </summary>
    public const int WEB_SERVER_PORT = 9481;
    /// <summary>
    /// The base folder to access the user defined web pages through the WCF adapter
    /// </summary>
    public const string WEB_SERVER_BASE_FOLDER = "intelligentcontrol/";
    /// <summary>
    /// The folder to access the WCF service
    /// </summary>
    public const string WCF_FOLDER = "wcf";

    /// <summary>
    /// The URL used by the server for server sent events
    /// </summary>
    public const string EVENTS_STREAM = "sse";
}
