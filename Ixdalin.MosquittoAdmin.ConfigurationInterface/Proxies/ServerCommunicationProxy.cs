/*
 * Implements the user configuration contract on the client side over HTTP, on top of a generic
 * authorized proxy that is given the service folder and the events stream name. Each operation
 * builds a request path from its own method name plus query parameters, sends it through
 * DownloadString or UploadString, and then unpacks the JSON reply with DeserializeResponse.
 * Server-sent events come in through HandleServerSentEvent, are wrapped in the matching typed
 * event class, and are raised again as .NET events.
 */
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.CalnoTor.Utilities.ApplicationProxies;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
using Ixdalin.CalnoTor.Utilities.WebInterfaces;
using Ixdalin.MosquittoAdmin.ConfigurationInterface.ServerSentEvents;
using Ixdalin.MosquittoAdmin.ConfigurationInterface.SystemProperties;

namespace Ixdalin.MosquittoAdmin.ConfigurationInterface.Proxies;

public abstract class ServerCommunicationProxy : AuthorizedApplicationProxy<ConfigurationResult>, IServerCommunication
{
    /// <summary>
    /// Resolves to "wcf/" and is passed to the base together with the "sse" events stream name.
    /// </summary>
    private const string WCF_BASE = $"{WebServerConstants.WCF_FOLDER}/";

    protected ServerCommunicationProxy(ILogging logger, Uri? baseUrl)
        : base(logger, baseUrl, WCF_BASE, WebServerConstants.EVENTS_STREAM)
    {
    }

    /// <summary>
    /// These three overrides tell the generic base which ConfigurationResult values mean success,
    /// an unparseable reply and a failed request.
    /// </summary>
    protected override ConfigurationResult GetConfigurationResultOk() => ConfigurationResult.Ok;

    protected override ConfigurationResult GetConfigurationResultUnableToParseResponse() => ConfigurationResult.UnableToParseResponse;

    protected override ConfigurationResult GetConfigurationResultRequestFailed() => ConfigurationResult.RequestFailed;

    /// <summary>
    /// Turns one raw server-sent event into a typed event and raises the matching .NET event; a
    /// null event is dropped.
    /// </summary>
    protected override void HandleServerSentEvent(ServerSentEvent? sse)
    {
        if (sse is null)
        {
            return;
        }

        // Type values outside ServerEventType fall through the switch and are ignored. Each typed
        // constructor checks the type again and parses the payload from JSON.
        switch ((ServerEventType)sse.type!.Value)
        {
            case ServerEventType.UserAdded:
                var userAddedEvent = new UserAddedEvent(sse);
                // With no subscriber the null-conditional call skips the raise, but the payload
                // has already been parsed by then.
                UserAdded?.Invoke(this, new UserConfigurationEventArgs(userAddedEvent.Configuration));
                break;
            case ServerEventType.UserChanged:
                var userChangedEvent = new UserChangedEvent(sse);
                UserChanged?.Invoke(this, new UserConfigurationEventArgs(userChangedEvent.Configuration));
                break;
            case ServerEventType.UserDeleted:
                var userDeletedEvent = new UserDeletedEvent(sse);
                UserDeleted?.Invoke(this, new EntityIdEventArgs(userDeletedEvent.UserId));
                break;
            case ServerEventType.UserLocked:
                var userLockedEvent = new UserLockedEvent(sse);
                UserLocked?.Invoke(this, new LockEventArgs(userLockedEvent.UserId, userLockedEvent.ConnectionId));
                break;
            case ServerEventType.UserUnlocked:
                var userUnlockedEvent = new UserUnlockedEvent(sse);
                UserUnlocked?.Invoke(this, new EntityIdEventArgs(userUnlockedEvent.UserId));
                break;
        }
    }

    public event EventHandler<UserConfigurationEventArgs>? UserAdded;
    public event EventHandler<UserConfigurationEventArgs>? UserChanged;
    public event EventHandler<EntityIdEventArgs>? UserDeleted;
    public event EventHandler<LockEventArgs>? UserLocked;
    public event EventHandler<EntityIdEventArgs>? UserUnlocked;

    /// <summary>
    /// Fetches all user ids. When the download result is not Ok, users stays null and that null is
    /// returned, so callers must check for it; no result code reaches the caller.
    /// </summary>
    public IList<int> GetUsers()
    {
        IList<int>? users = null;
        ConfigurationResult result;

        string response = DownloadString(nameof(GetUsers), out result);
        if (result == ConfigurationResult.Ok)
        {
            DeserializeResponse(response, out result, out users);
        }

        return users!;
    }

    /// <summary>
    /// Follows the same pattern as GetUsers for a single user: null comes back when the request
    /// does not return Ok.
    /// </summary>
    public UserConfiguration GetUserConfiguration(int userId)
    {
        UserConfiguration? config = null;
        ConfigurationResult result;

        // Invariant culture keeps the id in plain digits; userId 42 gives
        // "GetUserConfiguration?ui=42".
        string request = string.Format(CultureInfo.InvariantCulture, "{0}?ui={1}", nameof(GetUserConfiguration), userId);
        string response = DownloadString(request, out result);
        if (result == ConfigurationResult.Ok)
        {
            DeserializeResponse(response, out result, out config);
        }

        return config!;
    }

