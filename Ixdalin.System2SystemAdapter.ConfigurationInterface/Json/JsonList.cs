using System;
using System.Collections.Generic;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;

/// <summary>
/// A serializable entity used to transfer lists via Json.
/// </summary>
public class JsonList
{
    /// <summary>
    /// A serializable property of type <see cref="List<string>"/>.
    /// This property is json serializable.
    /// </summary>
    public List<string> Values { get; set; }

    /// <summary>
    /// Object over whom lists are transfered via json.
    /// </summary>
    public JsonList()
    { }

    /// <summary>
    /// Object over whom lists are transfered via json.
    /// </summary>
    /// <param name="values">The <see cref="List<string>"/> of strings whom should be transfered via json.</param>
    public JsonList(List<string> values)
    {
        // Keeps the caller's list reference, so later additions appear in the output. A null list
        // is written as a JSON null.
        Values = values;
    }
}
