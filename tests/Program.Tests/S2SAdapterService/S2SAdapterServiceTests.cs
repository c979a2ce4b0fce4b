/*
 * Each test drives the one service instance that the collection fixture starts, so state builds up
 * across tests and nothing is reset between them. Entities get unique names, and a test checks
 * only what it created. Configuration goes through the REST client, and change notifications are
 * awaited on that client's event stream. The driver handler's side is played on the broker:
 * descriptions, trigger values and test answers are published there, and the service's requests
 * are awaited there. Locks belong to a connection id, so tests that check locking open two
 * clients.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Ixdalin.System2SystemAdapter.ConfigurationInterface;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;
using Ixdalin.System2SystemAdapter.S2SInterfaces;

namespace Program.Tests.S2SAdapterService;

/// <summary>The service started the README's way, driven through its REST API and event stream as a client would.</summary>
[Collection(S2SAdapterServiceCollection.Name)]
public sealed class S2SAdapterServiceTests
{
    /// <summary>
    /// Ten-second bound for broker waits and polling loops. The client's WaitFor uses its own
    /// fifteen-second bound.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
    private readonly S2SAdapterServiceProgram m_program;

    /// <summary>
    /// xUnit passes in the shared collection fixture, so every test in this class talks to the same
    /// running process.
    /// </summary>
    public S2SAdapterServiceTests(S2SAdapterServiceProgram program)
    {
        m_program = program;
    }

    [Fact]
    public void Start_ReachesBrokerAndNodeRed_ServesRestAndSse_RefusesWithoutScope()
    {
        // the broker users were made through MosquittoAdmin: their password files, the service's presence on the broker
        Assert.True(File.Exists(Path.Combine(m_program.DataDirectory, "s2sadapterpwd.txt")));
        // The first WaitForMessage call subscribes to S2S/#, and only messages delivered after
        // that subscription are queued.
        Assert.NotNull(m_program.WaitForMessage(m => m.Topic == "S2S/Clients/Ixdalin.S2SAdapter.ServerInstance", Timeout));
        // Node-RED was reached with the platform's token: the rules' broker node is deployed there
        Assert.Single(m_program.NodeRedFlows(), n => (string?)n!["type"] == "mqtt-broker" && (string?)n["id"] == "EFFEBE.FFE666");

        // Connect returns only after the event stream has supplied a connection id, so the check
        // below confirms that the stream works.
        using var client = m_program.Connect();
        Assert.False(string.IsNullOrEmpty(client.Id));
        using var writer = m_program.Http(S2SAdapterServiceProgram.ReadWriteScope);
        var authorizations = JsonNode.Parse(writer.GetStringAsync("wcf/GetAuthorizations").Result)!;
        Assert.True((bool)authorizations["loggedIn"]!);
        // The activity log page is excluded from the edit check; every other page must be editable
        // with the read-write scope.
        Assert.All(authorizations["pageAuthorizations"]!.AsArray().Where(p => (string?)p!["url"] != "/activitylog"), p => Assert.True((bool)p!["canEditPage"]!));

        using var anonymous = m_program.Http();
        // A request with no token is answered 403, not 401.
        Assert.Equal(HttpStatusCode.Forbidden, anonymous.GetAsync("wcf/GetSystemDefinitions").Result.StatusCode);
        using var reader = m_program.Http(S2SAdapterServiceProgram.ReadScope);
        Assert.Equal(HttpStatusCode.OK, reader.GetAsync("wcf/GetSystemDefinitions").Result.StatusCode);
        // The body is only "{}". The test expects 403 from the read-only scope regardless of
        // content.
        var add = reader.PostAsync("wcf/AddSystemDefinition", new StringContent("{}", Encoding.UTF8, "application/json")).Result;
        Assert.Equal(HttpStatusCode.Forbidden, add.StatusCode);
    }

    [Fact]
    public void GetRequiredApplicationsAndSystemTypes_ShowWhatTheDriverHandlerPublished()
    {
        using var client = m_program.Connect();
        // The required applications must include the Node-RED package by its platform name.
        Assert.Contains(client.GetRequiredApplications(), a => a.ApplicationName == "calnotor-node-red");
        // The client's stream is already open, so the SystemTypeAdded event that this description
        // causes is received.
        Driver.PublishSystemType(m_program);

        client.WaitFor(Sse.SystemTypeAdded, d => (string?)d!["name"] == Driver.MqttDevice);
        // Exactly one type of this name, creatable, with the single RootTopic property from
        // PublishSystemType.
        var type = client.GetSystemTypes().Single(t => t.Name == Driver.MqttDevice);
        Assert.True(type.CanCreate);
        Assert.Equal("RootTopic", type.Properties.Single().Name);
    }

    [Fact]
    public void Systems_AddLockChangeUnlockDelete_WithLocksNamesAndSse()
    {
        using var client = m_program.Connect();
        // A second connection with its own id, used to show that another connection's lock refuses
        // it.
        using var other = m_program.Connect();
        var name = Driver.Unique("Sys");
        int id = Driver.AddSystem(client, name);

        Assert.Equal(ConfigurationResult.DuplicateName, client.AddSystemDefinition(Driver.System(name)));
        // A slash in a name is refused.
        Assert.Equal(ConfigurationResult.InvalidCharactersInName, client.AddSystemDefinition(Driver.System(name + "/x")));
        // Changing a system needs a lock held by the caller, even when the entity is not locked at
        // all.
        Assert.Equal(ConfigurationResult.NotLocked, client.SetSystemDefinition(client.Id, id, Driver.System(name + "b")));

        Assert.Equal(ConfigurationResult.Ok, client.LockSystemDefinition(client.Id, id));
        // lockedBy holds the connection id of the locking client.
        Assert.Equal(client.Id, client.GetSystemDefinition(id).lockedBy);
        Assert.Equal(ConfigurationResult.AlreadyLocked, other.LockSystemDefinition(other.Id, id));
        // While the system is locked by the first client, the second client's change is refused as
        // NotLocked, not as AlreadyLocked.
        Assert.Equal(ConfigurationResult.NotLocked, other.SetSystemDefinition(other.Id, id, Driver.System(name + "c")));
        Assert.Equal(ConfigurationResult.Ok, client.SetSystemDefinition(client.Id, id, Driver.System(name + "b")));
        Assert.Equal(name + "b", client.GetSystemDefinition(id).entityName);
        Assert.Equal(ConfigurationResult.Ok, client.UnlockSystemDefinition(client.Id, id));
        // Unlocking resets lockedBy to null.
        Assert.Null(client.GetSystemDefinition(id).lockedBy);

        // Delete also needs the caller's lock.
        Assert.Equal(ConfigurationResult.NotLocked, client.DeleteSystemDefinition(client.Id, id));
        Assert.Equal(ConfigurationResult.Ok, client.LockSystemDefinition(client.Id, id));
        Assert.Equal(ConfigurationResult.Ok, client.DeleteSystemDefinition(client.Id, id));
        // A delete event's data is the bare id.
        client.WaitFor(Sse.SystemDefinitionDeleted, d => (int?)d == id);
        Assert.DoesNotContain(id, client.GetSystemDefinitions());
        // Once deleted, the id is unknown even to a lock request.
        Assert.Equal(ConfigurationResult.UnknownEntity, client.LockSystemDefinition(client.Id, id));
    }

    [Fact]
    public void Systems_DisableAndEnableInBulk_ReportProgressOnSse()
    {
        using var client = m_program.Connect();
        var ids = new List<int> { Driver.AddSystem(client, Driver.Unique("Bulk")), Driver.AddSystem(client, Driver.Unique("Bulk")) };

        // The call returns Ok at once; progress is reported afterwards as BulkProgress events.
        Assert.Equal(ConfigurationResult.Ok, client.DisableSystemDefinitions(client.Id, ids));
        var done = client.WaitFor(Sse.BulkProgress, d => (bool)d!["done"]!)!;
        // Exact JSON comparison, so key order and every count matter: two requested, two
        // processed, none failed.
        Assert.Equal("{\"nrRequested\":2,\"nrProcessed\":2,\"nrLockFailed\":0,\"nrFailed\":0,\"done\":true}", done.ToJsonString());
        Assert.All(ids, id => Assert.False(client.GetSystemDefinition(id).Connect));

        Assert.Equal(ConfigurationResult.Ok, client.EnableSystemDefinitions(client.Id, ids));
        // WaitFor would find the first final event again, because received events are never
        // removed. The second run is detected by counting final events until there are two.
        TestPrograms.WaitUntil(() => client.Received.Count(e => e.Type == Sse.BulkProgress && (bool)e.Data!["done"]!) == 2, Timeout, () => "no second final BulkProgress event");
        Assert.All(ids, id => Assert.True(client.GetSystemDefinition(id).Connect));
    }

    [Fact]
    public void Systems_Test_PublishesTheRequestAndReportsTheDriversResultOnSse()
    {
        using var client = m_program.Connect();
        // Subscribing here ensures the request below is queued and not missed.
        _ = m_program.Mqtt; // subscribed before the request goes out

        // The test id is positive and is not a system id; it appears in the request topic and in
        // the answer's event.
        int testId = client.TestSystemDefinition(Driver.System(Driver.Unique("Test")));
        Assert.True(testId > 0);
        var request = $"{S2SSettings.MqttTestConnectionTopic}/{Driver.MqttDevice}/{testId}";
        Assert.NotNull(m_program.WaitForMessage(m => m.Topic == request, Timeout));

        // the driver handler's answer
        m_program.Publish(request + "/TestConnectionResult", "{\"Value\":\"True\"}");
        // The result published on the request topic plus "/TestConnectionResult" is reported as a
        // connected event that carries the test id.
        client.WaitFor(Sse.SystemDefinitionConnected, d => (int?)d == testId);
    }

    [Fact]
    public void EventsAndActions_TypesFromTheDriver_LocksNamesAndReferences_TestAction()
    {
        using var client = m_program.Connect();
        using var other = m_program.Connect();
        var systemName = Driver.Unique("Dev");
        int systemId = Driver.AddSystem(client, systemName);
        Driver.PublishSystemTypes(m_program, systemName, "door");
        // Types arrive asynchronously after the publish, so the test polls until both lists are
        // non-empty.
        TestPrograms.WaitUntil(() => client.GetEventTypes(systemId).Any() && client.GetActionTypes(systemId).Any(), Timeout, () => "no event and action types");
        Assert.Equal("BooleanValue", client.GetEventTypes(systemId).Single().Name);
        Assert.Equal("PublishMessage", client.GetActionTypes(systemId).Single().Name);

        var eventName = Driver.Unique("Ev");
        // The condition uses the "door" name and the "True" value from the lists published above.
        int eventId = Driver.AddEvent(client, Driver.Event(eventName, new[] { Driver.Condition(systemId, "BooleanValue", "door", "True", RelationalOperator.Equal) }));
        Assert.Equal(ConfigurationResult.DuplicateName, client.AddEventDefinition(Driver.Event(eventName, new[] { Driver.Condition(systemId, "BooleanValue", "door", "True", RelationalOperator.Equal) })));
        Assert.Equal(ConfigurationResult.InvalidCharactersInName, client.AddEventDefinition(Driver.Event(eventName + "#", new[] { Driver.Condition(systemId, "BooleanValue", "door", "True", RelationalOperator.Equal) })));
        // A condition that names the unknown system id 999999 is refused as
        // IncompletePropertyValueList.
        Assert.Equal(ConfigurationResult.IncompletePropertyValueList, client.AddEventDefinition(Driver.Event(Driver.Unique("Ev"), new[] { Driver.Condition(999999, "BooleanValue", "door", "True", RelationalOperator.Equal) })));

        var actionName = Driver.Unique("Act");
        int actionId = Driver.AddAction(client, Driver.Action(actionName, eventId, systemId, "Ext/out"));
        Assert.Equal(ConfigurationResult.DuplicateName, client.AddActionDefinition(Driver.Action(actionName, eventId, systemId, "Ext/out")));

        Assert.Equal(ConfigurationResult.Ok, client.LockEventDefinition(client.Id, eventId));
        Assert.Equal(ConfigurationResult.AlreadyLocked, other.LockEventDefinition(other.Id, eventId));
        Assert.Equal(ConfigurationResult.Ok, client.UnlockEventDefinition(client.Id, eventId));
        Assert.Equal(ConfigurationResult.Ok, client.LockActionDefinition(client.Id, actionId));
        Assert.Equal(ConfigurationResult.AlreadyLocked, other.LockActionDefinition(other.Id, actionId));
        var changed = Driver.Action(actionName, eventId, systemId, "Ext/changed");
        // The other connection cannot change the action while the first one holds the lock.
        Assert.Equal(ConfigurationResult.NotLocked, other.SetActionDefinition(other.Id, actionId, changed));
        Assert.Equal(ConfigurationResult.Ok, client.SetActionDefinition(client.Id, actionId, changed));
        // Topic now holds "Ext/changed", which the test request below must carry.
        Assert.Equal("Ext/changed", client.GetActionDefinition(actionId).Values.Single(v => v.Name == "Topic").Value);
        Assert.Equal(ConfigurationResult.Ok, client.UnlockActionDefinition(client.Id, actionId));

        // a system still used by an event cannot be deleted
        Assert.Equal(ConfigurationResult.Ok, client.LockSystemDefinition(client.Id, systemId));
        Assert.Equal(ConfigurationResult.EntityInUse, client.DeleteSystemDefinition(client.Id, systemId));
        // Released so the system stays usable after the refused delete.
        Assert.Equal(ConfigurationResult.Ok, client.UnlockSystemDefinition(client.Id, systemId));

        // the test's start request goes out on S2S/Actions/<type>/<system>/<action type>/TEST_ACTION_<action>
        _ = m_program.Mqtt; // subscribed before the request goes out
        // The test request is sent from the definition as stored now, with the changed Topic.
        client.TestActionDefinition(client.GetActionDefinition(actionId));
        var actionTopic = $"{S2SSettings.MqttActionsTopic}/{Driver.MqttDevice}/{systemName}/PublishMessage/TEST_ACTION_{actionName}";
        var start = m_program.WaitForMessage(m => m.Topic == actionTopic, Timeout);
        Assert.NotNull(start);
        // "changed" comes from the Topic value "Ext/changed" in the start request's payload.
        Assert.Contains("changed", start.Value.Payload, StringComparison.Ordinal);
    }

    [Fact]
    public void EventWithAction_BecomesANodeRedFlow_ThatStartsTheActionWhenTheConditionIsPublished()
    {
        using var client = m_program.Connect();
        var systemName = Driver.Unique("Flow");
        int systemId = Driver.AddSystem(client, systemName);
        int eventId = Driver.AddEvent(client, Driver.Event(Driver.Unique("Ev"), new[] { Driver.Condition(systemId, "BooleanValue", "door", "True", RelationalOperator.Equal) }));
        var actionName = Driver.Unique("Act");
        int actionId = Driver.AddAction(client, Driver.Action(actionName, eventId, systemId, "Ext/out"));

        // Read right after AddAction with no waiting, so the tab labelled with the event id must
        // already be deployed when the add returns.
        var tab = m_program.NodeRedFlows().SingleOrDefault(n => (string?)n!["label"] == $"S2SEvent#{eventId}");
        Assert.NotNull(tab);

        // the condition's value, published as the driver handler publishes a trigger, starts the action in Node-RED
        var actionTopic = $"{S2SSettings.MqttActionsTopic}/{Driver.MqttDevice}/{systemName}/PublishMessage/{actionName}";
        // Each round publishes False and then True, so every round offers a fresh change to True.
        // It waits up to one second for a non-empty start request and repeats until Timeout.
        TestPrograms.WaitUntil(() =>
        {
            m_program.Publish($"{S2SSettings.MqttTriggersTopic}/{Driver.MqttDevice}/{systemName}/BooleanValue/door", "{\"Value\":\"False\"}");
            m_program.Publish($"{S2SSettings.MqttTriggersTopic}/{Driver.MqttDevice}/{systemName}/BooleanValue/door", "{\"Value\":\"True\"}");
            return m_program.WaitForMessage(m => m.Topic == actionTopic && m.Payload.Length > 0, TimeSpan.FromSeconds(1)) != null;
        }, Timeout, () => "Node-RED did not publish the action's start request");
        // The queue keeps messages already seen, so this finds the message the loop matched;
        // "hello" is the Message from Driver.Action.
        Assert.Contains("hello", m_program.WaitForMessage(m => m.Topic == actionTopic && m.Payload.Length > 0, Timeout)!.Value.Payload, StringComparison.Ordinal);

        // deleting the action and the event removes the flow
        Assert.Equal(ConfigurationResult.Ok, client.LockActionDefinition(client.Id, actionId));
        // The action is deleted before its event, and each delete is preceded by its own lock.
        Assert.Equal(ConfigurationResult.Ok, client.DeleteActionDefinition(client.Id, actionId));
        Assert.Equal(ConfigurationResult.Ok, client.LockEventDefinition(client.Id, eventId));
        Assert.Equal(ConfigurationResult.Ok, client.DeleteEventDefinition(client.Id, eventId));
        // The flow must be gone right after the delete returns, with no polling.
        Assert.DoesNotContain(m_program.NodeRedFlows(), n => (string?)n!["label"] == $"S2SEvent#{eventId}");
    }

    [Fact]
    public void ActivityLog_KeepsTriggersAndActions_FilteredAndAsFile()
    {
        using var client = m_program.Connect();
        var systemName = Driver.Unique("Log");
        int systemId = Driver.AddSystem(client, systemName);
        int eventId = Driver.AddEvent(client, Driver.Event(Driver.Unique("Ev"), new[] { Driver.Condition(systemId, "BooleanValue", "door", "True", RelationalOperator.Equal) }));
        int actionId = Driver.AddAction(client, Driver.Action(Driver.Unique("Act"), eventId, systemId, "Ext/out"));
        // "Open" is not in the published BooleanList, yet the test expects it to be logged as a
        // trigger value.
        m_program.Publish($"{S2SSettings.MqttTriggersTopic}/{Driver.MqttDevice}/{systemName}/BooleanValue/door", "{\"Value\":\"Open\"}");
        _ = m_program.Mqtt; // subscribed before the request goes out
        // Test-starting the action is what produces the ActionStart entry.
        client.TestActionDefinition(client.GetActionDefinition(actionId));

        // Polls until this system's name has at least two entries: one trigger and one action
        // start.
        TestPrograms.WaitUntil(() => client.GetActivityLog().Count(e => e.SystemName == systemName) >= 2, Timeout, () => "no trigger and action entries in the activity log");
        var entries = client.GetActivityLog().Where(e => e.SystemName == systemName).ToList();
        Assert.Contains(entries, e => e.LoggingType == LogEntryType.Trigger && e.Value == "Open");
        Assert.Contains(entries, e => e.LoggingType == LogEntryType.ActionStart && e.Type == "PublishMessage");

        // Filters by this system's name and the Trigger type only; the other criteria are passed
        // as null.
        var filtered = client.GetActivityLog(new ActivityLogFilter(null, null, null!, new List<string> { systemName }, new List<LogEntryType> { LogEntryType.Trigger }, null!, null!));
        Assert.All(filtered, e => Assert.Equal((systemName, LogEntryType.Trigger), (e.SystemName, e.LoggingType)));
        // Only one trigger was published for this system, so the filter must return exactly one
        // entry.
        Assert.Single(filtered);

        // The log file is read as UTF-8 text and must mention the system.
        Assert.Contains(systemName, Encoding.UTF8.GetString(client.GetActivityLogFile()), StringComparison.Ordinal);
        Assert.Contains(client.GetActivityLogEventTypes(), t => t.PropertyName == "BooleanValue");
        Assert.Contains(client.GetActivityLogActionTypes(), t => t.PropertyName == "PublishMessage");
    }

    [Fact]
    public void ConfigurationFile_RoundTrips_AndATamperedOneIsRefused()
    {
        using var client = m_program.Connect();
        var name = Driver.Unique("Cfg");
        int id = Driver.AddSystem(client, name);
        // The snapshot includes the system just added.
        byte[] file = client.GetConfigurationFile();

        Assert.Equal(ConfigurationResult.Ok, client.LockSystemDefinition(client.Id, id));
        Assert.Equal(ConfigurationResult.Ok, client.DeleteSystemDefinition(client.Id, id));
        // Restoring the snapshot brings back the deleted system under its old id.
        Assert.Equal(ConfigurationResult.Ok, client.SetConfigurationFile(file));
        Assert.Equal(name, client.GetSystemDefinition(id).entityName);

        var tampered = (byte[])file.Clone();
        // XOR with 0x20 flips one bit of the tenth byte from the end; for example 0x41 becomes
        // 0x61.
        tampered[^10] ^= 0x20;
        Assert.Equal(ConfigurationResult.CorruptConfigurationFile, client.SetConfigurationFile(tampered));
        // The refused file leaves the current configuration as it was.
        Assert.Equal(name, client.GetSystemDefinition(id).entityName);
    }

    [Fact]
    public void Licences_NoneLicensed_SoNoSystemIsSentAConnectRequest()
    {
        using var client = m_program.Connect();
        using var http = m_program.Http(S2SAdapterServiceProgram.ReadScope);
        // The body is the bare JSON literal false.
        Assert.Equal("false", http.GetStringAsync("wcf/ApplicationLicensed").Result);
        var licenses = client.GetLicenses()!;
        Assert.NotEmpty(licenses);
        // Licenses are listed, but none has an activated count.
        Assert.All(licenses, l => Assert.Equal(0, l.ActivatedLicenseCount));

        var name = Driver.Unique("Unlicensed");
        Driver.AddSystem(client, name, connect: true);
        // Absence cannot be polled, so the test waits a fixed 1.5 s and then checks that no
        // connect request for this system reached the broker.
        Thread.Sleep(1500);
        Assert.DoesNotContain(m_program.Messages, m => m.Topic == $"{S2SSettings.MqttConnectionTopic}/{Driver.MqttDevice}/{name}");
    }

    [Fact]
    public void Diagnostics_ZipWithTheApplicationsFiles_AndSnapInformationOnlyWithScope()
    {
        using var http = m_program.Http(S2SAdapterServiceProgram.ReadWriteScope);
        // The response body is a JSON string: the quotes are trimmed and the rest is
        // base64-decoded into a zip archive.
        var zip = Convert.FromBase64String(http.GetStringAsync("wcf/GetDiagnosticsInformation").Result.Trim('"'));
        using (var archive = new ZipArchive(new MemoryStream(zip)))
        {
            Assert.Contains(archive.Entries, e => e.FullName == "application/activitylog.csv");
            Assert.Contains(archive.Entries, e => e.FullName == "application/licenses.json");
        }

        using var anonymous = m_program.Http();
        Assert.Equal(HttpStatusCode.Forbidden, anonymous.GetAsync("wcf/GetDiagnosticsInformation").Result.StatusCode);
        // The package endpoint is refused without a token as well.
        Assert.Equal(HttpStatusCode.Forbidden, anonymous.GetAsync("wcf/snaps/calnotor-node-red").Result.StatusCode);
        // with the scope the service asks the platform's package manager; an unknown snap is not found
        Assert.Equal(HttpStatusCode.NotFound, http.GetAsync("wcf/snaps/no-such-snap").Result.StatusCode);
    }
}
