namespace Ixdalin.CalnoTor.Utilities.Json
{
    #region Using Directives

    using System.Runtime.Serialization;

    #endregion

    /// <summary>
    /// The base entity class.
    /// </summary>
    public abstract class BaseEntity
    {
        #region Private fields

        /// <summary>
        /// Unique identifier
        /// </summary>
        private int? m_id;

        /// <summary>
        /// Name of the entity
        /// </summary>
        private string m_entityName;

        /// <summary>
        /// Identifier or name of the host that blocks the entity
        /// </summary>
        private string m_lockedBy;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseEntity"/> class.
        /// </summary>
        protected BaseEntity()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseEntity"/> class.
        /// </summary>
        /// <param name="id">The unique file identifier.</param>
        /// <param name="entityName">Unique name of the entity.</param>
        protected BaseEntity(int? id, string entityName)
        {
            // Neither value is checked. The id is nullable, so an entity can be built without an
            // identifier.
            m_id = id;
            m_entityName = entityName;
            // A new entity always starts with no blocking host. Only the lockedBy setter changes
            // that.
            m_lockedBy = null;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        /// <value>
        /// The unique identifier.
        /// </value>
        [DataMember]
        public int? id
        {
            get
            {
                return m_id;
            }

            // These setters do no validation. Any value, including null, replaces the stored one.
            set
            {
                m_id = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the entity.
        /// </summary>
        /// <value>
        /// The name of the entity.
        /// </value>
        [DataMember]
        public string entityName
        {
            get
            {
                return m_entityName;
            }

            set
            {
                m_entityName = value;
            }
        }

        /// <summary>
        /// Gets or sets the name or identifier of the host that blocks the entity.
        /// </summary>
        /// <value>
        /// The locked by identifier.
        /// </value>
        [DataMember]
        public string lockedBy
        {
            get
            {
                return m_lockedBy;
            }

            set
            {
                m_lockedBy = value;
            }
        }

        #endregion
    }
}
