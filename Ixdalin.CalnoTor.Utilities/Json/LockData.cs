namespace Ixdalin.CalnoTor.Utilities.Json
{
    /// <summary>
    /// Lock data class for deserialization
    /// </summary>
    public class LockData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LockData"/> class.
        /// </summary>
        public LockData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LockData"/> class.
        /// </summary>
        /// <param name="entityId">The entity id.</param>
        /// <param name="connectionId">The connection id.</param>
        public LockData(int entityId, string connectionId)
        {
            // The setters are private, but JsonInclude still lets System.Text.Json fill them after
            // the parameterless constructor runs. If the JSON omits connectionId, it stays null.
            this.entityId = entityId;
            this.connectionId = connectionId;
        }

        /// <summary>
        /// Gets the id of the entity.
        /// </summary>
        [System.Text.Json.Serialization.JsonInclude]
        public int entityId { get; private set; }

        /// <summary>
        /// Gets the id of the connection.
        /// </summary>
        [System.Text.Json.Serialization.JsonInclude]
        public string connectionId { get; private set; }
    }
}
