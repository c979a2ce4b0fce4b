using System;
using System.Collections.Generic;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;

/// <summary>
/// A serializable entity used to transfer this kind of data via Json.
/// </summary>
public class JsonTypeDescriptions
{
    /// <summary>
    /// Null until something is assigned, so TypeDescriptions can return null.
    /// </summary>
    private List<TypeDescription> m_typeDescriptions = null;

    /// <summary>
    /// A serializable property of type <see cref="TypeDescription"/>.
    /// This property is json serializable.
    /// </summary>
    public IReadOnlyCollection<TypeDescription> TypeDescriptions
    {
        get { return m_typeDescriptions; }
        // Copies the incoming items into a new list, so later changes to the source collection do
        // not show here; assigning null sets the list to null.
        set { m_typeDescriptions = value == null ? null : new List<TypeDescription>(value); }
    }

    /// <summary>
    /// Object for transsfering type descriptions via Json.
    /// </summary>
    public JsonTypeDescriptions()
    { }

    /// <summary>
    /// Object for transsfering type descriptions via Json.
    /// </summary>
    /// <param name="typeDescriptions">The list of <see cref="TypeDescription"/> whom should be submitted.</param>
    public JsonTypeDescriptions(List<TypeDescription> typeDescriptions) 
    {
        // Keeps the caller's list itself, unlike the property setter, so later changes to that
        // list show through TypeDescriptions.
        m_typeDescriptions = typeDescriptions;
    }
}
