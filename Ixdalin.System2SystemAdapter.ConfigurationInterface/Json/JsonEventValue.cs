using System;
using System.Text.Json.Serialization;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;

/// <summary>
/// A serializable entity used to transfer this kind of data via Json.
/// </summary>
public class JsonEventValue
{
    /// <summary>
    /// Because of WhenWritingNull, a null value drops the Value key from the output entirely.
    /// Consumers therefore see a missing key, not an explicit null.
    /// </summary>
    private string m_value;
    /// <summary>
    /// A serializable Property. Used as value of a rest output.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string Value
    {
        get { return m_value; }
        set { m_value = value; }
    }

    /// <summary>
    /// Object of event value property used to transfer via json.
    /// </summary>
    public JsonEventValue()
    { }

    /// <summary>
    /// Object of event value property used to transfer via json.
    /// </summary>
    /// <param name="value">The <see cref="string"/> whom should be transfered via json.</param>
    public JsonEventValue(string value)
    {
        // Null is accepted here and leads to the key being omitted on serialization.
        m_value = value;
    }
}
