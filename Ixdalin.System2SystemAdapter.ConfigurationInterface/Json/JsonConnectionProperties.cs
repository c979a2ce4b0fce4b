using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using System;
using System.Collections.Generic;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;

/// <summary>
/// A serializable entity used to transfer this kind of data via Webservice.
/// </summary>
public class JsonConnectionProperties
{
    /// <summary>
    /// Stays null until assigned, and a JSON payload without ConnectionProperties leaves it null,
    /// so readers must check for null before iterating.
    /// </summary>
    private List<SystemPropertyDescription> m_propertyDescriptions = null;
    /// <summary>
    /// A serializable property of type <see cref="List<SystemPropertyDescription>"/>.
    /// This property is json serializable.
    /// </summary>
    public List<SystemPropertyDescription> ConnectionProperties
    {
        get { return m_propertyDescriptions; }
        set { m_propertyDescriptions = value; }
    }

    /// <summary>
    /// Also null by default. The descriptions and the values are stored independently and are never
    /// checked against each other here.
    /// </summary>
    private PropertyValueDictionary m_propertyValues = null;
    /// <summary>
    /// A serializable property of type <see cref="PropertyValueDictionary"/>.
    /// This property is json serializable.
    /// </summary>
    public PropertyValueDictionary ConnectionPropertyValues
    {
        get { return m_propertyValues; }
        set { m_propertyValues = value; }
    }

    /// <summary>
    /// Object of connection properties used to transfer via json.
    /// </summary>
    public JsonConnectionProperties()
    { }

    /// <summary>
    /// Object of connection properties used to transfer via json.
    /// </summary>
    /// <param name="propertyDescriptions">The properties <see cref="List<SystemPropertyDescription>"/> whom should be transfered via json.</param>
    /// <param name="propertyValues">The property values <see cref="PropertyValueDictionary"/> whom should be transfered via json.</param>
    public JsonConnectionProperties(List<SystemPropertyDescription> propertyDescriptions, PropertyValueDictionary propertyValues)
    {
        // The list is stored by reference, not copied, so later changes made by the caller appear
        // in what gets serialized. Null is accepted for both arguments.
        m_propertyDescriptions = propertyDescriptions;
        m_propertyValues = propertyValues;
    }
}
