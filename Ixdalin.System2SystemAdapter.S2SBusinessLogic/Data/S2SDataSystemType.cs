using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using System;
using System.Collections.Generic;

namespace Ixdalin.System2SystemAdapter.S2SBusinessLogic.Data
{
    // IMPORTANT! S2SDataSystemType objects are stored in a data file. When you make changes to the data stored in S2SDataSystemType or its descendants, 
    //  you must consider backwards compatibility with old data stores, i.e. that data written by old versions shall be correctly readable by new versions.

    /// <summary>
    /// Handles the configurable properties of systems. Objects of this class are the objects hat are stored when the systems data is saved via <see cref="S2SBusinessLogic.Data.S2SSystemsDataFile"/>.<br></br>
    /// For designing systems (without PLC connection), this information is sufficient and is used by S2SBusinessLogic with high priority.
    /// at converting <see cref="S2SBusinessLogic.S2SSystem"/> to <see cref="Backloader.Configuration.SystemConfiguration"/> / <see cref="Backloader.Configuration.EventConfiguration"/>.
    /// </summary>
    public class S2SDataSystemType
    {
        #region Members

        /// <summary>
        /// Defaults to false when the parameterless constructor is used.
        /// </summary>
        bool m_canCreate;

        /// <summary>
        /// Dictionary: S2S system name -> TypeDescriptions 
        /// </summary>
        Dictionary<string, List<TypeDescription>> m_triggerDescriptions = new Dictionary<string, List<TypeDescription>>();
        /// <summary>
        /// Dictionary: S2S system name -> TypeDescriptions 
        /// </summary>
        Dictionary<string, List<TypeDescription>> m_actionDescriptions = new Dictionary<string, List<TypeDescription>>();

        /// <summary>
        /// Stays null until AddConnectionDescription runs or a value is assigned through
        /// ConnectionProperties.
        /// </summary>
        List<SystemPropertyDescription> m_connectionProperties;
        /// <summary>
        /// Paired with m_connectionProperties and set together with it in AddConnectionDescription.
        /// </summary>
        PropertyValueDictionary m_connectionPropertyValues;

        /// <summary>
        /// Used for ordering all Data access.
        /// </summary>
        object m_locker = new object();

        #endregion


        #region Constructors, Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="S2SDataSystemType"/> class.
        /// </summary>
        public S2SDataSystemType()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="S2SDataSystemType"/> class.
        /// </summary>
        /// <param name="canCreate">if set to <c>true</c> the S2S system can create objects when the system binding called from a design interface, e.g. the Engineering Tool.</param>
        public S2SDataSystemType(bool canCreate)
        {
            m_canCreate = canCreate;
        }

        /// <summary>
        /// if true, this S2S system can create new objects (events or actions) via the configuration file
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool CanCreate
        {
            get => m_canCreate;
            set => m_canCreate = value;
        }

        /// <summary>
        /// Contains the objects describing the connection properties of the S2S system.
        /// If TypeDescription.ConnectionProperties != null, that is the set of connection properties this system has.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public List<SystemPropertyDescription> ConnectionProperties
        {
            get => m_connectionProperties;
            set => m_connectionProperties = value;
        }

        /// <summary>
        /// Contains the objects describing the set values of the connection properties of the S2S system, i.e. the actual content of the properties
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public PropertyValueDictionary ConnectionPropertyValues
        {
            get => m_connectionPropertyValues;
            set => m_connectionPropertyValues = value;
        }

        /// <summary>
        /// Contains the objects (with TypeKind=="event") describing the type set and other descriptive properties of the events of the S2S system
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Dictionary<string, List<TypeDescription>> TriggerDescriptions
        {
            // The property returns the stored dictionary itself, not a copy, and takes no lock.
            // The setter replaces it entirely. If null is assigned here, later calls to the Get,
            // Set and Delete methods throw NullReferenceException.
            get => m_triggerDescriptions;
            set => m_triggerDescriptions = value;
        }

        /// <summary>
        /// Contains the objects (with TypeKind=="action") describing the type set and other descriptive properties of the actions of the S2S system
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Dictionary<string, List<TypeDescription>> ActionDescriptions
        {
            get => m_actionDescriptions;
            set => m_actionDescriptions = value;
        }

        #endregion


        #region Methods

        /// <summary>
        /// Adds a connection description for an S2S system 
        /// (this information shall be enough for UI configuration and for S2SBusinessLogic writing target configuration files for S2SAdapterBackend).
        /// <br/>Thread safe
        /// </summary>
        /// <param name="properties">The properties neccessary for configuration connections.</param>
        /// <param name="propertyValues">The property values.</param>
        public void AddConnectionDescription(List<SystemPropertyDescription> properties, PropertyValueDictionary propertyValues)
        {
            // The caller's list and dictionary are stored as references, not copied. Passing null
            // clears the stored value. Both fields change under the same lock so the methods never
            // see one updated without the other.
            lock (m_locker)
            {
                m_connectionProperties = properties;
                m_connectionPropertyValues = propertyValues;
            }
        }