    /// <summary>
    /// Sends the whole configuration with PUT, with both ids in the query; ci=abc and ui=7 give
    /// "SetUserConfiguration?ci=abc&amp;ui=7".
    /// </summary>
    public ConfigurationResult SetUserConfiguration(string connectionId, int userId, UserConfiguration configuration)
    {
        ConfigurationResult result, identifiedResult;
        string request = string.Format(CultureInfo.InvariantCulture, "{0}?ci={1}&ui={2}", nameof(SetUserConfiguration), connectionId, userId);
        string uploadData = SerializeRequest(configuration);

        string response = UploadString(request, HttpMethod.Put, uploadData, out result);
        if (result == ConfigurationResult.Ok)
        {
            // Two results meet here. identifiedResult says whether the reply could be parsed, and
            // result becomes the code the server sent. A parse status other than Ok replaces the
            // server code, so a parsed DuplicateName is returned as it is, while an unparseable
            // reply returns the parse status.
            DeserializeResponse(response, out identifiedResult, out result);
            if (identifiedResult != ConfigurationResult.Ok)
            {
                result = identifiedResult;
            }
        }

        return result;
    }

    /// <summary>
    /// POSTs the configuration with no query parameters and unpacks the reply in the same two-level
    /// way as SetUserConfiguration.
    /// </summary>
    public ConfigurationResult AddUser(UserConfiguration configuration)
    {
        ConfigurationResult result, identifiedResult;
        string uploadData = SerializeRequest(configuration);

        string response = UploadString(nameof(AddUser), HttpMethod.Post, uploadData, out result);
        if (result == ConfigurationResult.Ok)
        {
            DeserializeResponse(response, out identifiedResult, out result);
            if (identifiedResult != ConfigurationResult.Ok)
            {
                result = identifiedResult;
            }
        }

        return result;
    }

    /// <summary>
    /// Sends DELETE with an empty body; both ids go in the query.
    /// </summary>
    public ConfigurationResult DeleteUser(string connectionId, int userId)
    {
        ConfigurationResult result, identifiedResult;
        string request = string.Format(CultureInfo.InvariantCulture, "{0}?ci={1}&ui={2}", nameof(DeleteUser), connectionId, userId);

        string response = UploadString(request, HttpMethod.Delete, string.Empty, out result);
        if (result == ConfigurationResult.Ok)
        {
            DeserializeResponse(response, out identifiedResult, out result);
            if (identifiedResult != ConfigurationResult.Ok)
            {
                result = identifiedResult;
            }
        }

        return result;
    }

    /// <summary>
    /// Deletes several users in one POST whose body is the serialized id list. Only the connection
    /// id goes into the query, and a single result covers the whole call.
    /// </summary>
    public ConfigurationResult DeleteUsers(string connectionId, IList<int> userIds)
    {
        ConfigurationResult result, identifiedResult;
        string request = string.Format(CultureInfo.InvariantCulture, "{0}?ci={1}", nameof(DeleteUsers), connectionId);
        string uploadData = SerializeRequest(userIds);

        string response = UploadString(request, HttpMethod.Post, uploadData, out result);
        if (result == ConfigurationResult.Ok)
        {
            DeserializeResponse(response, out identifiedResult, out result);
            if (identifiedResult != ConfigurationResult.Ok)
            {
                result = identifiedResult;
            }
        }

        return result;
    }

    /// <summary>
    /// Lock and unlock put the user id in the PUT body rather than in the query, unlike DeleteUser;
    /// only ci is part of the path.
    /// </summary>
    public ConfigurationResult LockUser(string connectionId, int userId)
    {
        ConfigurationResult result, identifiedResult;
        string request = string.Format(CultureInfo.InvariantCulture, "{0}?ci={1}", nameof(LockUser), connectionId);
        string uploadData = SerializeRequest(userId);

        string response = UploadString(request, HttpMethod.Put, uploadData, out result);
        if (result == ConfigurationResult.Ok)
        {
            DeserializeResponse(response, out identifiedResult, out result);
            if (identifiedResult != ConfigurationResult.Ok)
            {
                result = identifiedResult;
            }
        }

        return result;
    }

    public ConfigurationResult UnlockUser(string connectionId, int userId)
    {
        ConfigurationResult result, identifiedResult;
        string request = string.Format(CultureInfo.InvariantCulture, "{0}?ci={1}", nameof(UnlockUser), connectionId);
        string uploadData = SerializeRequest(userId);

        string response = UploadString(request, HttpMethod.Put, uploadData, out result);
        if (result == ConfigurationResult.Ok)
        {
            DeserializeResponse(response, out identifiedResult, out result);
            if (identifiedResult != ConfigurationResult.Ok)
            {
                result = identifiedResult;
            }
        }

        return result;
    }
}
