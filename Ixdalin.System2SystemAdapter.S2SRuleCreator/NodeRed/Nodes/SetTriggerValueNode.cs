/*
 * Generates a function node script that emits a Trigger event for one AND row whenever it receives
 * a message. E.g. dictId 2 gives return { EventId: "Trigger", AndDict: 2, Value : true };
 */
namespace Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed.Nodes
{
    using System.Collections.Generic;
    using System.Globalization;

    internal class SetTriggerValueNode : FunctionNode
    {
        public SetTriggerValueNode(
            string nodeName,
            int xPos,
            int yPos,
            List<string> outputWires,
            int dictId)
            : base(nodeName, xPos, yPos, outputWires)
        {
            this.func = string.Format(
                CultureInfo.InvariantCulture,
                "return {{ EventId: \"Trigger\", AndDict: {0}, Value : true }};",
                dictId);
        }
    }
}
