/*
 * Generates a function node script that checks the current date and time against optional
 * conditions: month, day of month, day of week, exact minute and time window. It emits the
 * combined result as an event for one AND row. Each condition is appended as a block that runs
 * only while startAction is still true and can only clear it. The blocks therefore act as a
 * logical AND, and one failed check makes the event false. Null lists and InvalidMinutes mark
 * conditions that are left out, and leaving all of them out throws.
 */
namespace Ixdalin.System2SystemAdapter.S2SRuleCreator.NodeRed.Nodes
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;

    internal class TimerEvaluationNode : FunctionNode
    {
        /// <summary>
        /// Event id placed in each message this node emits, so the evaluation script stores the
        /// timer result under key 65535 of its AND row.
        /// </summary>
        const int TimerEventId = 65535;

        /// <summary>
        /// Marks a minute argument as not used. Real minute arguments are compared with
        /// minuteOfDay, which runs from 0 to 1439.
        /// </summary>
        public const int InvalidMinutes = -1;

        public TimerEvaluationNode(
            string nodeName,
            int xPos,
            int yPos,
            List<string> outputWires,
            int dictId,
            List<int> months,
            List<int> daysInMonth,
            List<int> daysInWeek,
            int triggerMinute,
            int startMinute,
            int endMinute)
            : base(nodeName, xPos, yPos, outputWires)
        {
            // Appends a block that clears startAction when the month from getMonth() is not
            // listed. getMonth() counts January as 0, so list 0 for January and 11 for December.
            // An empty list matches no month and always clears startAction.
            int addMonthsBlock(ref StringBuilder builder, List<int> months)
            {
                const string placeholder = "var MonthArray = [";

                // startIndex and endIndex bound the text this call appended, so the search at the
                // end covers only this block.
                int startIndex = builder.Length;
                builder.AppendLine("// Check month block");
                builder.AppendLine("if (startAction === true)");
                builder.AppendLine("{");
                builder.AppendLine(string.Format(CultureInfo.InvariantCulture, $"    { placeholder }{ String.Join(",", months) }];"));
                builder.AppendLine("    if (!MonthArray.includes(d.getMonth()))");
                builder.AppendLine("    {");
                builder.AppendLine("        startAction = false;");
                builder.AppendLine("    }");
                builder.AppendLine("}");
                builder.AppendLine("");
                int endIndex = builder.Length;

                return builder.ToString(startIndex, endIndex - startIndex).IndexOf(placeholder);
            }

            // Uses getDate(), which runs from 1 to 31, so days are listed as calendar dates.
            int addDaysOfMonthBlock(ref StringBuilder builder, List<int> daysInMonth)
            {
                const string placeholder = "var DaysInMonthArray = [";

                int startIndex = builder.Length;
                builder.AppendLine("// Check day of the month block");
                builder.AppendLine("if (startAction === true)");
                builder.AppendLine("{");
                builder.AppendLine(string.Format(CultureInfo.InvariantCulture, $"    { placeholder }{ String.Join(",", daysInMonth) }];"));
                builder.AppendLine("    if (!DaysInMonthArray.includes(d.getDate()))");
                builder.AppendLine("    {");
                builder.AppendLine("        startAction = false;");
                builder.AppendLine("    }");
                builder.AppendLine("}");
                builder.AppendLine("");
                int endIndex = builder.Length;

                return builder.ToString(startIndex, endIndex - startIndex).IndexOf(placeholder);
            }

            // Uses getDay(), which counts Sunday as 0 and Saturday as 6.
            int addDayOfWeekBlock(ref StringBuilder builder, List<int> daysInWeek)
            {
                const string placeholder = "var DayOfWeekArray = [";

                int startIndex = builder.Length;
                builder.AppendLine("// Check day of the week block");
                builder.AppendLine("if (startAction === true)");
                builder.AppendLine("{");
                builder.AppendLine(string.Format(CultureInfo.InvariantCulture, $"    { placeholder }{ String.Join(",", daysInWeek) }];"));
                builder.AppendLine("    if (!DayOfWeekArray.includes(d.getDay()))");
                builder.AppendLine("    {");
                builder.AppendLine("        startAction = false;");
                builder.AppendLine("    }");
                builder.AppendLine("}");
                builder.AppendLine("");
                int endIndex = builder.Length;

                return builder.ToString(startIndex, endIndex - startIndex).IndexOf(placeholder);
            }

            // Passes only in the one minute whose minuteOfDay equals triggerMinute; e.g. 480
            // matches 08:00 to 08:00:59.
            int addTriggerMinutesOfDayBlock(ref StringBuilder builder, int triggerMinute)
            {
                const string placeholder = "    if (minuteOfDay != ";

                int startIndex = builder.Length;
                builder.AppendLine("if (startAction === true) {");
                builder.AppendLine(string.Format(CultureInfo.InvariantCulture, $"{ placeholder }{ triggerMinute })"));
                builder.AppendLine("    {");
                builder.AppendLine("        startAction = false;");
                builder.AppendLine("    }");
                builder.AppendLine("}");
                builder.AppendLine("");
                int endIndex = builder.Length;

                return builder.ToString(startIndex, endIndex - startIndex).IndexOf(placeholder);
            }

            // Compares the bounds to choose between a same-day window and one that wraps past
            // midnight. The start minute is included and the end minute excluded.
            void addMinutesOfDayRange(ref StringBuilder builder, int startMinute, int endMinute)
            {
                // E.g. 540 to 660 (9:00 to 11:00): 600 passes, while 539 and 660 clear
                // startAction.
                if (startMinute < endMinute)
                {
                    builder.AppendLine("// Check if time between starttime and endtime, e.g. 9:00 - 11:00");
                    builder.AppendLine("if (startAction === true)");
                    builder.AppendLine("{");
                    builder.AppendLine(string.Format(CultureInfo.InvariantCulture, $"    if ((minuteOfDay < { startMinute }) || (minuteOfDay >= { endMinute }))"));
                    builder.AppendLine("    {");
                    builder.AppendLine("        startAction = false;");
                    builder.AppendLine("    }");
                    builder.AppendLine("}");
                    builder.AppendLine("");
                }
                else
                {
                    // E.g. 1380 to 120 (23:00 to 02:00): 1400 and 30 pass, while 600 clears
                    // startAction. Equal bounds never clear it, since no minute is both below and
                    // at or above the same value.
                    builder.AppendLine("// Check time between start time and end time, e.g. 23:00 - 02:00");
                    builder.AppendLine("if (startAction === true)");
                    builder.AppendLine("{");
                    builder.AppendLine(string.Format(CultureInfo.InvariantCulture, $"    if ((minuteOfDay < { startMinute }) && (minuteOfDay >= { endMinute }))"));
                    builder.AppendLine("    {");
                    builder.AppendLine("        startAction = false;");
                    builder.AppendLine("    }");
                    builder.AppendLine("}");
                    builder.AppendLine("");
                }
            }

            // Used when only a start minute is given; passes from that minute until midnight.
            void addMinuteOfDayStartTime(ref StringBuilder builder, int startMinute)
            {
                builder.AppendLine("// Check if after start time block");
                builder.AppendLine("if (startAction === true)");
                builder.AppendLine("{");
                builder.AppendLine(string.Format(CultureInfo.InvariantCulture, $"    if (minuteOfDay < { startMinute })"));
                builder.AppendLine("    {");
                builder.AppendLine("        startAction = false;");
                builder.AppendLine("    }");
                builder.AppendLine("}");
                builder.AppendLine("");
            }

            // Used when only an end minute is given; passes from midnight until just before that
            // minute.
            void addMinuteOfDayEndTime(ref StringBuilder builder, int endMinute)
            {
                builder.AppendLine("// Check if before end time block");
                builder.AppendLine("if (startAction === true)");
                builder.AppendLine("{");
                builder.AppendLine(string.Format(CultureInfo.InvariantCulture, $"    if (minuteOfDay >= { endMinute })"));
                builder.AppendLine("    {");
                builder.AppendLine("        startAction = false;");
                builder.AppendLine("    }");
                builder.AppendLine("}");
                builder.AppendLine("");
            }

            var builder = new StringBuilder();
            // Starts true, and each following block can only switch it to false.
            builder.AppendLine("var startAction = true;");

            // At least one condition must be present; otherwise the else branch throws.
            if (months is not null ||
                daysInMonth is not null ||
                daysInWeek is not null ||
                InvalidMinutes != triggerMinute ||
                InvalidMinutes != startMinute ||
                InvalidMinutes != endMinute)
            {
                builder.AppendLine("// Get the current date");
                builder.AppendLine("var d = new Date();");
                // Minutes since local midnight; e.g. 09:30 gives 570.
                builder.AppendLine("var minuteOfDay = (d.getHours() * 60) + d.getMinutes();");
                builder.AppendLine("");

                // Blocks are appended in this fixed order. Since all of them must pass, the order
                // changes only the generated text, not the result.
                if (months is not null)
                {
                    addMonthsBlock(ref builder, months);
                }

                if (daysInMonth is not null)
                {
                    addDaysOfMonthBlock(ref builder, daysInMonth);
                }

                if (daysInWeek is not null)
                {
                    addDayOfWeekBlock(ref builder, daysInWeek);
                }

                if (InvalidMinutes != triggerMinute)
                {
                    addTriggerMinutesOfDayBlock(ref builder, triggerMinute);
                }

                // A window needs both bounds, and with only one bound set a one-sided check is
                // used instead.
                if ((InvalidMinutes != startMinute) && (InvalidMinutes != endMinute))
                {
                    addMinutesOfDayRange(ref builder, startMinute, endMinute);
                }
                else if (InvalidMinutes != startMinute)
                {
                    addMinuteOfDayStartTime(ref builder, startMinute);
                }
                else if (InvalidMinutes != endMinute)
                {
                    addMinuteOfDayEndTime(ref builder, endMinute);
                }
            }
            else 
            {
                throw new System.Exception("No valid time stuff, TimerEvaluationNode should not have been created");
            }

            // E.g. dictId 3 gives return { AndDict: 3, EventId: 65535, Value : startAction};
            builder.AppendLine(string.Format(
                CultureInfo.InvariantCulture,
                "return {{ AndDict: {0}, EventId: {1}, Value : startAction}};",
                dictId,
                TimerEventId));

            this.func = builder.ToString();
        }
    }
}
