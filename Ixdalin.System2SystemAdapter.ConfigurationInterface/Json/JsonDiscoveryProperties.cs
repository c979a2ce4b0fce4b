using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using System;
using System.Collections.Generic;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;

/// <summary>
/// A serializable entity used to transfer this kind of data via webservice.
/// </summary>
public class JsonDiscoveryProperties
{
    /// <summary>
    /// The JSON key comes from the property name SuggestedName, not from this field. Renaming the
    /// property changes the wire format that clients parse.
    /// </summary>
    private string m_suggestedConfigname;
    /// <summary>
    /// A serializable property of type <see cref="string"/>.
    /// This property is json serializable.
    /// </summary>
    public string SuggestedName
    {
        get { return m_suggestedConfigname; }
        set { m_suggestedConfigname = value; }
    }

    /// <summary>
    /// No empty list is created. A payload without ConnectionProperties leaves this null.
    /// </summary>
    private List<SystemProperty> m_connectionProperties;
    /// <summary>
    /// A serializable property of type <see cref="SystemProperties"/>.
    /// This property is json serializable.
    /// </summary>
    public List<SystemProperty> ConnectionProperties
    {
        get { return m_connectionProperties; }
        set { m_connectionProperties = value; }
    }

    /// <summary>
    /// Object of discovery properties used to transfer via json.
    /// </summary>
    public JsonDiscoveryProperties()
    { }

    /// <summary>
    /// Object of discovery properties used to transfer via json.
    /// </summary>
    /// <param name="suggestedConfigname">The <see cref="string"/> whom should be transfered via json.</param>
    /// <param name="connectionProperties">The <see cref="SystemProperties"/> whom should be transfered via json.</param>
    public JsonDiscoveryProperties(string suggestedConfigname, List<SystemProperty> connectionProperties)
    {
        // Both arguments are stored as given. Null is accepted, and the list is kept by reference
        // rather than copied.
        m_suggestedConfigname = suggestedConfigname;
        m_connectionProperties = connectionProperties;
    }
}
