/*
 * Drives the running program through all of its paths and checks the broker itself with
 * mosquitto's tools: HTTP clients with platform tokens, the configuration interface's client and
 * event streams. All tests share one program and one broker, started once for the collection, so
 * no test can count on an empty user list. Each test therefore names its users with Name's random
 * suffix and removes them with DeleteAll at the end. Any change to a user needs a lock held under
 * a connection id: an event stream's id, or the fixed "cleanup", which no stream owns.
 */
using System.IO.Compression;
using System.Net;
using System.Text.Json;
using Ixdalin.MosquittoAdmin.ConfigurationInterface;
using Ixdalin.MosquittoAdmin.ConfigurationInterface.SystemProperties;

namespace Program.Tests.MosquittoAdmin;

/// <summary>
/// The MosquittoAdmin program's jobs, driven as its clients drive it: HTTP with platform tokens and the configuration
/// interface's own client (022) through https://localhost/mqttbroker/, and the real broker checked with mosquitto's tools.
/// </summary>
[Collection(MosquittoAdminCollection.Name)]
public sealed class MosquittoAdminTests
{
    private const string Rw = MosquittoAdminProgram.ReadWriteScope;
    /// <summary>
    /// The collection fixture, shared by every test here; its process, its broker and its adpwd.txt
    /// stay the same between tests.
    /// </summary>
    private readonly MosquittoAdminProgram m_program;

    public MosquittoAdminTests(MosquittoAdminProgram program)
    {
        m_program = program;
    }

