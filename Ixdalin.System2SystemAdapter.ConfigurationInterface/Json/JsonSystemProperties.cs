using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using System;
using System.Collections.Generic;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;

/// <summary>
/// A serializable entity used to transfer this kind of data via Webservice.
/// </summary>
public class JsonSystemProperties
{
    /// <summary>
    /// Stays null unless assigned. A payload without Properties does not produce an empty list.
    /// </summary>
    private List<SystemProperty> m_properties;

    /// <summary>
    /// A serializable property of type <see cref="List<SystemProperty>"/>.
    /// This property is json serializable.
    /// </summary>
    public List<SystemProperty> Properties
    {
        get { return m_properties; }
        set { m_properties = value; }
    }

    /// <summary>
    /// Object over whom system properties are transfered via json.
    /// </summary>
    public JsonSystemProperties()
    { }

    /// <summary>
    /// Object over whom system properties are transfered via json.
    /// </summary>
    /// <param name="types">The <see cref="List<SystemProperty>"/> whom should be transfered via json.</param>
    public JsonSystemProperties(List<SystemProperty> types)
    {
        // The list is kept by reference, not copied. Null is accepted and serialized as a JSON
        // null.
        m_properties = types;
    }
}
