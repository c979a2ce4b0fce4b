using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.S2SDeviceGenericMqtt.PayloadParser
{
    /// <summary>
    ///     Class for the MQTT Payload Parser
    /// </summary>
    internal class MqttPayloadParser
    {
        private const char PayloadSeperationCharacter = '.';
        private const char PayloadAttributeSeparatorCharacter = ':';
        /// <summary>
        /// Separates the topic from the payload path. For example, topic "room1" with
        /// {"temp":{"value":21.5}} gives key "room1::temp.value", value "21.5" and type Number.
        /// </summary>
        private const string TopicPayloadSeparatorString = "::";

        /// <summary>
        ///     Parses a MQTT Payload and returns a MqttPayloadDescription instance.
        /// </summary>
        /// <param name="topic">The topic of the sample <see cref="string"/></param>
        /// <param name="rawPayloadString">The payload of the MQTT sample <see cref="string"/></param>
        public static MqttPayloadDescription? Parse(string topic, string rawPayloadString)
        {
            MqttPayloadDescription? result = null;

            // A blank payload or topic yields null without trying either parser.
            if (!string.IsNullOrWhiteSpace(rawPayloadString) && !string.IsNullOrWhiteSpace(topic))
            {
                List<MqttPayloadElement>? keyValuePairs = null;

                // First try parsing as JSON
                try
                {
                    #region JSON Parser

                    // Plain text such as "hello", or an XML document, throws a JsonException here
                    // and falls through to XML. A bare JSON scalar such as "42" or "true" parses
                    // without error into an empty list, so XML is not tried and Parse returns
                    // null.
                    Utf8JsonReader reader = new(Encoding.UTF8.GetBytes(rawPayloadString));
                    keyValuePairs = CreateJsonKeyValuePairList(ref reader);

                    #endregion // JSON Parser
                }
                catch (JsonException)
                {
                    // No need to log or throw any exception here as the missing result indicates that the data is not in a usable
                    // layout
                }

                // XML is tried only when JSON threw. Only JsonException and XmlException are
                // caught; any other exception reaches the caller.
                if (keyValuePairs == null)
                {
                    using MemoryStream memoryStream = new(Encoding.UTF8.GetBytes(rawPayloadString));
                    // Whitespace-only nodes between elements are skipped, so indentation creates
                    // no text entries.
                    XmlReaderSettings xmlreadersettings = new()
                    {
                        IgnoreWhitespace = true
                    };
                    using XmlReader xmlReader = XmlReader.Create(memoryStream, xmlreadersettings);
                    try
                    {
                        #region XML Parser

                        keyValuePairs = CreateXMLKeyValuePairList(xmlReader);

                        #endregion // XML Parser
                    }
                    catch (System.Xml.XmlException)
                    {
                        // No need to log or throw any exception here as the missing result indicates that the data is not in a usable
                        // layout
                    }
                }

                // Post Process
                List<Tuple<string, Tuple<string, MqttPayloadValueType>>> values = new();
                Dictionary<MqttPayloadValueType, List<string>> layout = new();

                if (keyValuePairs != null)
                {
                    foreach (MqttPayloadElement keyValuePair in keyValuePairs)
                    {
                        if (keyValuePair.Type == MqttPayloadValueType.Children)
                        {
                            if (keyValuePair.Children != null)
                            {
                                // Top-level children get "topic::key.path". Deeper levels are
                                // already joined by FlattenValueStructure.
                                foreach (Tuple<string, Tuple<string, MqttPayloadValueType>> keyValuePair2 in FlattenValueStructure(keyValuePair.Children))
                                {
                                    values.Add(new Tuple<string, Tuple<string, MqttPayloadValueType>>(
                                           string.Format(
                                               CultureInfo.InvariantCulture,
                                               "{0}{1}{2}{3}{4}",
                                               topic,
                                               TopicPayloadSeparatorString,
                                               keyValuePair.Key,
                                               PayloadSeperationCharacter,
                                               keyValuePair2.Item1),
                                           new Tuple<string, MqttPayloadValueType>(keyValuePair2.Item2.Item1, keyValuePair2.Item2.Item2)));
                                }
                            }
                        }
                        else
                        {
                            // XML results always land here as string entries whose keys already
                            // hold the dotted path.
                            values.Add(
                                new Tuple<string,
                                    Tuple<string, MqttPayloadValueType>>(
                                    string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", topic, TopicPayloadSeparatorString, keyValuePair.Key),
                                    new Tuple<string, MqttPayloadValueType>(keyValuePair.Value, keyValuePair.Type)));
                        }
                    }

                    if (values.Count > 0)
                    {
                        foreach (Tuple<string, Tuple<string, MqttPayloadValueType>> entry in values)
                        {
                            // Groups the full keys by value type, e.g. {Number:
                            // ["room1::temp.value"]}.
                            if (!layout.ContainsKey(entry.Item2.Item2))
                            {
                                layout.Add(entry.Item2.Item2, new List<string>());
                            }
                            layout[entry.Item2.Item2].Add(entry.Item1);
                        }
                    }
                }

                // Layout has entries whenever values does, so a result is returned exactly when at
                // least one value was found.
                if (values.Count > 0 && layout.Count > 0)
                {
                    result = new(values, layout);
                }
            }

            return result;
        }

        /// <summary>
        ///     Flattens a hierarchical list of key-value pairs into a flat list where the keys are concatenated with dots.
        /// </summary>
        /// <param name="elements">
        ///     The hierarchical list of key-value pairs. <see cref="List{T}"/> of <see cref="MqttPayloadElement"/>
        /// </param>
        /// <returns>
        ///     The flattened list of key-value pairs. <see cref="List{T}"/> of <see cref="Tuple{T1, T2}"/> of <see cref="string"/> and <see
        ///     cref="Tuple{T1, T2}"/> of <see cref="string"/> and <see cref="MqttPayloadValueType"/>
        /// </returns>
        private static List<Tuple<string, Tuple<string, MqttPayloadValueType>>> FlattenValueStructure(IReadOnlyCollection<MqttPayloadElement> elements)
        {
            // Each recursion level prefixes its key with a dot. {"a":{"b":{"c":1}}} flattens below
            // "a" to "b.c", which Parse then turns into "room1::a.b.c". A null collection gives an
            // empty list.
            List<Tuple<string,
                Tuple<string, MqttPayloadValueType>>> flattenedElements = new();
            if (elements != null)
            {
                foreach (MqttPayloadElement keyValuePair in elements)
                {
                    if (keyValuePair.Type == MqttPayloadValueType.Children)
                    {
                        if (keyValuePair.Children != null)
                        {
                            foreach (Tuple<string, Tuple<string, MqttPayloadValueType>> e in FlattenValueStructure(keyValuePair.Children))
                            {
                                flattenedElements.Add(new Tuple<string, Tuple<string, MqttPayloadValueType>>(
                                        string.Format(
                                            CultureInfo.InvariantCulture,
                                            "{0}{1}{2}",
                                            keyValuePair.Key,
                                            PayloadSeperationCharacter,
                                            e.Item1),
                                        new Tuple<string, MqttPayloadValueType>(e.Item2.Item1, e.Item2.Item2)));
                            }
                        }
                    }
                    else
                    {
                        flattenedElements.Add(new Tuple<string, Tuple<string, MqttPayloadValueType>>(
                                    keyValuePair.Key,
                                    new Tuple<string, MqttPayloadValueType>(keyValuePair.Value, keyValuePair.Type)));
                    }
                }
            }
            return flattenedElements;
        }

        /// <summary>
        ///     Creates a hierarchical list of key-value pairs from a JSON reader.
        /// </summary>
        /// <param name="reader">The JSON reader.</param>
        /// <returns>The hierarchical list of key-value pairs.</returns>
        private static List<MqttPayloadElement> CreateJsonKeyValuePairList(ref Utf8JsonReader reader)
        {
            #region Internal Data

            List<MqttPayloadElement> result = new();
            string? propertyName = null;
            bool endOfObjectReached = false;

            #endregion // Internal Data

            // Reading stops at the first EndObject not consumed by a nested call, so anything
            // after the top-level object's closing brace is never read. The opening brace arrives
            // with no property name and only starts the loop.
            while (!endOfObjectReached && reader.Read())
            {
                switch (reader.TokenType)
                {
                    // The name stays set until the next property, so every value pairs with the
                    // most recent name.
                    case JsonTokenType.PropertyName: // store the current active property name until we encounter the next value
                        propertyName = reader.GetString();
                        break;
                    case JsonTokenType.StartObject: // start of a new object, add the current property name to the result list and then
                                                    // start a new recursion
                        if (propertyName != null)
                        {
                            // The nested call consumes tokens up to and including the matching
                            // EndObject. Empty objects are dropped.
                            List<MqttPayloadElement> children = CreateJsonKeyValuePairList(ref reader);
                            if (children != null)
                            {
                                if (children.Count > 0)
                                {
                                    result.Add(new MqttPayloadElement(propertyName, children));
                                }
                            }
                        }
                        break;
                    case JsonTokenType.EndObject:
                        endOfObjectReached = true;
                        break;
                    case JsonTokenType.StartArray:
                        // Arrays are read and discarded in full, including any objects inside
                        // them, so array contents never appear in the result.
                        JsonSerializer.Deserialize<object[]>(ref reader);
                        break;
                    case JsonTokenType.String: // Get the property name and value and add them to the result
                        {
                            if (propertyName != null)
                            {
                                string? value = reader.GetString();
                                if (value != null)
                                {
                                    // Duplicate JSON keys are all kept, which gives duplicate
                                    // entries in values and layout.
                                    result.Add(new MqttPayloadElement(propertyName, value, MqttPayloadValueType.String));
                                }
                            }
                        }
                        break;
                    case JsonTokenType.Number:
                        {
                            if (propertyName != null)
                            {
                                // Numbers are normalised through double, e.g. 21.50 becomes
                                // "21.5". Values that TryGetDouble rejects are dropped, and null
                                // tokens have no case, so they are dropped too.
                                if (reader.TryGetDouble(out double value))
                                {
                                    result.Add(new MqttPayloadElement(
                                        propertyName,
                                        value.ToString(CultureInfo.InvariantCulture),
                                        MqttPayloadValueType.Number));
                                }
                            }
                        }
                        break;
                    case JsonTokenType.False:
                    case JsonTokenType.True:
                        {
                            if (propertyName != null)
                            {
                                bool value = reader.GetBoolean();
                                // bool.ToString gives "True" or "False".
                                result.Add(new MqttPayloadElement(propertyName, value.ToString(), MqttPayloadValueType.Boolean));
                            }
                        }
                        break;
                }
            }

            return result;
        }

        /// <summary>
        ///     Creates a flat list of key-value pairs from an XML reader.
        /// </summary>
        /// <param name="reader">The XML reader.</param>
        /// <returns>The flat list of key-value pairs.</returns>
        /// <exception cref="XmlException">Thrown if the XML document is not well-formed.</exception>
        private static List<MqttPayloadElement> CreateXMLKeyValuePairList(XmlReader reader)
        {
            #region Internal Data

            List<MqttPayloadElement> result = new();
            Dictionary<string, string> elements = new();
            List<string> toRemove = new();
            // Names of the open elements, innermost on top. Reversed and joined with '.', they
            // give the path of the current node.
            Stack<string> stack = new();

            #endregion // Internal Data

            while (reader.Read())
            {
                #region Element Parser

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!string.IsNullOrWhiteSpace(reader.Name))
                        {
                            stack.Push(reader.Name);
                            // Captured before moving to the attributes, because afterwards
                            // IsEmptyElement describes the attribute node instead of the element.
                            bool isEmpty = reader.IsEmptyElement;
                            if (reader.HasAttributes)
                            {
                                for (int index = 0; index < reader.AttributeCount; index++)
                                {
                                    reader.MoveToAttribute(index);
                                    if (!string.IsNullOrWhiteSpace(reader.Name) && !string.IsNullOrWhiteSpace(reader.Value))
                                    {
                                        // Attributes follow the element path after ':'. <dev
                                        // id="7"> gives "dev:id", while <dev><temp>21</temp></dev>
                                        // gives "dev.temp".
                                        string hierarchie =
                                            string.Format(
                                                CultureInfo.InvariantCulture,
                                                "{0}{1}{2}",
                                                string.Join(PayloadSeperationCharacter, stack.Reverse().ToArray()),
                                                PayloadAttributeSeparatorCharacter,
                                                reader.Name);
                                        if (!elements.ContainsKey(hierarchie))
                                        {
                                            elements.Add(hierarchie, reader.Value);
                                        }
                                        else
                                        {
                                            // A repeated path is noted here and removed entirely
                                            // later. <a><b>1</b><b>2</b></a> therefore yields no
                                            // "a.b" at all rather than either value.
                                            toRemove.Add(hierarchie);
                                        }
                                    }
                                }
                            }
                            if (isEmpty)
                            {
                                // A self-closing element produces no EndElement node, so it is
                                // popped here.
                                _ = stack.Pop();
                            }
                        }

                        break;
                    case XmlNodeType.Text:
                        // Text outside any element is ignored.
                        if (stack.Count > 0)
                        {
                            if (!string.IsNullOrWhiteSpace(reader.Value))
                            {
                                string hierarchie = string.Join(PayloadSeperationCharacter, stack.Reverse().ToArray());
                                if (!elements.ContainsKey(hierarchie))
                                {
                                    elements.Add(hierarchie, reader.Value);
                                }
                                else
                                {
                                    toRemove.Add(hierarchie);
                                }
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // An end tag that does not close the innermost open element counts as
                        // malformed. The XmlException makes Parse return null.
                        if (stack.Peek() == reader.Name)
                        {
                            _ = stack.Pop();
                        }
                        else
                        {
                            throw new XmlException();
                        }
                        break;
                }

                #endregion // Element Parser
            }

            // Removal runs after reading so that the first occurrence of a repeated path is
            // dropped as well. A path listed more than once is simply removed once.
            foreach (string element in toRemove)
            {
                _ = elements.Remove(element);
            }
            foreach (KeyValuePair<string, string> entry in elements)
            {
                // Every XML value is reported as a string; no number or boolean detection happens
                // here.
                result.Add(new MqttPayloadElement(entry.Key, entry.Value, MqttPayloadValueType.String));
            }

            return result;
        }

        /// <summary>
        ///     Represents an element in the payload of an MQTT sample.
        /// </summary>
        private class MqttPayloadElement
        {
            /// <summary>
            ///     The key. This is the name of the element.
            /// </summary>
            private readonly string m_key;

            /// <summary>
            /// The value of the element.
            /// </summary>
            private readonly string m_value;

            /// <summary>
            ///     The children. This is a reference to the children of the element.
            /// </summary>
            private readonly List<MqttPayloadElement>? m_children;

            /// <summary>
            ///     The type. This is a reference to the type of the element.
            /// </summary>
            private readonly MqttPayloadValueType m_type;

            /// <summary>
            ///     Gets the key. This is the name of the element.
            /// </summary>
            /// <value>
            ///     The key.
            /// </value>
            public string Key
            {
                get
                {
                    return m_key;
                }
            }

            /// <summary>
            ///     Gets the value. This is the value of the element.
            /// </summary>
            /// <value>
            ///     The value.
            /// </value>
            public string Value
            {
                get
                {
                    return m_value;
                }
            }

            /// <summary>
            ///     Gets the children. This is a reference to the children of the element.
            /// </summary>
            /// <value>
            ///     The children.
            /// </value>
            public IReadOnlyCollection<MqttPayloadElement>? Children
            {
                get
                {
                    return m_children;
                }
            }

            /// <summary>
            ///     Gets the type. This is a reference to the type of the element.
            /// </summary>
            /// <value>
            ///     The type.
            /// </value>
            public MqttPayloadValueType Type
            {
                get
                {
                    return m_type;
                }
            }

            /// <summary>
            ///     Initializes a new instance of the <see cref="MqttPayloadElement"/> class.
            /// </summary>
            /// <param name="key">The key. This is the name of the element.</param>
            /// <param name="value">The value. This is the value of the element.</param>
            /// <param name="type">The type. This is the type of the element.</param>
            /// <exception cref="ArgumentNullException"> Thrown if the key is null.</exception>
            /// <exception cref="ArgumentNullException"> Thrown if the value is null.</exception>
            public MqttPayloadElement(string key, string value, MqttPayloadValueType type)
            {
                m_key = key ?? throw new ArgumentNullException(nameof(key));
                m_value = value ?? throw new ArgumentNullException(nameof(value));
                m_type = type;
            }

            /// <summary>
            ///     Initializes a new instance of the <see cref="MqttPayloadElement"/> class.
            /// </summary>
            /// <param name="key">The key. This is the name of the element.</param>
            /// <param name="children">The children. This is the list of children of the element.</param>
            /// <exception cref="ArgumentNullException">Thrown if the key is null.</exception>
            /// <exception cref="ArgumentNullException">Thrown if the children are null.</exception>
            public MqttPayloadElement(string key, List<MqttPayloadElement> children)
            {
                // Children elements carry no value, so callers branch on Type before reading Value
                // or Children.
                m_key = key ?? throw new ArgumentNullException(nameof(key));
                m_children = children ?? throw new ArgumentNullException(nameof(children));
                m_type = MqttPayloadValueType.Children;
            }
        }
    }

    /// <summary>
    ///     Enumerates the different types of values that can be parsed.
    /// </summary>
    internal enum MqttPayloadValueType
    {
        /// <summary>
        /// The shown parser assigns only String, Number, Boolean and Children; it never assigns
        /// Unknown or Array.
        /// </summary>
        Unknown,
        String,
        Boolean,
        Number,
        Array,
        Children
    }
}
