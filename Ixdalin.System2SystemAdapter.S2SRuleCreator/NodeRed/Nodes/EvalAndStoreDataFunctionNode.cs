/*
 * Generates a function node script that tests an incoming MQTT value against one condition. It
 * then emits a true or false event for a given AND row and event id. Numeric comparison values are
 * inserted bare, and all others as quoted strings.
 */
namespace Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed.Nodes
{
    using System.Collections.Generic;
    using System.Globalization;

    internal class EvalAndStoreDataFunctionNode : FunctionNode
    {
        /// <summary>
        /// Doubled braces escape string.Format. {2} is the relation, inserted verbatim, and {3} is
        /// the comparison value, inside quotes.
        /// </summary>
        const string FUNCTION_TXT =
@"var eventMessage = {{ AndDict: {0}, EventId: {1} }}
if (msg.payload.Value {2} ""{3}"")
{{
    eventMessage.Value = true;
}}
else
{{
    eventMessage.Value = false;
}}
return eventMessage;";

        const string FUNCTION_TXTNR =
@"var eventMessage = {{ AndDict: {0}, EventId: {1} }}
if (msg.payload.Value {2} {3})
{{
    eventMessage.Value = true;
}}
else
{{
    eventMessage.Value = false;
}}
return eventMessage;";

        /// <summary>
        /// True when s parses as an invariant-culture int or float, e.g. "20" or "2.5", but not
        /// "on" or "2,5".
        /// </summary>
        private static bool IsNumeric(string s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out _) || float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _);

        public EvalAndStoreDataFunctionNode(
            string nodeName,
            int xPos,
            int yPos,
            List<string> outputWires,
            int dictId,
            int eventId,
            string relation,
            string value) : base(nodeName, xPos, yPos, outputWires)
        {
            // E.g. relation ">" with value "20" yields if (msg.payload.Value > 20), while value
            // "on" with "==" yields == "on".
            if (IsNumeric(value))
            {
                this.func = string.Format(
                    CultureInfo.InvariantCulture,
                    FUNCTION_TXTNR,
                    dictId,
                    eventId,
                    relation,
                    value);
            }
            else
            {
                this.func = string.Format(
                    CultureInfo.InvariantCulture,
                    FUNCTION_TXT,
                    dictId,
                    eventId,
                    relation,
                    value);
            }
        }
    }
}
