using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;

/// <summary>
/// A serializable entity used to transfer this kind of data via Json.
/// </summary>
public class EntityWithTypeDescription
{
    /// <summary>
    /// The <see cref="entityId"/> and a <paramref name="description"/> of an entity.
    /// </summary>
    public EntityWithTypeDescription()
    { }

    /// <summary>
    /// An entity with <see cref="entityId"/> and a <paramref name="description"/>.
    /// </summary>
    /// <param name="entityId">An unique id of an entity.</param>
    /// <param name="description">The detailed description.</param>
    public EntityWithTypeDescription(int entityId, TypeDescription description)
    {
        // The description is stored as passed in, with no check.
        this.entityId = entityId;
        this.description = description;
    }

    /// <summary>
    /// A serializable property of type <see cref="entityId"/>.
    /// This property is json serializable.
    /// </summary>
    [System.Text.Json.Serialization.JsonInclude]
    public int entityId
    {
        // Set only by the constructor, or by System.Text.Json after the parameterless constructor
        // has run; JsonInclude lets it use the private setter.
        get; private set;
    }

    /// <summary>
    /// A serializable property of <see cref="entityId"/> and a description of type <see cref="TypeDescription"/>.
    /// This property is json serializable.
    /// </summary>
    [System.Text.Json.Serialization.JsonInclude]
    public TypeDescription description
    {
        // Keeps its default value when the Json carries no description.
        get; private set;
    }
}
