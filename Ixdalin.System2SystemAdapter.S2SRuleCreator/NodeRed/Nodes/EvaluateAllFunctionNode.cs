/*
 * Generates the central evaluation function node. Its initialize code seeds a flow-context table
 * of AND rows, and its func script updates that table from each event message and sends start or
 * stop actions when the overall result changes. Rows are ORed together: the action starts when any
 * row has all of its entries true. Messages must carry AndDict, EventId and Value, as built by
 * EvalAndStoreDataFunctionNode, SetTriggerValueNode and TimerEvaluationNode. The started state is
 * kept in flow context, so start and stop actions are sent once per transition.
 */
namespace Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed.Nodes
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;

    internal class EvaluateAllFunctionNode : FunctionNode
    {
        /// <summary>
        /// A Trigger message evaluates only its own row and forces a fresh start. Its flag is reset
        /// at once, so later events do not see it. A trigger whose row is not all true sends
        /// nothing, because the forced false skips the stop branch. An EventId missing from a row
        /// is added as a new key by the first message that carries it.
        /// </summary>
        const string FUNCTION_TXT =
@"// Evaluate a single and row. Return true if all items are true
function EvaluateAndRow(row)
{{
    var startAction = false;
    if (typeof row != ""undefined"")
    {{
        startAction = true;
        for (var key in row)
        {{
            if (row[key] === false)
            {{
                startAction = false;
                break;
            }}
        }}
    }}
    else
    {{
        node.error(""undef row type"");
    }}
    return startAction
}}

// Define the start and stop actions
var startActions = [
{0}    ];
var stopActions  = [
{1}    ];

// Read the flowdata
var eventsData = flow.get(""{2}"");
var actionHasStarted = flow.get(""{3}"");

if ((typeof eventsData != ""undefined"") && (typeof actionHasStarted != ""undefined""))
{{
    var startAction = false;
    if (msg.EventId == ""Trigger"")
    {{
        // Set the trigger entry in the dict to true
        eventsData[msg.AndDict][msg.EventId] = true;
        startAction = EvaluateAndRow(eventsData[msg.AndDict]);
        node.error(""Trigger start action: "" + startAction);
        // Force action start
        actionHasStarted = false;
        // Reset the trigger value. To prevent other events starting the action
        eventsData[msg.AndDict][msg.EventId] = false;
    }}
    else
    {{
        // Set correct value in eventsData
        eventsData[msg.AndDict][msg.EventId] = msg.Value;

        startAction = false;
        for (var key in eventsData)
        {{
            if (EvaluateAndRow(eventsData[key]) === true)
            {{
                startAction = true;
            }}
        }}
    }}

    if (startAction)
    {{
        // Start action if not already started
        if (!actionHasStarted)
        {{
            for (const element of startActions) 
            {{
                node.send(element);
            }}
            flow.set(""{3}"", true);
        }}
    }}
    else
    {{
        // Stop action if already started
        if (actionHasStarted)
        {{
            for (const element of stopActions) 
            {{
                node.send(element);
            }}
            flow.set(""{3}"", false);
        }}
    }}
    // Save the data
    flow.set(""{2}"", eventsData);
}}
else
{{
    node.error(""Undefined flow data for {4}. Should not happen"");
}}

return null;";

        public EvaluateAllFunctionNode(
            string nodeName,
            int xPos,
            int yPos,
            List<string> outputWires,
            List<Tuple<string, string>> actionTopicsAndPayloads,
            List<int> nrOfEvents,
            List<int> andsWithTriggers) 
            : base(nodeName, xPos, yPos, outputWires)
        {
            if (actionTopicsAndPayloads is null)
            {
                throw new ArgumentNullException(nameof(actionTopicsAndPayloads));
            }

            var init = new StringBuilder();
            // Without events, initialize stays empty, so this node sets no flow data on start.
            // Rows are numbered from 1, and andsWithTriggers must be non-null here. E.g.
            // nrOfEvents [2,1] with andsWithTriggers [2] gives rows 1 : {1 : false, 2 : false, }
            // and 2 : {1 : false, "Trigger" : false}.
            if (nrOfEvents is not null && nrOfEvents.Count > 0)
            {
                init.AppendLine("// Initialize eventsData");
                init.AppendLine("var eventsData = {");
                init.AppendLine("    // Key is the AND evaluation, 2nd key is eventId");
                for (int andCntr = 1; andCntr <= nrOfEvents.Count; andCntr++)
                {
                    var builder = new StringBuilder();
                    builder.Append(string.Format(CultureInfo.InvariantCulture, "    {0} : {{", andCntr));

                    for (int index = 1; index <= nrOfEvents[andCntr - 1]; index++)
                    {
                        builder.Append(string.Format(CultureInfo.InvariantCulture, $"{ index } : false, "));
                    }

                    if (andsWithTriggers.Contains(andCntr))
                    {
                        builder.Append("\"Trigger\" : false");
                    }

                    builder.Append("},");
                    init.AppendLine(builder.ToString());
                }

                init.AppendLine("};");
                init.AppendLine("");
                init.AppendLine(string.Format(CultureInfo.InvariantCulture, $"flow.set(\"{StatesDataStructure}\", eventsData);"));
                init.AppendLine("// Set the action started to false");
                init.AppendLine(string.Format(CultureInfo.InvariantCulture, $"flow.set(\"{ActionIsStarted}\", false);"));
            }

            initialize = init.ToString();

            var startActionsBuilder = new StringBuilder();
            var stopActionsBuilder = new StringBuilder();
            // Each (topic, payload) pair becomes two messages: a start message with the payload
            // inserted as raw script text, and a stop message with the same topic and an
            // empty-string payload.
            foreach (var action in actionTopicsAndPayloads)
            {
                startActionsBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "        {{ payload: {0}, topic: \"{1}\"}},", action.Item2, action.Item1));
                stopActionsBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "        {{ payload: \"\", topic: \"{0}\"}},", action.Item1));
            }

            // Arguments fill {0} to {4} in order. name is this node's own name, already set by the
            // FlowNode constructor before this body runs.
            this.func = string.Format(
                CultureInfo.InvariantCulture, 
                FUNCTION_TXT,
                startActionsBuilder.ToString(),
                stopActionsBuilder.ToString(),
                StatesDataStructure,
                ActionIsStarted,
                name);
        }
    }
}
