/*
 * Helpers a test calls in a fixed order: publish the system type first, add a system of that type,
 * publish that system's trigger and action descriptions, then add events and actions that refer to
 * the system by id. Each Add helper asserts an Ok result and then recovers the new id by listing
 * every id and fetching each definition until the name matches, so every name a test uses must be
 * unique on the shared service.
 */
using Ixdalin.System2SystemAdapter.ConfigurationInterface;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;
using Ixdalin.System2SystemAdapter.S2SInterfaces;

namespace Program.Tests.S2SAdapterService;

/// <summary>
/// What a driver handler and a configuration client do around the tests: publish a system type's descriptions on the
/// broker (as 024's S2SGenericMqtt hands them to the driver handler, on the topics 021's MqttClient names) and add
/// systems, events and actions through the REST client, finding the ids the service gave them.
/// </summary>
public static class Driver
{
    /// <summary>
    /// System type name used in every topic, definition and assertion here; it contains a space, so
    /// topics built from it contain one as well.
    /// </summary>
    public const string MqttDevice = "Mqtt Device";

    /// <summary>
    /// Appends the first six hex digits of a new GUID in "N" format, so Unique("Sys") gives "Sys"
    /// plus six characters. Names stay distinct across tests that share one running service.
    /// </summary>
    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..6];

    /// <summary>The connection-property description of the "Mqtt Device" type on S2S/Connection/&lt;type&gt;.</summary>
    public static void PublishSystemType(S2SAdapterServiceProgram program)
    {
        // One free RootTopic property that is not a list, and an empty value dictionary because no
        // property takes its values from a list.
        var description = new JsonConnectionProperties(
            new List<SystemPropertyDescription> { new("RootTopic", false, SystemPropertyDescription.ValueTypeEnum.ValueAbsoluteMqttTopic, SystemPropertyDescription.SystemPropertyList.None) },
            new PropertyValueDictionary());
        // Sent without retain, so the service sees this description only if it is connected to the
        // broker when the message is published.
        program.Publish($"{S2SSettings.MqttConnectionTopic}/{MqttDevice}", MqttClient.SerializeObject(description));
    }

    /// <summary>The trigger (BooleanValue) and action (PublishMessage) descriptions of one connected Mqtt Device.</summary>
    public static void PublishSystemTypes(S2SAdapterServiceProgram program, string systemName, string eventName)
    {
        // Each of the three trigger properties names a key in the value dictionary below.
        // EventName offers only the given event name, so conditions can name just that event, such
        // as "door".
        var triggers = new JsonTypeDescriptions(new List<TypeDescription>
        {
            new("BooleanValue", true, new List<SystemPropertyDescription>
                {
                    new("EventName", false, "MqttBooleanList", SystemPropertyDescription.SystemPropertyList.One),
                    new("EventValue", false, "BooleanList", SystemPropertyDescription.SystemPropertyList.One),
                    new("RelationalOperator", false, "RelationalOperatorList", SystemPropertyDescription.SystemPropertyList.One),
                },
                new PropertyValueDictionary
                {
                    { "MqttBooleanList", new List<string> { eventName } },
                    { "BooleanList", new List<string> { "True", "False" } },
                    { "RelationalOperatorList", new List<string> { nameof(RelationalOperator.Equal) } },
                }),
        });
        // Topic and Message are free values, not lists, so the action's value dictionary is empty.
        var actions = new JsonTypeDescriptions(new List<TypeDescription>
        {
            new("PublishMessage", true, new List<SystemPropertyDescription>
                {
                    new("Topic", false, SystemPropertyDescription.ValueTypeEnum.ValueAbsoluteMqttTopic, SystemPropertyDescription.SystemPropertyList.None),
                    new("Message", false, SystemPropertyDescription.ValueTypeEnum.ValueString, SystemPropertyDescription.SystemPropertyList.None),
                },
                new PropertyValueDictionary()),
        });
        // Both descriptions are keyed by type and system name, so a system must be added under
        // that name for the service to use them.
        program.Publish($"{S2SSettings.MqttTriggersTopic}/{MqttDevice}/{systemName}", MqttClient.SerializeObject(triggers));
        program.Publish($"{S2SSettings.MqttActionsTopic}/{MqttDevice}/{systemName}", MqttClient.SerializeObject(actions));
    }

    /// <summary>
    /// The id is null so that the service assigns one. RootTopic is "Ext/" plus the name, so
    /// System("Sys1a2b3c") carries RootTopic "Ext/Sys1a2b3c". connect is passed through unchanged.
    /// </summary>
    public static SystemDefinition System(string name, bool connect = true) =>
        new(null, name, MqttDevice, null!, false, connect, false, new List<SystemProperty> { new("RootTopic", "Ext/" + name) });

    public static int AddSystem(S2SAdapterServiceProgram.Client client, string name, bool connect = true)
    {
        Assert.Equal(ConfigurationResult.Ok, client.AddSystemDefinition(System(name, connect)));
        // Fetches each definition, one request per id. Single throws if no definition or more than
        // one carries the name, and a null definition counts as no match.
        return client.GetSystemDefinitions().Single(id => client.GetSystemDefinition(id)?.entityName == name);
    }

    /// <summary>An event: its OR rows each an AND list of conditions (SystemId, EventType, EventName, EventValue, RelationalOperator).</summary>
    public static EventDefinition Event(string name, params SystemCondition[][] orRows) =>
        new(null, name, orRows.Select(row => new OrCondition(row.ToList())).ToList());

    /// <summary>
    /// Values are sent as strings: the id as decimal text, the operator as its enum name (Equal
    /// gives "Equal"), and EventValue as a one-element list that matches the "True"/"False" list
    /// published for BooleanValue.
    /// </summary>
    public static SystemCondition Condition(int systemId, string eventType, string eventName, string value, RelationalOperator relation) =>
        new(new List<SystemProperty>
        {
            new("SystemId", systemId.ToString()),
            new("EventType", eventType),
            new("EventName", eventName),
            new("EventValue", new List<string> { value }),
            new("RelationalOperator", relation.ToString()),
        });

    public static int AddEvent(S2SAdapterServiceProgram.Client client, EventDefinition definition)
    {
        Assert.Equal(ConfigurationResult.Ok, client.AddEventDefinition(definition));
        // Same lookup as AddSystem, matched on the definition's own name.
        return client.GetEventDefinitions().Single(id => client.GetEventDefinition(id)?.entityName == definition.entityName);
    }

    /// <summary>
    /// The Message is always "hello", which the flow test looks for in the start request's payload.
    /// Only Topic varies between calls.
    /// </summary>
    public static ActionDefinition Action(string name, int eventId, int systemId, string topic) =>
        new(null, name, eventId, systemId, "PublishMessage", true, new List<SystemProperty> { new("Topic", topic), new("Message", "hello") });

    public static int AddAction(S2SAdapterServiceProgram.Client client, ActionDefinition definition)
    {
        Assert.Equal(ConfigurationResult.Ok, client.AddActionDefinition(definition));
        // Same lookup as AddSystem, matched on the action's name.
        return client.GetActionDefinitions().Single(id => client.GetActionDefinition(id)?.entityName == definition.entityName);
    }
}
