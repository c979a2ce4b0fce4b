using System;
using System.Collections.Generic;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceGenericMqtt.PayloadParser
{
    /// <summary>
    ///     The MQTT Payload Description Class
    ///     Used for storing the discovered nodes with their types
    /// </summary>
    internal class MqttPayloadDescription
    {
        /// <summary>
        ///     The list of values.
        /// </summary>
        private readonly List<Tuple<string, Tuple<string, MqttPayloadValueType>>> m_values;

        /// <summary>
        ///     The layout of the values
        /// </summary>
        private readonly Dictionary<MqttPayloadValueType, List<string>> m_layout;

        /// <summary>
        ///     Gets the values.
        /// </summary>
        /// <value>
        ///     The values.
        /// </value>
        public List<Tuple<string, Tuple<string, MqttPayloadValueType>>> Values
        {
            get
            {
                // Returns the stored list itself, so callers can change this description's
                // contents.
                return m_values;
            }
        }

        /// <summary>
        ///     Gets the layout.
        /// </summary>
        /// <value>
        ///     The layout.
        /// </value>
        public Dictionary<MqttPayloadValueType, List<string>> Layout
        {
            get
            {
                return m_layout;
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="MqttPayloadDescription" /> class.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="layout">The layout.</param>
        /// <exception cref="ArgumentNullException">
        ///     values
        ///     or
        ///     layout
        /// </exception>
        public MqttPayloadDescription(
            List<Tuple<string, Tuple<string, MqttPayloadValueType>>> values,
            Dictionary<MqttPayloadValueType, List<string>> layout)
        {
            // The arguments are kept by reference, so later changes by the caller show through
            // Values and Layout.
            m_values = values ?? throw new ArgumentNullException(nameof(values));
            m_layout = layout ?? throw new ArgumentNullException(nameof(layout));
        }

        /// <summary>
        ///     Checks if two layouts are equal.
        /// </summary>
        /// <param name="options1">The first layout.</param>
        /// <param name="options2">The second layout.</param>
        public static bool LayoutsEqual(Dictionary<MqttPayloadValueType, List<string>> options1, Dictionary<MqttPayloadValueType, List<string>> options2)
        {
            var result = false;
            // Two null layouts count as equal; one null and one not fall to the else branch and
            // are unequal.
            if (options1 == null && options2 == null)
            {
                result = true;
            }
            else if (options1 != null && options2 != null)
            {
                // Equal counts plus every key of options1 found in options2 means both key sets
                // are the same, so checking one direction is enough.
                if (options1.Count == options2.Count)
                {
                    result = true;

                    foreach (KeyValuePair<MqttPayloadValueType, List<string>> keyValuePair in options1)
                    {
                        if (options2.ContainsKey(keyValuePair.Key))
                        {
                            // The lists under a shared key are compared without regard to order.
                            if (ListsEqual(options1[keyValuePair.Key], options2[keyValuePair.Key]))
                            {
                                continue;
                            }
                            result = false;
                            break;
                        }
                        // A key missing from options2 makes the layouts unequal.
                        result = false;
                        break;
                    }
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        ///     Checks if two Lists are equal.
        /// </summary>
        /// <param name="list1">The list1.</param>
        /// <param name="list2">The list2.</param>
        private static bool ListsEqual(List<string> list1, List<string> list2)
        {
            var result = false;
            if (list1 == null && list2 == null)
            {
                result = true;
            }
            else if (list1 != null && list2 != null)
            {
                // Lists of different length are unequal at once; past this check only membership
                // is tested.
                if (list1.Count == list2.Count)
                {
                    result = true;

                    // Order is ignored and duplicates are not counted: with equal counts,
                    // ["a","a","b"] and ["a","b","b"] compare equal, because each item of list1 is
                    // only looked up in list2.
                    foreach (string item in list1)
                    {
                        if (list2.Contains(item))
                        {
                            continue;
                        }
                        result = false;
                        break;
                    }
                }
            }
            else
            {
                result = false;
            }
            return result;
        }
    }
}