        /// <summary>
        /// Returns the action type descriptions for an S2S system
        /// (this information shall be enough for UI configuration and for S2SBusinessLogic writing target configuration files for S2SAdapterBackend).
        /// <br/>Thread safe.</summary>
        /// <param name="systemName">Name of the S2S system.</param>
        /// <returns>Action type descriptions</returns>
        public List<TypeDescription> GetActionDescriptions(string systemName)
        {
            // An unknown system name yields this empty list rather than null.
            List<TypeDescription> systemTypes = new List<TypeDescription>();
            lock (m_locker)
            {
                // Checking the key and reading the value both happen under the lock, so the entry
                // cannot be removed in between. A null systemName makes ContainsKey throw
                // ArgumentNullException.
                if (m_actionDescriptions.ContainsKey(systemName))
                    systemTypes = new List<TypeDescription>(m_actionDescriptions[systemName]);
            }
            // Only the list is copied. Adding to or removing from the returned list leaves the
            // stored one unchanged.
            return systemTypes;
        }

        /// <summary>
        /// Returns the trigger type descriptions for an S2S system
        /// (this information shall be enough for UI configuration and for S2SBusinessLogic writing target configuration files for S2SAdapterBackend).
        /// <br/>Thread safe.</summary>
        /// <param name="systemName">Name of the S2S system.</param>
        /// <returns>Trigger type descriptions</returns>
        public List<TypeDescription> GetTriggerDescriptions(string systemName)
        {
            List<TypeDescription> systemTypes = new List<TypeDescription>();
            lock (m_locker)
            {
                if (m_triggerDescriptions.ContainsKey(systemName))
                    systemTypes = new List<TypeDescription>(m_triggerDescriptions[systemName]);
            }
            return systemTypes;
        }

        /// <summary>
        /// Sets the trigger type descriptions for an S2S system
        /// (this information shall be enough for UI configuration and for S2SBusinessLogic writing target configuration files for S2SAdapterBackend).
        /// <br/>Thread safe.</summary>
        /// <param name="systemName">Name of the S2S system.</param>
        /// <param name="typeDescriptions">The new set of type descriptions.</param>
        public void SetTriggerDescriptions(string systemName, IReadOnlyCollection<TypeDescription> typeDescriptions)
        {
            lock (m_locker)
            {
                // A null argument removes the system's entry, while an empty collection stores an
                // empty list. GetTriggerDescriptions returns an empty list either way, but only
                // the empty list keeps the key in TriggerDescriptions.
                if (typeDescriptions != null)
                {
                    // Any existing entry is overwritten. Copying means later changes to the
                    // caller's collection do not reach the stored data.
                    m_triggerDescriptions[systemName] = new List<TypeDescription>(typeDescriptions);
                }
                else
                {
                    if (m_triggerDescriptions.ContainsKey(systemName))
                        m_triggerDescriptions.Remove(systemName);
                }
            }
        }

        /// <summary>
        /// Sets the action type descriptions for an S2S system
        /// (this information shall be enough for UI configuration and for S2SBusinessLogic writing target configuration files for S2SAdapterBackend).
        /// <br/>Thread safe.</summary>
        /// <param name="systemName">Name of the S2S system.</param>
        /// <param name="typeDescriptions">The new set of type descriptions.</param>
        public void SetActionDescriptions(string systemName, IReadOnlyCollection<TypeDescription> typeDescriptions)
        {
            // Follows the same rules as SetTriggerDescriptions, applied to m_actionDescriptions.
            lock (m_locker)
            {
                if (typeDescriptions != null)
                {
                    m_actionDescriptions[systemName] = new List<TypeDescription>(typeDescriptions);
                }
                else
                {
                    if (m_actionDescriptions.ContainsKey(systemName))
                        m_actionDescriptions.Remove(systemName);
                }
            }
        }


        /// <summary>
        /// Deletes all data for S2S systems system that are configured in the Device app 
        /// (e.g. list of actions, trigger types).
        /// </summary>
        /// <param name="systemName">Name of the S2S system.</param>
        public void DeleteSystemDescriptions(string systemName)
        {
            // Both entries are removed under one lock, so no reader sees one removed and the other
            // still present. CanCreate and the connection properties are not touched.
            lock (m_locker)
            {
                if (m_triggerDescriptions.ContainsKey(systemName)) m_triggerDescriptions.Remove(systemName);
                if (m_actionDescriptions.ContainsKey(systemName)) m_actionDescriptions.Remove(systemName);
            }

        }
        #endregion

    }
}
