using System.Runtime.ExceptionServices;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;

/// <summary>
/// A serializable entity used to transfer this kind of data via Json.
/// Holds the id and a <see cref="name"/> of an entity
/// </summary>
public class EntityWithName
{
    /// <summary>
    /// The <see cref="entityId"/> and a <paramref name="name"/> of an entity.
    /// </summary>
    public EntityWithName()
    { }

    /// <summary>
    /// An entity with <see cref="entityId"/> and a <paramref name="name"/>.
    /// </summary>
    /// <param name="entityId">An unique id of an entity.</param>
    /// <param name="name">A human readable name used as the entity name.</param>
    public EntityWithName(int entityId, string name)
    {
        // Both values are stored as given; nothing checks name for null or empty.
        this.entityId = entityId;
        this.name = name;
    }

    /// <summary>
    /// A serializable property of type <see cref="entityId"/>.
    /// This property is json serializable.
    /// </summary>
    [System.Text.Json.Serialization.JsonInclude]
    public int entityId
    {
        // The private setter keeps the id fixed for callers. JsonInclude still lets
        // System.Text.Json set it after creating the object with the parameterless constructor.
        get; private set;
    }

    /// <summary>
    /// A serializable property of type <see cref="name"/>.
    /// This property is json serializable.
    /// </summary>
    [System.Text.Json.Serialization.JsonInclude]
    public string name
    {
        // When the Json carries no name, this stays null.
        get; private set;
    }
}