    [Fact]
    public void Start_RotatesTheAdminPassword_AndServesOnlyWithAToken()
    {
        // The fixture set the broker back to "admin" but left the file alone, so a different file
        // shows that the start wrote a new password, and the refusal of "admin" shows that the
        // broker took it.
        Assert.NotEqual(m_program.OldPasswordFile, File.ReadAllText(m_program.PasswordFile));
        var withDefault = Cli.Run("mosquitto_ctrl", "-u", "admin", "-P", "admin", "dynsec", "listClients");
        Assert.Contains("Not authorized", withDefault.Output);
        Assert.Equal(0, Cli.Run("mosquitto_ctrl", "-u", "admin", "-P", m_program.StoredAdminPassword(), "dynsec", "listClients").ExitCode);

        using var anonymous = m_program.Http(MosquittoAdminProgram.ProxiedUrl);
        // With no scopes Http sends no Authorization header, so nginx and the program see an
        // anonymous caller.
        Assert.Equal(HttpStatusCode.Forbidden, anonymous.GetAsync("wcf/GetUsers").Result.StatusCode);
        using var reader = m_program.Http(MosquittoAdminProgram.ProxiedUrl, MosquittoAdminProgram.ReadScope);
        Assert.Equal(HttpStatusCode.OK, reader.GetAsync("wcf/GetUsers").Result.StatusCode);

        using var events = reader.GetAsync("sse", HttpCompletionOption.ResponseHeadersRead).Result;
        // Without an Accept of text/event-stream the sse endpoint answers 406. With it, the first
        // line is the type -2 event that EventStream reads as its connection id.
        Assert.Equal(HttpStatusCode.NotAcceptable, events.StatusCode);
        using var request = new HttpRequestMessage(HttpMethod.Get, "sse");
        request.Headers.Accept.ParseAdd("text/event-stream");
        using var stream = reader.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).Result;
        using var lines = new StreamReader(stream.Content.ReadAsStream());
        Assert.StartsWith("data: {\"type\":-2", lines.ReadLine());
    }

    [Fact]
    public void GetAuthorizations_FollowTheScopes_AndAReaderMayNotAddUsers()
    {
        using var reader = m_program.Http(MosquittoAdminProgram.ProxiedUrl, MosquittoAdminProgram.ReadScope);
        var pages = Pages(reader);
        // Each value is (canAccessPage, canEditPage): the read scope may view the users page but
        // not edit it, and may not open the diagnostics page at all.
        Assert.Equal((true, false), pages["/users"]);
        Assert.Equal((false, false), pages["/advanced-diag"]);
        using var editor = m_program.Http(MosquittoAdminProgram.ProxiedUrl, Rw);
        Assert.All(Pages(editor).Values, access => Assert.Equal((true, true), access));

        // Sent as raw HTTP instead of through the client, so the test can read the status code.
        var refused = reader.PostAsync("wcf/AddUser", JsonContent(User(Name("reader"), "Ext/r", read: true, write: false))).Result;
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
    }

    [Fact]
    public void AddUser_GivesTheUserExactlyItsAccessOnTheBroker()
    {
        using var admin = m_program.Connect(Rw);
        string topic = "Ext/" + Name("t");
        string reader = Name("r"), writer = Name("w");
        // The same topic, with opposite access for the two users, so that each user's rights can
        // be checked against the other's.
        Assert.Equal(ConfigurationResult.Ok, admin.AddUser(User(reader, topic, read: true, write: false)));
        Assert.Equal(ConfigurationResult.Ok, admin.AddUser(User(writer, topic, read: false, write: true)));

        var configurations = admin.GetUsers().Select(admin.GetUserConfiguration).OfType<UserConfiguration>().ToList();
        var readerConfiguration = configurations.Single(c => c.entityName == reader);
        // includeSubTopics is true because User always sets it.
        Assert.Equal((topic, true, true, false), (readerConfiguration.mqttTopic, readerConfiguration.includeSubTopics, readerConfiguration.readAccess, readerConfiguration.writeAccess));
        Assert.True(configurations.Single(c => c.entityName == writer).writeAccess);

        // mosquitto_sub -C 1 exits after one message and -W 10 gives up after ten seconds. It runs
        // in the background, and the sleep gives it time to subscribe before anything is
        // published.
        var subscription = Task.Run(() => Cli.Run("mosquitto_sub", Cli.Tls(reader, "pw", "-t", topic + "/#", "-C", "1", "-W", "10", "-v")));
        Thread.Sleep(1000);
        // With MQTT v5 and QoS 1 the broker's refusal comes back in the publish acknowledgement,
        // so it shows in the tool's output and not just as a silent drop.
        Assert.Contains("Not authorized", Cli.Run("mosquitto_pub", Cli.Tls(reader, "pw", "-V", "mqttv5", "-t", topic + "/a", "-m", "from-reader", "-q", "1")).Output);
        Assert.Equal(0, Cli.Run("mosquitto_pub", Cli.Tls(writer, "pw", "-V", "mqttv5", "-t", topic + "/a", "-m", "from-writer", "-q", "1")).ExitCode);
        Assert.Equal(topic + "/a from-writer", subscription.Result.Output.Trim());

        // The writer has no read access and the reader has none outside its topic, so both
        // subscriptions are denied.
        Assert.Contains("denied", Cli.Run("mosquitto_sub", Cli.Tls(writer, "pw", "-t", topic + "/#", "-C", "1", "-W", "3")).Output);
        Assert.Contains("denied", Cli.Run("mosquitto_sub", Cli.Tls(reader, "pw", "-t", "Ext/other", "-C", "1", "-W", "3")).Output);
        // A wrong password fails at connect, before any topic is checked.
        Assert.Contains("not authorised", Cli.Run("mosquitto_pub", Cli.Tls(reader, "wrong", "-t", topic, "-m", "x")).Output);
        DeleteAll(admin, reader, writer);
    }

    [Fact]
    public void AddUser_RefusesBadConfigurations()
    {
        using var admin = m_program.Connect(Rw);
        string name = Name("dup");
        Assert.Equal(ConfigurationResult.Ok, admin.AddUser(User(name, "Ext/d", read: true, write: false)));
        // The padded name still counts as a duplicate, so names are compared after trimming.
        Assert.Equal(ConfigurationResult.DuplicateName, admin.AddUser(User(" " + name + " ", "Ext/d", read: true, write: false)));
        Assert.Equal(ConfigurationResult.EmptyName, admin.AddUser(User("  ", "Ext/d", read: true, write: false)));
        Assert.Equal(ConfigurationResult.EmptyPassword, admin.AddUser(User(Name("nopw"), "Ext/d", read: true, write: false, password: "")));
        // A "+" wildcard inside the topic is refused.
        Assert.Equal(ConfigurationResult.InvalidMqttTopic, admin.AddUser(User(Name("topic"), "Ext/+/d", read: true, write: false)));
        Assert.Equal(ConfigurationResult.NoAccessDefined, admin.AddUser(User(Name("noaccess"), "Ext/d", read: false, write: false)));
        DeleteAll(admin, name);
    }

    [Fact]
    public void GetUsers_ShowsARemoteCallerOnlyTheExtUsers()
    {
        using var admin = m_program.Connect(Rw);
        string local = Name("local"), external = Name("ext");
        Assert.Equal(ConfigurationResult.Ok, admin.AddUser(User(local, "S2S/local", read: true, write: true)));
        Assert.Equal(ConfigurationResult.Ok, admin.AddUser(User(external, "Ext/remote", read: true, write: true)));
        var ids = Ids(admin);

        // DirectUrl skips nginx, so the X-Forwarded-For header set here reaches the program
        // unchanged and marks the caller as remote.
        using var remote = m_program.Http(MosquittoAdminProgram.DirectUrl, Rw);
        remote.DefaultRequestHeaders.Add("X-Forwarded-For", "192.0.2.7");
        var remoteIds = JsonSerializer.Deserialize<List<int>>(remote.GetStringAsync("wcf/GetUsers").Result)!;
        Assert.Contains(ids[external], remoteIds);
        Assert.DoesNotContain(ids[local], remoteIds);
        // A remote caller gets 204 for a user outside Ext, so it cannot tell a hidden user from a
        // missing one.
        Assert.Equal(HttpStatusCode.NoContent, remote.GetAsync($"wcf/GetUserConfiguration?ui={ids[local]}").Result.StatusCode);
        var refused = remote.PostAsync("wcf/AddUser", JsonContent(User(Name("remote"), "S2S/x", read: true, write: false))).Result;
        // AddUser answers with the numeric ConfigurationResult as its body. An S2S topic from a
        // remote caller is refused as an invalid topic.
        Assert.Equal(((int)ConfigurationResult.InvalidMqttTopic).ToString(), refused.Content.ReadAsStringAsync().Result);
        DeleteAll(admin, local, external);
    }

    [Fact]
    public void LockUser_OnlyTheLockerMayChange_AndTheLockGoesWithItsEventStream()
    {
        using var admin = m_program.Connect(Rw);
        // Only watches the events. The locker below is a separate stream, left without using,
        // because closing it partway through is part of the test.
        using var watcher = m_program.Events(Rw);
        string name = Name("lock");
        Assert.Equal(ConfigurationResult.Ok, admin.AddUser(User(name, "Ext/lock", read: true, write: false)));
        int id = Ids(admin)[name];

        var locker = m_program.Events(Rw);
        // The lock is held under the locker stream's connection id, and the watcher sees that id
        // in the UserLocked event.
        Assert.Equal(ConfigurationResult.Ok, admin.LockUser(locker.ConnectionId, id));
        Assert.Equal(locker.ConnectionId, watcher.WaitFor(UserLocked, d => d.GetProperty("entityId").GetInt32() == id).GetProperty("connectionId").GetString());
        Assert.Equal(ConfigurationResult.AlreadyLocked, admin.LockUser(watcher.ConnectionId, id));

        // The empty password leaves the stored one in place: the user still publishes with "pw"
        // after the change.
        var changed = User(name, "Ext/moved", read: true, write: true, password: "");
        changed.id = id;
        Assert.Equal(ConfigurationResult.NotLocked, admin.SetUserConfiguration(watcher.ConnectionId, id, changed));
        Assert.Equal(ConfigurationResult.Ok, admin.SetUserConfiguration(locker.ConnectionId, id, changed));
        watcher.WaitFor(UserChanged, d => d.GetProperty("id").GetInt32() == id && d.GetProperty("mqttTopic").GetString() == "Ext/moved");
        var stored = admin.GetUserConfiguration(id);
        Assert.Equal(("Ext/moved", true, locker.ConnectionId), (stored.mqttTopic, stored.writeAccess, stored.lockedBy));
        // Publishing to the new topic with write access shows that the change reached the broker,
        // not just the stored configuration.
        Assert.Equal(0, Cli.Run("mosquitto_pub", Cli.Tls(name, "pw", "-V", "mqttv5", "-t", "Ext/moved/x", "-m", "x", "-q", "1")).ExitCode);

        Assert.Equal(ConfigurationResult.NotLocked, admin.UnlockUser(watcher.ConnectionId, id));
        Assert.Equal(ConfigurationResult.Ok, admin.UnlockUser(locker.ConnectionId, id));
        watcher.WaitFor(UserUnlocked, d => d.GetInt32() == id);
        Assert.Equal(ConfigurationResult.Ok, admin.LockUser(locker.ConnectionId, id));
        locker.Dispose();
        // Two UserUnlocked events for this id, one from the explicit unlock and one from closing
        // the locker's stream, which gives up every lock it held.
        WaitFor(() => watcher.Received.Count(e => e.Type == UserUnlocked && e.Data.GetInt32() == id) == 2);
        Assert.Null(admin.GetUserConfiguration(id).lockedBy);
        DeleteAll(admin, name);
    }

    [Fact]
    public void SetUserConfiguration_NarrowsAnAllTopicsUser_AndRemoteHostsSeeItEnterAndLeaveExt()
    {
        using var admin = m_program.Connect(Rw);
        var remoteHttp = m_program.Http(MosquittoAdminProgram.DirectUrl, Rw);
        remoteHttp.DefaultRequestHeaders.Add("X-Forwarded-For", "192.0.2.7");
        using var remote = new EventStream(remoteHttp);
        string name = Name("all");
        // An empty topic gives a user access to all topics.
        Assert.Equal(ConfigurationResult.Ok, admin.AddUser(User(name, "", read: true, write: true)));
        int id = Ids(admin)[name];
        // Locked under "cleanup", which no stream owns, so the lock lasts until DeleteAll deletes
        // the user under that same id.
        Assert.Equal(ConfigurationResult.Ok, admin.LockUser("cleanup", id));

        var external = User(name, "Ext/all", read: true, write: true, password: "");
        external.id = id;
        Assert.Equal(ConfigurationResult.Ok, admin.SetUserConfiguration("cleanup", id, external));
        // The user was hidden from remote callers until now, so moving it into Ext reaches the
        // remote stream as UserAdded, not UserChanged.
        Assert.Equal("Ext/all", remote.WaitFor(UserAdded, d => d.GetProperty("id").GetInt32() == id).GetProperty("mqttTopic").GetString());
        Assert.Equal("Ext/all", admin.GetUserConfiguration(id).mqttTopic);
        Assert.Contains("Not authorized", Cli.Run("mosquitto_pub", Cli.Tls(name, "pw", "-V", "mqttv5", "-t", "S2S/x", "-m", "x", "-q", "1")).Output);

        var local = User(name, "S2S/all", read: true, write: true, password: "");
        local.id = id;
        Assert.Equal(ConfigurationResult.Ok, admin.SetUserConfiguration("cleanup", id, local));
        // Moving the user out of Ext reaches the remote stream as a deletion. The next check makes
        // sure the S2S configuration was never sent to it.
        remote.WaitFor(UserDeleted, d => d.GetInt32() == id);
        Assert.DoesNotContain(remote.Received, e => e.Type == UserAdded && e.Data.GetProperty("mqttTopic").GetString() == "S2S/all");
        DeleteAll(admin, name);
    }

    [Fact]
    public void DeleteUser_NeedsTheLock_AndDeleteUsersReportsItsProgress()
    {
        using var admin = m_program.Connect(Rw);
        using var events = m_program.Events(Rw);
        string[] names = { Name("del"), Name("bulk1"), Name("bulk2") };
        foreach (var name in names)
        {
            Assert.Equal(ConfigurationResult.Ok, admin.AddUser(User(name, "Ext/del", read: true, write: false)));
        }
        var ids = Ids(admin);

        // Deleting needs the caller's lock, even for a user nobody else holds.
        Assert.Equal(ConfigurationResult.NotLocked, admin.DeleteUser(events.ConnectionId, ids[names[0]]));
        Assert.Equal(ConfigurationResult.Ok, admin.LockUser(events.ConnectionId, ids[names[0]]));
        Assert.Equal(ConfigurationResult.Ok, admin.DeleteUser(events.ConnectionId, ids[names[0]]));
        events.WaitFor(UserDeleted, d => d.GetInt32() == ids[names[0]]);
        // Once the user is deleted, locking its id gives UnknownEntity.
        Assert.Equal(ConfigurationResult.UnknownEntity, admin.LockUser(events.ConnectionId, ids[names[0]]));

        Assert.Equal(ConfigurationResult.Ok, admin.DeleteUsers(events.ConnectionId, new[] { ids[names[1]], ids[names[2]] }));
        var done = events.WaitFor(BulkProgress, d => d.GetProperty("done").GetBoolean());
        // Both ids were locked and deleted, and the last progress event says so. With two ids the
        // stream carries three progress events in all.
        Assert.Equal("{\"nrRequested\":2,\"nrProcessed\":2,\"nrLockFailed\":0,\"nrFailed\":0,\"done\":true}", done.GetRawText());
        Assert.Equal(3, events.Received.Count(e => e.Type == BulkProgress));
        var clients = Cli.Run("mosquitto_ctrl", "-u", "admin", "-P", m_program.StoredAdminPassword(), "dynsec", "listClients").Output;
        // Checked in both places, the program's user list and the broker's own client list, so no
        // user is left in either.
        Assert.DoesNotContain(names, n => admin.GetUsers().Contains(ids[n]) || clients.Contains(n));
    }

    [Fact]
    public void GetDiagnosticsInformation_ReturnsTheZipWithTheUsers()
    {
        using var admin = m_program.Connect(Rw);
        string name = Name("diag");
        Assert.Equal(ConfigurationResult.Ok, admin.AddUser(User(name, "Ext/diag", read: true, write: false)));

        using var http = m_program.Http(MosquittoAdminProgram.ProxiedUrl, Rw);
        // System.Text.Json reads a byte[] from a base64 string, so the body carries the zip as
        // JSON.
        var zipBytes = JsonSerializer.Deserialize<byte[]>(http.GetStringAsync("wcf/GetDiagnosticsInformation").Result)!;
        using var zip = new ZipArchive(new MemoryStream(zipBytes));
        using var users = new StreamReader(zip.GetEntry("application/mqttusers.json")!.Open());
        Assert.Contains(name, users.ReadToEnd());
        DeleteAll(admin, name);
    }

    // the program's event types (022 ServerEventType; 010 BulkProgressEvent.Type)
    private const int UserAdded = 0, UserChanged = 1, UserDeleted = 2, UserLocked = 3, UserUnlocked = 4, BulkProgress = -5;

    private static Dictionary<string, (bool Access, bool Edit)> Pages(HttpClient http)
    {
        // Maps each page url to (canAccessPage, canEditPage).
        return JsonDocument.Parse(http.GetStringAsync("wcf/GetAuthorizations").Result).RootElement.GetProperty("pageAuthorizations").EnumerateArray()
            .ToDictionary(p => p.GetProperty("url").GetString()!, p => (p.GetProperty("canAccessPage").GetBoolean(), p.GetProperty("canEditPage").GetBoolean()));
    }

    private static Dictionary<string, int> Ids(MosquittoAdminProgram.Client admin)
    {
        // OfType drops the null configurations of users deleted between the two calls. id!.Value
        // relies on the server filling in the id it gave each stored user.
        return admin.GetUsers().Select(admin.GetUserConfiguration).OfType<UserConfiguration>().ToDictionary(c => c.entityName, c => c.id!.Value);
    }

    /// <summary>
    /// Eight hex characters of a new GUID after the prefix, so Name("r") is nine characters long
    /// and differs on each call and each run against the shared broker.
    /// </summary>
    private static string Name(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    private static UserConfiguration User(string name, string topic, bool read, bool write, string password = "pw")
    {
        // The id stays null so that the server assigns one. includeSubTopics is always true.
        return new UserConfiguration(null, name, password, topic, includeSubTopics: true, readAccess: read, writeAccess: write);
    }

    private static StringContent JsonContent(object value)
    {
        return new StringContent(JsonSerializer.Serialize(value), System.Text.Encoding.UTF8, "application/json");
    }

    private static void WaitFor(Func<bool> condition)
    {
        // Polls every 50 ms for up to ten seconds, then checks once more so that the assertion
        // reports the final state.
        var until = DateTime.UtcNow.AddSeconds(10);
        while (!condition() && DateTime.UtcNow < until)
        {
            Thread.Sleep(50);
        }
        Assert.True(condition(), "timed out");
    }

    private static void DeleteAll(MosquittoAdminProgram.Client admin, params string[] names)
    {
        const string ci = "cleanup";
        // Looks up each id's name and takes only the names given. A user that vanished in the
        // meantime gives null and is skipped.
        foreach (var id in admin.GetUsers().Where(id => names.Contains(admin.GetUserConfiguration(id)?.entityName)))
        {
            // Results are ignored: a user already locked under "cleanup" stays locked, and a
            // failure for one user does not stop the loop.
            admin.LockUser(ci, id);
            admin.DeleteUser(ci, id);
        }
    }
}
