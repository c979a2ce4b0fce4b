/*
 * Drives the running adapter service end to end through a connected client: each test adds
 * systems, events and actions with the Driver helpers, then checks the files in the service's data
 * folder, the exported configuration bytes, the adapter server's refusals and the flows that
 * appear in Node-RED. All tests share one service instance from the collection fixture, so entity
 * names go through Driver.Unique to keep one test from matching another test's entities. One test
 * stops and starts that shared service, and each test opens its own connection.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Ixdalin.System2SystemAdapter.ConfigurationInterface;
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;
using Ixdalin.System2SystemAdapter.S2SInterfaces;
using Program.Tests.S2SAdapterService;

namespace Program.Tests.S2SBusinessLogic;

/// <summary>
/// The business logic (017 S2SDataCollection and S2SAdapterServer) and the rule creator (025) as the S2SAdapterService
/// joins them: the service runs with its own data folder, the real broker and the real Node-RED.
/// </summary>
[Collection(S2SAdapterServiceCollection.Name)]
public sealed class S2SBusinessLogicTests
{
    /// <summary>
    /// The shared service fixture, so configuration and Node-RED flows added by one test are still
    /// there in the next.
    /// </summary>
    private readonly S2SAdapterServiceProgram m_program;

    public S2SBusinessLogicTests(S2SAdapterServiceProgram program)
    {
        m_program = program;
    }

    [Fact]
    public void DataCollection_SavesToTheSettingsFile_AndLoadsItAgainAfterARestart()
    {
        // Unique names let the ordinal searches below pick out these three entities among
        // everything other tests have added.
        string systemName = Driver.Unique("Saved"), eventName = Driver.Unique("Ev"), actionName = Driver.Unique("Act");
        int systemId, eventId, actionId;
        // This client is disposed before the settings file is read and the service is restarted,
        // so no connection is open across the restart.
        using (var client = m_program.Connect())
        {
            systemId = Driver.AddSystem(client, systemName);
            eventId = Driver.AddEvent(client, Driver.Event(eventName, new[] { Driver.Condition(systemId, "BooleanValue", "door", "True", RelationalOperator.Equal) }));
            actionId = Driver.AddAction(client, Driver.Action(actionName, eventId, systemId, "Ext/out"));
        }
        // Finding each name in the settings file text shows the entities were written to disk, not
        // only held in memory.
        var settings = File.ReadAllText(Path.Combine(m_program.DataDirectory, S2SSettings.ConfigurationFileName));
        Assert.All(new[] { systemName, eventName, actionName }, name => Assert.Contains(name, settings, StringComparison.Ordinal));
        Assert.True(File.Exists(Path.Combine(m_program.DataDirectory, S2SSettings.SystemDataFileName)));

        // Stop then Start reloads the service from the same data directory, and the ids taken
        // before the restart must still resolve afterwards, so the ids themselves are persisted.
        m_program.Stop();
        m_program.Start();

        using (var client = m_program.Connect())
        {
            Assert.Equal(systemName, client.GetSystemDefinition(systemId).entityName);
            Assert.Equal(eventName, client.GetEventDefinition(eventId).entityName);
            Assert.Equal(actionName, client.GetActionDefinition(actionId).entityName);
        }
        // the rules are made again in Node-RED from the loaded configuration
        Assert.Contains(m_program.NodeRedFlows(), n => (string?)n!["label"] == $"S2SEvent#{eventId}");
    }

    [Fact]
    public void Export_IsASha256HashOverTheXml_AndAWellHashedFileThatIsNoConfigurationIsRefused()
    {
        using var client = m_program.Connect();
        var name = Driver.Unique("Export");
        Driver.AddSystem(client, name);

        byte[] file = client.GetConfigurationFile();
        // The export is a 32-byte SHA-256 digest followed by the XML, so hashing everything after
        // byte 32 must give the first 32 bytes; for a 1000-byte file the hash covers the remaining
        // 968.
        Assert.Equal(SHA256.HashData(file.AsSpan(32)), file[..32]);
        var xml = Encoding.UTF8.GetString(file, 32, file.Length - 32);
        // TrimStart of U+FEFF lets a byte-order mark stand before the root element.
        Assert.StartsWith("<S2SConfigurationFile", xml.TrimStart('\uFEFF'), StringComparison.Ordinal);
        Assert.Contains(name, xml, StringComparison.Ordinal);

        // This text carries a correct hash prefix, so its refusal shows the import checks the XML
        // content and not only the digest.
        var notXml = Encoding.UTF8.GetBytes("not a configuration");
        Assert.Equal(ConfigurationResult.CorruptConfigurationFile, client.SetConfigurationFile(SHA256.HashData(notXml).Concat(notXml).ToArray()));
        // Twenty bytes are shorter than the 32-byte digest alone, and such a truncated file is
        // refused the same way.
        Assert.Equal(ConfigurationResult.CorruptConfigurationFile, client.SetConfigurationFile(file[..20]));
    }

    [Fact]
    public void AdapterServer_UnknownIdsAreRefused_AndAnEventUsedByAnActionIsKept()
    {
        using var client = m_program.Connect();
        // 999999 is an id no test creates, and each of the three lock calls must refuse it.
        Assert.Equal(ConfigurationResult.UnknownEntity, client.LockSystemDefinition(client.Id, 999999));
        Assert.Equal(ConfigurationResult.UnknownEntity, client.LockEventDefinition(client.Id, 999999));
        Assert.Equal(ConfigurationResult.UnknownEntity, client.LockActionDefinition(client.Id, 999999));
        // the date-time device (id 1) is built in and cannot be locked for a change or a delete
        Assert.Equal(ConfigurationResult.UnknownEntity, client.LockSystemDefinition(client.Id, 1));

        int systemId = Driver.AddSystem(client, Driver.Unique("Ref"));
        int eventId = Driver.AddEvent(client, Driver.Event(Driver.Unique("Ev"), new[] { Driver.Condition(systemId, "BooleanValue", "door", "True", RelationalOperator.Equal) }));
        int actionId = Driver.AddAction(client, Driver.Action(Driver.Unique("Act"), eventId, systemId, "Ext/out"));
        // The lock succeeds, but the delete fails with EntityInUse because the action still refers
        // to the event, and the event's Node-RED tab stays.
        Assert.Equal(ConfigurationResult.Ok, client.LockEventDefinition(client.Id, eventId));
        Assert.Equal(ConfigurationResult.EntityInUse, client.DeleteEventDefinition(client.Id, eventId));
        Assert.Contains(m_program.NodeRedFlows(), n => (string?)n!["label"] == $"S2SEvent#{eventId}");

        // the rule goes with the event's last action; then the event can go
        Assert.Equal(ConfigurationResult.Ok, client.LockActionDefinition(client.Id, actionId));
        Assert.Equal(ConfigurationResult.Ok, client.DeleteActionDefinition(client.Id, actionId));
        Assert.DoesNotContain(m_program.NodeRedFlows(), n => (string?)n!["label"] == $"S2SEvent#{eventId}");
        // No new lock is taken here; the delete goes through on the event lock obtained above.
        Assert.Equal(ConfigurationResult.Ok, client.DeleteEventDefinition(client.Id, eventId));
    }

    [Fact]
    public void AdapterServer_AddsADiscoveredSystem_ButNotASecondOneWithTheSameName()
    {
        using var client = m_program.Connect();
        var name = Driver.Unique("Found");
        // Builds the JSON a discovery message carries; both messages share SuggestedName and
        // differ only in RootTopic and in the discovery id at the end of the topic.
        string Discovery(string rootTopic) => "{\"SuggestedName\":\"" + name + "\",\"ConnectionProperties\":[{\"Name\":\"RootTopic\",\"Values\":[\"" + rootTopic
            + "\"],\"IsReadOnly\":true},{\"Name\":\"Connect\",\"Values\":[\"False\"],\"IsReadOnly\":false}]}";

        // as the discovery adapter publishes a found system on S2S/Discovered/<type>/<discovery id>
        m_program.Publish($"{S2SSettings.MqttDiscoveredTopic}/{Driver.MqttDevice}/{name}-1", Discovery("Ext/one"));
        // WaitFor blocks until the server-sent event for an added system with this name arrives,
        // so additions made by other tests are ignored.
        var added = client.WaitFor(Sse.SystemDefinitionAdded, d => (string?)d!["entityName"] == name)!;
        Assert.True((bool)added["isStillDiscovered"]!);
        m_program.Publish($"{S2SSettings.MqttDiscoveredTopic}/{Driver.MqttDevice}/{name}-2", Discovery("Ext/two"));
        // A refused system raises no event to wait for, so a fixed half-second pause gives the
        // service time to handle the second message before the list is read.
        Thread.Sleep(500);

        // Exactly one system carries the name and its DiscoveredSystemId is the first discovery
        // id, so the second message neither added a system nor replaced the first.
        var systems = client.GetSystemDefinitions().Select(id => client.GetSystemDefinition(id)).Where(s => s?.entityName == name).ToList();
        Assert.Equal($"{name}-1", Assert.Single(systems)!.DiscoveredSystemId);
    }

    [Fact]
    public void RuleCreator_AnEventWithAndOrAndTimeConditions_BecomesTheFlowTheCodeBuilds()
    {
        using var client = m_program.Connect();
        var systemName = Driver.Unique("Rule");
        int systemId = Driver.AddSystem(client, systemName);
        // (door == True AND window == False) OR (from 08:30 on)
        int eventId = Driver.AddEvent(client, Driver.Event(Driver.Unique("Ev"),
            new[] { Driver.Condition(systemId, "BooleanValue", "door", "True", RelationalOperator.Equal), Driver.Condition(systemId, "BooleanValue", "window", "False", RelationalOperator.Equal) },
            new[] { Driver.Condition(1, "EventTime", "ONEVALUE", "08:30", RelationalOperator.GreaterThanOrEqual) }));
        var actionName = Driver.Unique("Act");
        Driver.AddAction(client, Driver.Action(actionName, eventId, systemId, "Ext/out"));

        // Node-RED returns the flows as one flat list: the tab node carries the label, and every
        // node on that tab has a z property equal to the tab's id, which is how the rule's nodes
        // are collected.
        var flows = m_program.NodeRedFlows();
        var tab = flows.Single(n => (string?)n!["label"] == $"S2SEvent#{eventId}")!;
        var nodes = flows.Where(n => (string?)n!["z"] == (string?)tab["id"]).ToList();
        // Trigger topics are the triggers root, device type, system name, value type and value
        // name; exactly one mqtt in node per boolean condition is expected, so the time condition
        // adds none.
        string triggers = $"{S2SSettings.MqttTriggersTopic}/{Driver.MqttDevice}/{systemName}/BooleanValue/";
        Assert.Equal(new[] { triggers + "door", triggers + "window" }, nodes.Where(n => (string?)n!["type"] == "mqtt in").Select(n => (string?)n!["topic"]).Order());
        // Every MQTT input and output node must refer to the same broker configuration node id.
        Assert.All(nodes.Where(n => (string?)n!["type"] == "mqtt in" || (string?)n!["type"] == "mqtt out"), n => Assert.Equal("EFFEBE.FFE666", (string?)n!["broker"]));
        // One action on the event gives exactly one mqtt out node.
        Assert.Single(nodes, n => (string?)n!["type"] == "mqtt out");

        // Each condition's comparison appears as JavaScript in a function node, with the value
        // compared as a quoted string, and the action's publish topic ends in PublishMessage and
        // the action name.
        var functions = nodes.Where(n => (string?)n!["type"] == "function").Select(n => (string)n!["func"]!).ToList();
        Assert.Contains(functions, f => f.Contains("msg.payload.Value == \"True\"", StringComparison.Ordinal));
        Assert.Contains(functions, f => f.Contains("msg.payload.Value == \"False\"", StringComparison.Ordinal));
        Assert.Contains(functions, f => f.Contains($"{S2SSettings.MqttActionsTopic}/{Driver.MqttDevice}/{systemName}/PublishMessage/{actionName}", StringComparison.Ordinal));
        // the time condition: an evaluation of the time of day fed by inject nodes (the end time 08:30 and the start-up)
        var injects = nodes.Where(n => (string?)n!["type"] == "inject").Select(n => (string?)n!["name"]).ToList();
        Assert.Contains("EndTime", injects);
        Assert.Contains("Startup inject", injects);
        Assert.Contains(nodes, n => (string?)n!["name"] == "FTimerEval(2)");
    }
}
