/*
 * Holds the adapter's whole configuration in memory and keeps it in step with two JSON-backed
 * files and an external rule engine. Initialize must run first. It hooks the rule engine's
 * connection callback and loads the systems-data file, which holds per system type its connection
 * properties plus trigger and action descriptions. It then loads the configuration file of
 * systems, actions and events, which share one integer id counter, upgrades and stamps it, and
 * seeds the built-in DateTimeDevice as system 1. Add, set and delete calls run under one lock,
 * check names and references and rewrite the configuration file; action and event changes and
 * system renames also rebuild rules through CreateEventRule and CreateRule, which join an event's
 * OR-of-AND conditions with the actions whose EventId points at it. A separately locked activity
 * log and a hash-prefixed export and import of the configuration sit beside this.
 */
using Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;
using Ixdalin.System2SystemAdapter.ConfigurationInterface;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;
using Ixdalin.System2SystemAdapter.S2SInterfaces;
using Ixdalin.CalnoTor.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using SystemPropertyDescription = Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties.SystemPropertyDescription;
using Ixdalin.Omneo.Helpers;

namespace Ixdalin.System2SystemAdapter.S2SBusinessLogic.Data
{
    /// <summary>
    /// S2SDataCollection contains all the configuration data for this adapter: 
    ///  - The properties for each system
    ///  - The actions defined
    ///  - The events defined
    /// </summary>
    internal class S2SDataCollection
    {
        #region Constants

        /// <summary>
        /// For system, event and action id's the value 0 is invalid
        /// </summary>
        public const int INVALID_ID = 0;

        /// <summary>
        /// Hash created on the SHA256 algorithm
        /// </summary>
        const int HASHLENGTH = 32;

        /// <summary>
        /// Maximum number of event log entries read from the log entry list
        /// </summary>
        const int MAX_EVENT_LOG_ENTRIES = 1000;

        /// <summary>
        /// Maximum number of event log entries in the log entry list
        /// </summary>
        const int MAX_EVENT_LOG_ENTRIES_FILE = 50000;

        #endregion

        #region Private data

        /// <summary>
        /// The object to lock all access to the rest of the data 
        /// </summary>
        private readonly object m_locker = new object();

        /// <summary>
        /// True if configuration file is from an older version, so we assume all configurations are correct
        /// </summary>
        bool m_bDifferentApplicationVersion;

        /// <summary>
        /// Dictionary with :
        /// 
        /// key    = system type name (human readable)
        /// value   = Auto-generated id and list of connection properties
        /// </summary>
        private Dictionary<string, S2SDataSystemType> m_systemsDriverHandler = new Dictionary<string, S2SDataSystemType>();

        /// <summary>
        /// Maintains the list with system id's that are connected
        /// </summary>
        private readonly HashSet<int> m_connectedSystems = new HashSet<int>();

        /// <summary>
        /// Maintains the list with system id's that have discovered systems
        /// </summary>
        private readonly HashSet<int> m_discoveredSystems = new HashSet<int>();

        /// <summary>
        /// Filename and Full path of the configuration file
        /// </summary>
        private string m_fileName;

        /// <summary>
        /// Filename and Full path of the systems data configuration file
        /// </summary>
        private string m_systemsDataFileName;

        /// <summary>
        /// Instance of the CalnoTor logger
        /// </summary>
        private ILogging m_logger;

        /// <summary>
        /// Manages access to the ruleengine
        /// </summary>
        private IRuleEngine m_ruleEngine;

        /// <summary>
        /// Manages encryption of connection sensitive data
        /// </summary>
        private IKeyWrapper m_keyWrapper;

        /// <summary>
        /// Tracks connection state to the ruleengine
        /// </summary>
        private bool m_bRuleEngineConnected;

        /// <summary>
        /// The systems data configuration file  
        /// </summary>
        private S2SSystemsDataFile m_systemDataFile;

        /// <summary>
        /// The configuration file 
        /// </summary>
        private S2SConfigurationFile m_configFile;

        /// <summary>
        /// Flags that a formerly stored config can be stored
        /// </summary>
        private bool m_bConfigDirty;

        /// <summary>
        /// Last valid connected system id
        /// </summary>
        private static int m_lastId = 100;

        /// <summary>
        /// Key = System type, Value = list of fieldnames that contain ValueType secret
        /// </summary>
        private Dictionary<string, List<string>> m_tmpSecretFields = new Dictionary<string, List<string>>();

        /// <summary>
        /// The log file for system activities
        /// </summary>
        private readonly List<SystemLogEntry> m_activityLog = new List<SystemLogEntry>();

        #endregion

        #region Public data

        /// <summary>
        /// Returns true if the ruleengine is connected
        /// </summary>
        public bool RuleEngineConnected { get { return m_bRuleEngineConnected; } }

        /// <summary>
        /// Event raised when the ruleengine changes from connected to not connected or vica versa
        /// </summary>
        public event EventHandler<RuleEngineConnectionChangedEventArgs> RuleEngineConnectionChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public S2SDataCollection()
        {
            // just to make code analyses stop complaining
        }

        #endregion

        /// <summary>
        /// All function must be thread safe:
        ///  ExecuteAction is called from the mqttclass context
        ///  Most other calls come from the restapi context
        ///  There is also an OnConnection changed, which is called by some other thread
        /// </summary>
        public Dictionary<int, List<SystemProperty>> m_systems = new Dictionary<int, List<SystemProperty>>();
        /// <summary>
        /// Configured actions keyed by id; each value is a flat property list read by name
        /// (ConfiguredActionName, EventId, SystemId, ActionType, EnableAction), with the remaining
        /// properties sent to the target system as payload. After Initialize this is the same
        /// dictionary object as the loaded file's Actions, so changes here are what
        /// SaveConfigFileNoLock writes.
        /// </summary>
        private Dictionary<int, List<SystemProperty>> m_actions = new Dictionary<int, List<SystemProperty>>();
        /// <summary>
        /// Configured events keyed by id; each holds its name properties and the OR-of-AND
        /// condition tree that CreateRule turns into a rule. Ids handed out by GetNextId are larger
        /// than any loaded system, action or event id, so new entities of different kinds do not
        /// share an id.
        /// </summary>
        private Dictionary<int, S2SEventConfiguration> m_events = new Dictionary<int, S2SEventConfiguration>();

        /// <summary>
        /// Loads the configuration file.
        /// </summary>
        /// <exception cref="System.ArgumentException"></exception>
        /// <exception cref="System.Text.Json.JsonException"></exception>
        /// <exception cref="System.UnauthorizedAccessException"></exception>
        /// <exception cref="System.Security.SecurityException"></exception>
        /// <exception cref="System.PlatformNotSupportedException"></exception>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        /// <exception cref="System.ArgumentNullException"/>
        /// <exception cref="System.ObjectDisposedException"/>
        /// <exception cref="System.NotSupportedException"/>
        /// <exception cref="System.ArgumentException"/>
        /// <exception cref="System.IO.OperationCanceledException"></exception>
        /// <exception cref="System.OperationCanceledException"></exception>
        public bool Initialize(ILogging logger, IRuleEngine ruleEngine, IKeyWrapper keyWrapper, string fileName, string systemsDataFileName)
        {
            // Both file names are required, and a whitespace-only name is rejected as well as null
            // or empty; the checks run before any field is assigned, so a rejected call leaves the
            // object untouched.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("Filename should not be null or empty", nameof(fileName));
            }
            else if (string.IsNullOrWhiteSpace(systemsDataFileName))
            {
                throw new ArgumentException("System data filename should not be null or empty", nameof(systemsDataFileName));
            }

            bool bResult = false;
            // All three services are required and kept for the object's lifetime; the logger is
            // used everywhere, the rule engine by every rule update, and the key wrapper by the
            // configuration upgrade.
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            m_ruleEngine = ruleEngine ?? throw new ArgumentNullException(nameof(ruleEngine));
            m_keyWrapper = keyWrapper ?? throw new ArgumentNullException(nameof(keyWrapper));
            // Both names are resolved against S2SEnvironment.DataDirectory; a rooted name replaces
            // the directory, because Path.Combine returns the second path when it is rooted.
            m_fileName = Path.Combine(S2SEnvironment.DataDirectory, fileName);
            m_systemsDataFileName = Path.Combine(S2SEnvironment.DataDirectory, systemsDataFileName);

            m_logger.LogDebug("Loading configuration from \"{0}\"", m_fileName);

            // Everything from subscribing to the rule engine through seeding the DateTimeDevice
            // descriptions runs under m_locker, so other callers wait until the working
            // collections have been swapped in.
            lock (m_locker)
            {
                // The handler is attached before the engine is started, so any connection change
                // raised from here on reaches it. If it arrives before m_configFile is assigned,
                // OnRuleEngineConnectionChanged only records the flag and raises its event,
                // because it skips the rule reset while the configuration is null.
                m_ruleEngine.ConnectionChanged += OnRuleEngineConnectionChanged;

                // A failed engine start skips all file loading; the collections stay the empty
                // dictionaries created with the object and the method returns false.
                bResult = m_ruleEngine.Initialize();
                if (bResult)
                {
                    // When Load gives null, a fresh file object is created, the DateTimeDevice
                    // type is registered with canCreate false, and the file is written at once so
                    // the next start finds it.
                    m_systemDataFile = S2SSystemsDataFile.Load(m_systemsDataFileName);
                    if (m_systemDataFile == null)
                    {
                        m_logger.LogWarning("Failed to load systems data file \"{0}\"", m_systemsDataFileName);
                        m_systemDataFile = new S2SSystemsDataFile();

                        m_systemsDriverHandler.Add("DateTimeDevice", new S2SDataSystemType(false));
                        // SaveSystemsDataConfigFile assigns m_systemsDriverHandler to the file's
                        // Data before storing, so the assignment that follows hands back the same
                        // dictionary in this branch.
                        SaveSystemsDataConfigFile();
                    }

                    // From here the driver table is the file's own Data object;
                    // AddConnectionDescription, RemoveSystemData and the description setters
                    // change it and SaveSystemsDataConfigFile writes it.
                    m_systemsDriverHandler = m_systemDataFile.Data;
                    // The secret-field table must be built before the configuration is loaded,
                    // because the 2-to-3 step in UpgradeConfiguration asks IsSecretField which
                    // connection properties to wrap with the key wrapper.
                    SetSecretFields();
 
                    // A configuration that Load returns as null starts empty and skips the
                    // upgrade. A loaded one is upgraded; an upgrade refusal for a newer file
                    // version turns bResult false, yet the loading below still runs.
                    m_configFile = S2SConfigurationFile.Load(m_fileName);
                    if (m_configFile == null)
                    {
                        m_logger.LogWarning("Failed to load configuration file \"{0}\"", m_fileName);
                        m_configFile = new S2SConfigurationFile();
                    }
                    else
                    {
                        bResult = UpgradeConfiguration(m_configFile);
                    }

                    if (bResult)
                    {
                        // The compound condition reduces to any difference in major, minor or
                        // build; the revision part is not compared. Example: assembly 4.2.7
                        // against a file stamped 4.2.6 matches only the third clause and sets both
                        // flags. The dirty flag makes SaveConfigFile below rewrite the file with
                        // the current version.
                        FileVersionInfo fv = Assembly.GetExecutingAssembly().GetFileVersion();
                        if (( fv.FileMajorPart != m_configFile.ApplicationVersionMajor) ||
                             (( fv.FileMajorPart == m_configFile.ApplicationVersionMajor) && (fv.FileMinorPart != m_configFile.ApplicationVersionMinor)) ||
                             (( fv.FileMajorPart == m_configFile.ApplicationVersionMajor) && (fv.FileMinorPart == m_configFile.ApplicationVersionMinor) && (fv.FileBuildPart != m_configFile.ApplicationVersionBuild)))
                        {
                            m_bDifferentApplicationVersion = true;
                            m_bConfigDirty = true;
                        }
                    }

                    // System id 1 is reserved for the built-in DateTimeDevice and is added when
                    // absent, so conditions naming SystemId 1 pass CheckEventConditions.
                    // SetSystemDefinition and DeleteSystemDefinition accept only ids above 100, so
                    // this entry cannot be changed or removed through them.
                    if (!m_configFile.Systems.ContainsKey(1))
                    {
                        m_configFile.Systems.Add(1, new List<SystemProperty> { new SystemProperty("SystemType", "DateTimeDevice"), new SystemProperty("ConfiguredSystemName", "DateTimeDevice") });
                    }

                    // The working dictionaries alias the loaded file's dictionaries;
                    // SaveConfigFileNoLock assigns them back before each store, so memory and file
                    // object stay the same objects.
                    m_systems = m_configFile.Systems;
                    m_actions = m_configFile.Actions;
                    m_events = m_configFile.Events;

                    // m_lastId is raised to the largest id among systems, actions and events, so
                    // GetNextId does not hand out an id already loaded. Example: systems {1, 101,
                    // 105}, actions {103} and events {110} leave m_lastId at 110, and the next id
                    // is 111. The start value of 100 keeps new ids above 100 even for an empty
                    // file.
                    foreach (int id in m_systems.Keys)
                    {
                        if (id > m_lastId)
                        {
                            m_lastId = id;
                        }
                    }
                    foreach (int id in m_actions.Keys)
                    {
                        if (id > m_lastId)
                        {
                            m_lastId = id;
                        }
                    }
                    foreach (int id in m_events.Keys)
                    {
                        if (id > m_lastId)
                        {
                            m_lastId = id;
                        }
                    }

                    // Writes only when the upgrade or the version check above set m_bConfigDirty;
                    // otherwise the file on disk is left as it was.
                    SaveConfigFile();

                    // Build DateTimeDevice event descriptions
                    string systemType = "DateTimeDevice";
                    string systemName = "DateTimeDevice";
                    // These four trigger types are what GetEventTypes returns for system 1. Their
                    // names match DateTimeEventTypes, so CreateRule can map a condition's
                    // EventType back with Enum.TryParse. Each lists EventName, EventValue and
                    // RelationalOperator, naming a value list in the dictionary that follows, and
                    // EventName offers only ONEVALUE.
                    List<TypeDescription> typeDescriptions = new List<TypeDescription>();
                    // EventTime is the only one of the four with a free value (ValueTime) and
                    // three operators; CreateRule maps Equal to a one-minute window, LessThan to a
                    // start time and GreaterThanOrEqual to an end time. The extra false and
                    // empty-string arguments on its operator description are passed as they stand.
                    typeDescriptions.Add(new TypeDescription("EventTime", true, new List<SystemPropertyDescription> { 
                            new SystemPropertyDescription("EventName", false, "SimpleList", SystemPropertyDescription.SystemPropertyList.One),
                            new SystemPropertyDescription("EventValue", false, SystemPropertyDescription.ValueTypeEnum.ValueTime, SystemPropertyDescription.SystemPropertyList.None),
                            new SystemPropertyDescription("RelationalOperator", false, "OperatorList", SystemPropertyDescription.SystemPropertyList.One, false, ""),
                        },
                        new PropertyValueDictionary() {
                            { "SimpleList", new List<string> { "ONEVALUE" } },
                            { "OperatorList", new List<string> { nameof(RelationalOperator.Equal), nameof(RelationalOperator.GreaterThanOrEqual), nameof(RelationalOperator.LessThan) } }
                        }));
                    // The weekday choices are the names of the private DayOfTheWeek enum, which
                    // starts at Sunday = 0; CreateRule parses the chosen names back with
                    // Enum.Parse. OneOrMore lets one condition hold several days, for example
                    // Monday and Friday.
                    typeDescriptions.Add(new TypeDescription("EventDayOfWeek", true, new List<SystemPropertyDescription> {
                            new SystemPropertyDescription("EventName", false, "SimpleList", SystemPropertyDescription.SystemPropertyList.One),
                            new SystemPropertyDescription("EventValue", false, "Daysofweeklist", SystemPropertyDescription.SystemPropertyList.OneOrMore),
                            new SystemPropertyDescription("RelationalOperator", false, "OperatorList", SystemPropertyDescription.SystemPropertyList.One),
                    },
                        new PropertyValueDictionary() {
                                {"SimpleList", new List<string>() {"ONEVALUE",}},
                                {"Daysofweeklist", Enum.GetNames(typeof(DayOfTheWeek))},
                                { "OperatorList", new List<string> { nameof(RelationalOperator.Equal) } }
                    }));
                    // Day numbers 1 to 31 are formatted with the invariant culture so CreateRule's
                    // invariant int.Parse reads them back; the list does not depend on the length
                    // of any month.
                    typeDescriptions.Add(new TypeDescription("EventDayOfMonth", true, new List<SystemPropertyDescription> {
                            new SystemPropertyDescription("EventName", false, "SimpleList", SystemPropertyDescription.SystemPropertyList.One),
                            new SystemPropertyDescription("EventValue", false, "DayList", SystemPropertyDescription.SystemPropertyList.OneOrMore),
                            new SystemPropertyDescription("RelationalOperator", false, "OperatorList", SystemPropertyDescription.SystemPropertyList.One),
                        },
                        new PropertyValueDictionary() {
                                { "SimpleList", new List<string>() { "ONEVALUE" } },
                                { "DayList", Enumerable.Range(1,31).Select(i => i.ToString(CultureInfo.InvariantCulture)).ToList() },
                                { "OperatorList", new List<string> { nameof(RelationalOperator.Equal) } }
                        }));
                    // Month choices come from the Month enum, which starts at January = 0, so a
                    // stored March becomes 2 in the rule's Months list.
                    typeDescriptions.Add(new TypeDescription("EventMonth", true, new List<SystemPropertyDescription> {
                            new SystemPropertyDescription("EventName", false, "SimpleList", SystemPropertyDescription.SystemPropertyList.One),
                            new SystemPropertyDescription("EventValue", false, "MonthList", SystemPropertyDescription.SystemPropertyList.OneOrMore),
                            new SystemPropertyDescription("RelationalOperator", false, "OperatorList", SystemPropertyDescription.SystemPropertyList.One),
                        },
                        new PropertyValueDictionary() {
                                {"SimpleList", new List<string>() {"ONEVALUE",}},
                                { "MonthList", Enum.GetNames(typeof(Month)) },
                                { "OperatorList", new List<string> { nameof(RelationalOperator.Equal) } }
                        }));
                    // Registers the descriptions under type and name DateTimeDevice, the same pair
                    // stored in system 1, creating the type entry if needed and rewriting the
                    // systems-data file on every start.
                    SetTriggerDescriptions(systemType, systemName, typeDescriptions);
                }
                else
                {
                    m_logger.LogError("Failed to initialize the ruleengine");
                }
            }

            return bResult;
        }

        /// <summary>
        /// If a ruleengine was connected, it will be closed now
        /// </summary>
        public void Shutdown()
        {
            // Unsubscribing before shutting the engine down means a connection change raised
            // during the shutdown no longer reaches this object; m_ruleEngine is then null, which
            // OnRuleEngineConnectionChanged checks before resetting rules.
            if (m_ruleEngine != null)
            {
                m_ruleEngine.ConnectionChanged -= OnRuleEngineConnectionChanged;
                m_ruleEngine.Shutdown();
                m_ruleEngine = null;
            }
            // Pending changes are written by the unlocked save, which does nothing unless
            // m_bConfigDirty is set; the file object is then dropped and the driver table emptied,
            // so GetSystemTypes returns nothing afterwards.
            SaveConfigFileNoLock();
            m_configFile = null;
            m_systemsDriverHandler.Clear();
        }

        /// <summary>
        /// Add diagnostics information to the archive
        /// 
        /// </summary>
        /// <param name="archive"></param>
        public void AddDiagnosticsInfo(ZipArchive archive)
        {
            // A null archive adds nothing. The configuration is read fresh from disk rather than
            // taken from memory, so the archive shows what was last saved, and the properties
            // removed below are removed from that copy only, never from the live data.
            if (archive != null)
            {
                S2SConfigurationFile configurationFile = S2SConfigurationFile.Load(m_fileName);
                ZipArchiveEntry configArchiveEntry = archive.CreateEntry($"application/{S2SSettings.ConfigurationFileName}", CompressionLevel.SmallestSize);
                // For each configured system, the properties its type declares as
                // ValueEncodedString, the same rule SetSecretFields uses, are removed by name
                // before the copy is serialized into the archive entry.
                foreach (var system in configurationFile.Systems)
                {
                    SystemProperty systemTypeProperty = SystemProperty.GetProperty(system.Value, "SystemType");
                    if (systemTypeProperty != null)
                    {
                        if (m_systemsDriverHandler.ContainsKey(systemTypeProperty.Value))
                        {
                            S2SDataSystemType systemType = m_systemsDriverHandler[systemTypeProperty.Value];
                            if (systemType != null && systemType.ConnectionProperties != null)
                            {
                                var encryptedProps = systemType.ConnectionProperties.Where(spd => spd.ValueType == SystemPropertyDescription.ValueTypeEnum.ValueEncodedString)
                                    .Select(spd => spd.Name)
                                    .ToHashSet();

                                system.Value.RemoveAll(sp => encryptedProps.Contains(sp.Name));
                            }
                        }
                    }
                }


                // The entry stream is disposed before the next entry is created, since a
                // ZipArchive in create mode writes one entry at a time.
                using (Stream entryStream = configArchiveEntry.Open())
                {
                    configurationFile.SerializeConfiguration(entryStream);
                }

                // The systems-data file is copied into the archive as it is on disk, next to the
                // filtered configuration, both under the application folder of the archive.
                archive.CreateEntryFromFile(m_systemsDataFileName, $"application/{S2SSettings.SystemDataFileName}", CompressionLevel.SmallestSize);
            }
        }

        /// <summary>
        /// True if the current loaded configuration file originates from another application version
        /// </summary>
        public bool DifferentApplicationVersion { get { return m_bDifferentApplicationVersion;} }

        /// <summary>
        /// Generate a new connected system id
        /// </summary>
        /// <returns></returns>
        public static int GetNextId()
        {
            // Pre-increment returns the new value, so with m_lastId at 110 the call returns 111.
            // The counter is static and shared by systems, actions and events; the callers in this
            // class call it while holding m_locker.
            return ++m_lastId;
        }

        /// <summary>
        /// Find the connected system based on type and name
        /// </summary>
        /// <param name="systemType"></param>
        /// <param name="systemName"></param>
        /// <returns></returns>
        public int FindSystemId(string systemType, string systemName)
        {
            // INVALID_ID (0) comes back when nothing matches. Entries without a non-empty
            // SystemType or ConfiguredSystemName are skipped; matching is exact and
            // case-sensitive, and the first hit in dictionary order wins.
            int foundId = INVALID_ID;

            lock (m_locker)
            {
                foreach (var item in m_systems)
                {
                    SystemProperty systemTypeProperty = SystemProperty.GetProperty(item.Value, "SystemType");
                    SystemProperty nameProperty = SystemProperty.GetProperty(item.Value, "ConfiguredSystemName");

                    if ((systemTypeProperty != null && string.IsNullOrEmpty(systemTypeProperty.Value) == false) && (nameProperty != null && string.IsNullOrEmpty(nameProperty.Value) == false))
                    {
                        if (systemTypeProperty.Value == systemType && nameProperty.Value == systemName)
                        {
                            foundId = item.Key;
                            break;
                        }

                    }
                }
            }
            return foundId;
        }

        /// <summary>
        /// Return the description of each system type that this adapter can manage
        /// </summary>
        /// <returns></returns>
        public IList<TypeDescription> GetSystemTypes()
        {
            // A new TypeDescription is built per driver type under the lock, so the caller gets a
            // list it can enumerate without holding m_locker.
            List<TypeDescription> l = new List<TypeDescription>();

            lock (m_locker)
            {
                foreach (var item in m_systemsDriverHandler)
                {
                    l.Add(new TypeDescription(item.Key, item.Value.CanCreate, item.Value.ConnectionProperties, item.Value.ConnectionPropertyValues));
                }
            }

            return l;
        }

        /// <summary>
        /// Find the configured system with the given discovered system id
        /// </summary>
        /// <param name="discoveryId"></param>
        /// <returns>The system definition, or null if not found</returns>
        public SystemDefinition GetDiscoveredSystemById(string discoveryId)
        {
            // The search matches the DiscoveredSystemId property by exact, case-sensitive text;
            // the definition is then built by GetSystemDefinition, which takes the lock again, and
            // null comes back when no system matches.
            int foundId = INVALID_ID;

            lock (m_locker)
            {
                foreach (var item in m_systems)
                {
                    SystemProperty discoveredIdProperty = SystemProperty.GetProperty(item.Value, "DiscoveredSystemId");

                    if (discoveredIdProperty != null && discoveredIdProperty.Value == discoveryId)
                    {
                        foundId = item.Key;
                        break;
                    }
                }
            }

            SystemDefinition definition = null;
            if (foundId != INVALID_ID)
            {
                definition = GetSystemDefinition(foundId);
            }

            return definition;
        }

        /// <summary>
        /// Add a connectiondescription to the list of systems that this adapter can manage.
        /// </summary>
        /// <param name="systemType"></param>
        /// <param name="canCreate"></param>
        /// <param name="connectionProperties"></param>
        /// <param name="connectionPropertyValues"></param>
        public void AddConnectionDescription(string systemType, bool canCreate, List<SystemPropertyDescription> connectionProperties, PropertyValueDictionary connectionPropertyValues)
        {
            lock (m_locker)
            {
                // An existing type keeps its canCreate value; only a new entry takes the argument.
                // After the description is handed to the type, the systems-data file is rewritten
                // and the secret-field table rebuilt, since new connection properties may be
                // ValueEncodedString.
                if (m_systemsDriverHandler.ContainsKey(systemType) == false)
                {
                    m_systemsDriverHandler.Add(systemType, new S2SDataSystemType(canCreate));
                }

                m_systemsDriverHandler[systemType].AddConnectionDescription(connectionProperties, connectionPropertyValues);
                SaveSystemsDataConfigFile();
                SetSecretFields();
            }
        }

        /// <summary>
        /// Return the list of system definition id's in the system configurations list
        /// </summary>
        /// <returns></returns>
        public IList<int> GetSystemDefinitions()
        {
            // The keys are copied under the lock, so the caller can enumerate them while other
            // threads change m_systems; the reserved id 1 is part of the list.
            List<int> l = new List<int>();
            lock (m_locker)
            {
                l = new List<int>(m_systems.Keys);
            }
            return l;
        }

        /// <summary>
        /// Gets a configured system based on the given id
        /// </summary>
        /// <param name="systemId"></param>
        /// <returns></returns>
        public SystemDefinition GetSystemDefinition(int systemId)
        {
            SystemDefinition definition = null;

            lock (m_locker)
            {
                // An unknown id gives null.
                if (m_systems.ContainsKey(systemId))
                {
                    string name = null;
                    string systemtype = null;
                    string discoveredId = null;
                    // Connect defaults to true when the property is missing or its text is not a
                    // valid boolean, matching the true default used with GetPropertyBool in the
                    // name lookups below.
                    bool connect = true;

                    List<SystemProperty> l = new List<SystemProperty>();
                    // Known keys become named fields of the definition and every other property
                    // goes into Values, which is the shape SetSystemDefinition and
                    // AddSystemDefinition expect back, so a read-modify-write does not duplicate
                    // those keys.
                    foreach (SystemProperty p in m_systems[systemId])
                    {
                        switch (p.Name)
                        {
                            case "ConfiguredSystemName":
                                name = p.Value;
                                break;

                            case "SystemType":
                                systemtype = p.Value;
                                break;

                            case "DiscoveredSystemId":
                                discoveredId = p.Value;
                                break;

                            case "Connect":
                                if (bool.TryParse(p.Value, out bool c))
                                {
                                    connect = c;
                                }
                                break;

                            case "Connected":
                            case "StillDiscovered":
                                // these values are set "on the fly". They are not stored in the configuration
                                break;

                            default:
                                l.Add(p);
                                break;
                        }
                    }

                    // Discovered and connected state come from the in-memory sets filled by
                    // SetDiscoveredState and SetConnectionState, not from stored properties, so a
                    // new instance starts with both false for every system.
                    definition = new SystemDefinition(systemId, name, systemtype, discoveredId, m_discoveredSystems.Contains(systemId), connect, m_connectedSystems.Contains(systemId), l);
                }
            }

            return definition;
        }

        /// <summary>
        /// Creates a dictionary, that contains for each type of system all the names
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<string>> GetSystemDefinitionNames()
        {
            Dictionary<string, List<string>> r = new Dictionary<string, List<string>>();

            lock (m_locker)
            {
                foreach (List<SystemProperty> l in m_systems.Values)
                {
                    string systemType = SystemProperty.GetPropertyString(l, "SystemType", string.Empty);   
                    string configuredSystemName = SystemProperty.GetPropertyString(l, "ConfiguredSystemName", string.Empty);
                    bool connect = SystemProperty.GetPropertyBool(l, "Connect", true);

                    // A system is listed only with a non-blank type and name, Connect not false,
                    // and a type other than the built-in DateTimeDevice. Example: (Lamp, A),
                    // (Lamp, B with Connect false) and (Sensor, C) give { Lamp: [A], Sensor: [C]
                    // }.
                    if ((!string.IsNullOrWhiteSpace(systemType) && !string.IsNullOrWhiteSpace(configuredSystemName)) && 
                        connect == true && systemType != "DateTimeDevice")
                    {
                        if (!r.ContainsKey(systemType))
                        {
                            r.Add(systemType, new List<string>());
                        }

                        r[systemType].Add(configuredSystemName);
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Find all keys with the given system type
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        public List<string> GetSystemDefinitionNames(string typeName)
        {
            // Unlike the parameterless overload, DateTimeDevice is not excluded here, so asking
            // for that type name returns system 1's name.
            if (typeName == null)
            {
                throw new ArgumentNullException(nameof(typeName));
            }

            List<string> names = new List<string>();
            lock (m_locker)
            {
                foreach (List<SystemProperty> l in m_systems.Values)
                {
                    string systemType = SystemProperty.GetPropertyString(l, "SystemType", string.Empty);
                    string configuredSystemName = SystemProperty.GetPropertyString(l, "ConfiguredSystemName", string.Empty);
                    bool connect = SystemProperty.GetPropertyBool(l, "Connect", true);

                    if (string.IsNullOrWhiteSpace(systemType) == false && string.IsNullOrWhiteSpace(configuredSystemName) == false && connect == true && systemType == typeName)
                    {
                        names.Add(configuredSystemName);
                    }
                }
            }

            return names;
        }

        /// <summary>
        /// Find all keys with the given system type
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        public List<int> GetSystemDefinitionIds(string typeName)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException(nameof(typeName));
            }

            List<int> ids = new List<int>();
            lock (m_locker)
            {
                foreach (var item in m_systems)
                {
                    string systemType = SystemProperty.GetPropertyString(item.Value, "SystemType", string.Empty);
                    bool connect = SystemProperty.GetPropertyBool(item.Value, "Connect", true);

                    // Only type and Connect are checked, so a system without a configured name is
                    // still returned; the ids are sorted ascending after the lock is released.
                    if (string.IsNullOrWhiteSpace(systemType) == false && connect == true && systemType == typeName)
                    {
                        ids.Add(item.Key);
                    }
                }
            }
            ids.Sort();
            return ids;
        }

        /// <summary>
        /// Update the configured values with the values in a systemDefinition
        /// </summary>
        /// <param name="systemId"></param>
        /// <param name="definition"></param>
        /// <returns></returns>
        public ConfigurationResult SetSystemDefinition(int systemId, SystemDefinition definition)
        {
            ConfigurationResult result = ConfigurationResult.UnknownEntity;

            lock (m_locker)
            {
                // Ids of 100 and below, which includes the reserved DateTimeDevice id 1, are
                // treated as unknown and give UnknownEntity.
                if (systemId>100 && m_systems.ContainsKey(systemId))
                {
                    // While the rule engine is disconnected the call returns the
                    // engine-not-available result before validating anything, because a rename has
                    // to rebuild rules on the engine.
                    if (m_bRuleEngineConnected)
                    {
                        result = ConfigurationResult.Ok;

                        // oldname is filled during the duplicate scan from this system's own
                        // entry; it stays empty when the system had no name, so any new name then
                        // counts as a rename.
                        string oldname = string.Empty;

                        // 
                        // Check for name change
                        //
                        if (definition.entityName != null)
                        {
                            // A null name gives IncompletePropertyValueList and a blank or
                            // invalid-character name InvalidCharactersInName; the duplicate check
                            // compares exactly against every other system's ConfiguredSystemName
                            // and stops at the first clash.
                            if (IsNameValid(definition.entityName))
                            {
                                // Check if name is in use by another system
                                foreach (var item in m_systems)
                                {
                                    SystemProperty nameProperty = SystemProperty.GetProperty(item.Value, "ConfiguredSystemName");

                                    if (nameProperty != null)
                                    {
                                        if (item.Key != systemId)
                                        {
                                            if (nameProperty.Value == definition.entityName)
                                            {
                                                m_logger.LogWarning("Cannot change name of systemId {0} to '{1}', because it exists on systemId {2}", systemId, definition.entityName, item.Key);
                                                result = ConfigurationResult.DuplicateName;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            oldname = nameProperty.Value;
                                        }

                                    }
                                }
                            }
                            else
                            {
                                result = ConfigurationResult.InvalidCharactersInName;
                            }
                        }
                        else
                        {
                            result = ConfigurationResult.IncompletePropertyValueList;
                        }

                        if (result == ConfigurationResult.Ok)
                        {
                            // 
                            // Change the values
                            // 
                            m_systems[systemId] = new List<SystemProperty> { new SystemProperty("Connect", definition.Connect.ToString()) };

                            // The stored list is replaced, not patched: Connect first, then name,
                            // type and discovered id when non-blank, then the free values. A
                            // property the definition does not carry, for example one left out of
                            // Values, is gone afterwards.
                            if (string.IsNullOrWhiteSpace(definition.entityName) == false)
                            {
                                m_systems[systemId].Add(new SystemProperty("ConfiguredSystemName", definition.entityName));
                            }

                            if (string.IsNullOrWhiteSpace(definition.SystemTypeName) == false)
                            {
                                m_systems[systemId].Add(new SystemProperty("SystemType", definition.SystemTypeName));
                            }

                            if (string.IsNullOrWhiteSpace(definition.DiscoveredSystemId) == false)
                            {
                                m_systems[systemId].Add(new SystemProperty("DiscoveredSystemId", definition.DiscoveredSystemId, true));
                            }

                            if (definition.Values != null)
                            {
                                m_systems[systemId].AddRange(definition.Values);
                            }

                            // 
                            // Update events and actions that depend on this systemId
                            // 
                            if (oldname != definition.entityName)
                            {
                                // Rule topics embed the system's type and name, so after a rename
                                // the rules referring to this system are rebuilt. Events are
                                // collected when an AND condition names this SystemId; actions
                                // targeting this system add the event they belong to.
                                List<int> changedEventIds = new List<int>();

                                // Find all events that reference this systemId, and build the change list
                                foreach (var ev in m_events.Values)
                                {
                                    foreach (OrCondition oc in ev.Conditions)
                                    {
                                        foreach (SystemCondition sc in oc.AndConditions)
                                        {
                                            // A missing or unparsable SystemId reads as 0, which
                                            // cannot equal this systemId because it is above 100.
                                            if (SystemProperty.GetPropertyInt(sc.Conditions, "SystemId", 0) == systemId)
                                            {
                                                changedEventIds.Add(ev.Id);
                                                break;
                                            }
                                        }
                                    }
                                }

                                // Find all actions that reference this systemId, and build the change list
                                foreach (List<SystemProperty> l in m_actions.Values)
                                {
                                    if (SystemProperty.GetPropertyInt(l, "SystemId", 0) == systemId)
                                    {
                                        // Actions without an EventId, or with 0, are skipped
                                        // because no event rule belongs to them; the Contains
                                        // check keeps one entry per event from this loop.
                                        int val = SystemProperty.GetPropertyInt(l, "EventId", 0);
                                        if (val != INVALID_ID)
                                        {
                                            if (!changedEventIds.Contains(val))
                                            {
                                                changedEventIds.Add(val);
                                            }
                                        }
                                    }
                                }

                                List<S2SRule> l1 = new List<S2SRule>();

                                m_logger.LogDebug(
                                    "SetConnectionValues name change. Update following events on ruleengine: [{0}]",
                                    string.Join(",",changedEventIds));

                                // An id with no stored event is logged and skipped; an event whose
                                // rebuild gives null, because it has no actions or an invalid one,
                                // is left out of the batch.
                                foreach (int id in changedEventIds)
                                {
                                    if (m_events.ContainsKey(id))
                                    {
                                        S2SRule r = CreateEventRule(m_events[id], m_actions, m_systems);
                                        if (r != null)
                                        {
                                            l1.Add(r);
                                        }
                                    }
                                    else
                                    {
                                        m_logger.LogWarning("m_events does not have a key with id={0}", id);
                                    }
                                }

                                // All rebuilt rules go to the engine in one UpdateRules call; a
                                // false result is only logged and the configuration change is
                                // still saved.
                                if (!m_ruleEngine.UpdateRules(l1))
                                {
                                    m_logger.LogWarning("S2SDataCollection.SetConnectionValues UpdateRules returned false");
                                }
                            }

                            // The rename branch does not change result, so the change is always
                            // marked dirty and saved once the name checks passed.
                            if (result == ConfigurationResult.Ok)
                            {
                                m_bConfigDirty = true;
                                SaveConfigFile();
                            }

                        }
                    }
                    else
                    {
                        result = ConfigurationResult.SubSystemNodeRedNotAvailable;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a new system config entry
        /// </summary>
        /// <param name="definition"></param>
        /// <param name="discovered"></param>
        /// <param name="systemId"></param>
        /// <returns></returns>
        public ConfigurationResult AddSystemDefinition(SystemDefinition definition, bool discovered, out int systemId)
        {
            // A null definition returns UnknownEntity with systemId 0. Adding a system does not
            // require the rule engine connection, unlike the set path, and no rule is rebuilt
            // here.
            ConfigurationResult result = ConfigurationResult.UnknownEntity;
            systemId = INVALID_ID;

            if (definition !=null)
            {
                lock (m_locker)
                {
                    result = ConfigurationResult.Ok;

                    //
                    // Check if name is valid and not already used by another system
                    //
                    if (definition.entityName != null)
                    {
                        // The name rules match SetSystemDefinition, except that every existing
                        // system is compared, since the new system has no entry yet.
                        if (IsNameValid(definition.entityName))
                        {
                            // Check if name is in use by another system
                            foreach (var item in m_systems)
                            {
                                SystemProperty nameProperty = SystemProperty.GetProperty(item.Value, "ConfiguredSystemName");

                                if (nameProperty != null && nameProperty.Value == definition.entityName)
                                {
                                    result = ConfigurationResult.DuplicateName;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            result = ConfigurationResult.InvalidCharactersInName;
                        }
                    }
                    else
                    {
                        result = ConfigurationResult.IncompletePropertyValueList;
                    }

                    if (result == ConfigurationResult.Ok)
                    {
                        // The id is taken only after validation passed, so a rejected add does not
                        // advance the counter.
                        systemId = GetNextId();

                        // The property order matches SetSystemDefinition, so GetSystemDefinition
                        // reads both back the same way.
                        List<SystemProperty> l = new List<SystemProperty> { new SystemProperty("Connect", definition.Connect.ToString()) };

                        if (string.IsNullOrWhiteSpace(definition.entityName) == false)
                        {
                            l.Add(new SystemProperty("ConfiguredSystemName", definition.entityName));
                        }

                        if (string.IsNullOrWhiteSpace(definition.SystemTypeName) == false)
                        {
                            l.Add(new SystemProperty("SystemType", definition.SystemTypeName));
                        }

                        if (string.IsNullOrWhiteSpace(definition.DiscoveredSystemId) == false)
                        {
                            l.Add(new SystemProperty("DiscoveredSystemId", definition.DiscoveredSystemId, true));
                        }

                        if (definition.Values != null)
                        {
                            l.AddRange(definition.Values);
                        }

                        m_systems.Add(systemId, l);

                        // The discovered flag lives only in the in-memory set, not in the stored
                        // properties.
                        if (discovered)
                        {
                            SetDiscoveredState(systemId, true);
                        }

                        m_bConfigDirty = true;
                        SaveConfigFile();
                    }
                }
            }


            return result;
        }

        /// <summary>
        /// Delete a system definition. The system definition  must be known, and not referenced in a event or action config
        /// </summary>
        /// <param name="systemId"></param>
        /// <returns></returns>
        public ConfigurationResult DeleteSystemDefinition(int systemId)
        {
            ConfigurationResult result = ConfigurationResult.UnknownEntity;

            lock (m_locker)
            {
                // Ids of 100 and below, including system 1, give UnknownEntity. A reference is any
                // action property or event condition property named SystemId whose text equals the
                // id in invariant form; for example 105 matches "105" but not "0105". No engine
                // connection is needed, since nothing referenced is removed.
                if (systemId>100 && m_systems.ContainsKey(systemId))
                {
                    // Check if the systemid is referenced in an action or event
                    if (
                        !(m_actions.Values.SelectMany(list => list)
                            .Where(sp => string.Equals(sp.Name, "SystemId", StringComparison.Ordinal) &&
                                string.Equals(sp.Value, systemId.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal)).Any()
                    || (m_events.Values.SelectMany(ec => ec.Conditions).SelectMany(oc => oc.AndConditions).SelectMany(sc => sc.Conditions)
                        .Where(sp => string.Equals(sp.Name, "SystemId", StringComparison.Ordinal) &&
                            string.Equals(sp.Value, systemId.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal)).Any())))
                    {
                        // delete
                        m_systems.Remove(systemId);
                        result = ConfigurationResult.Ok;

                        m_bConfigDirty = true;
                        SaveConfigFile();
                    }
                    else
                    {
                        // The system stays untouched; the actions and event conditions that name
                        // it must be deleted or retargeted first.
                        result = ConfigurationResult.EntityInUse;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Record the connection state of a system, because multiple discovered systems could users the same IP address
        /// </summary>
        /// <param name="systemId">The id of the connected system</param>
        /// <param name="isConnected">If true, the system is connected</param>
        public void SetConnectionState(int systemId, bool isConnected)
        {
            // Only the in-memory set changes; nothing is saved and no rule is touched, and the id
            // need not exist in m_systems. HashSet ignores a repeated add and a missing remove, so
            // repeated calls leave the same state.
            lock (m_locker)
            {
                if (isConnected == true)
                {
                    if (!m_connectedSystems.Contains(systemId))
                    {
                        m_connectedSystems.Add(systemId);
                    }
                }
                else
                {
                    m_connectedSystems.Remove(systemId);
                }
            }
        }

        /// <summary>
        /// Record the connection state of a system, because multiple discovered systems could users the same IP address
        /// </summary>
        /// <param name="systemId">The id of the connected system</param>
        /// <param name="isDiscovered">If true, the system  is connected</param>
        public void SetDiscoveredState(int systemId, bool isDiscovered)
        {
            // Same pattern as SetConnectionState for the discovered set read by
            // GetSystemDefinition. AddSystemDefinition calls it while already holding m_locker,
            // which works because a C# lock is reentrant for the same thread.
            lock (m_locker)
            {
                if (isDiscovered == true)
                {
                    if (!m_discoveredSystems.Contains(systemId))
                    {
                        m_discoveredSystems.Add(systemId);
                    }
                }
                else
                {
                    m_discoveredSystems.Remove(systemId);
                }
            }
        }

        /// <summary>
        /// Add a new action configuration
        /// </summary>
        /// <param name="definition"></param>
        /// <param name="actionId"></param>
        /// <returns></returns>
        public ConfigurationResult AddActionDefinition(ActionDefinition definition, out int actionId)
        {
            ConfigurationResult result = ConfigurationResult.UnknownEntity;
            actionId = INVALID_ID;

            lock (m_locker)
            {
                // A null definition gives UnknownEntity; with the engine disconnected the
                // not-available result comes before any check, because adding an action changes
                // the rule of its event.
                if (definition != null)
                {
                    if (m_bRuleEngineConnected)
                    {
                        result = ConfigurationResult.Ok;

                        //
                        // Check if name is valid and not already used by another system
                        //
                        if (definition.entityName != null)
                        {
                            // Action names must be unique among actions only; a name already used
                            // by a system or an event is accepted.
                            if (IsNameValid(definition.entityName))
                            {
                                // Check if name is in use by another system
                                foreach (var item in m_actions)
                                {
                                    SystemProperty nameProperty = SystemProperty.GetProperty(item.Value, "ConfiguredActionName");

                                    if (nameProperty != null && nameProperty.Value == definition.entityName)
                                    {
                                        result = ConfigurationResult.DuplicateName;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                result = ConfigurationResult.InvalidCharactersInName;
                            }
                        }
                        else
                        {
                            result = ConfigurationResult.IncompletePropertyValueList;
                        }

                        if (result == ConfigurationResult.Ok)
                        {
                            actionId = GetNextId();

                            // Stored order is EnableAction, name, EventId, SystemId, ActionType,
                            // then the free values. CreateRule later takes SystemId, EventId,
                            // ActionType and the name out by key and sends EnableAction with the
                            // free values as the JSON payload.
                            List<SystemProperty> l = new List<SystemProperty> { new SystemProperty("EnableAction", definition.IsEnabled.ToString()) };

                            if (string.IsNullOrWhiteSpace(definition.entityName) == false)
                            {
                                l.Add(new SystemProperty("ConfiguredActionName", definition.entityName));
                            }

                            // EventId and SystemId are stored as text without checking that the
                            // event or system exists; a dangling event id shows up as the
                            // not-found warning below, and a dangling system id makes CreateRule
                            // return null.
                            if (definition.EventDefinitionId != null)
                            {
                                l.Add(new SystemProperty("EventId", definition.EventDefinitionId.ToString()));
                            }

                            if (definition.SystemDefinitionId != null)
                            {
                                l.Add(new SystemProperty("SystemId", definition.SystemDefinitionId.ToString()));
                            }

                            if (string.IsNullOrWhiteSpace(definition.ActionTypeName) == false)
                            {
                                l.Add(new SystemProperty("ActionType", definition.ActionTypeName));
                            }

                            if (definition.Values != null)
                            {
                                l.AddRange(definition.Values);
                            }

                            m_actions.Add(actionId, l);

                            // (Re)create the rule for the chosen event
                            int evId = SystemProperty.GetPropertyInt(l, "EventId", INVALID_ID);
                            // The rule is rebuilt from all actions now pointing at the event,
                            // including the new one; an EventId of 0 or an unknown event only logs
                            // a warning and the action is still stored.
                            m_logger.LogDebug("AddAction, update/add rule for event nr {0}", evId);
                            if (m_events.ContainsKey(evId))
                            {
                                S2SEventConfiguration ev = m_events[evId];
                                S2SRule r = CreateEventRule(ev, m_actions, m_systems);
                                if (r != null)
                                {
                                    // A false from UpdateRule is only logged; the action stays in
                                    // the configuration and is saved.
                                    if (!m_ruleEngine.UpdateRule(r))
                                    {
                                        m_logger.LogWarning("Failed to update rule for event {0}", evId);
                                    }
                                }
                                else
                                {
                                    // CreateRule returns null when any action of the event is
                                    // invalid, so one bad action keeps the whole rule of that
                                    // event from being built.
                                    m_logger.LogWarning("Failed to create rule for event {0}. Caused by added actions {1}", evId, actionId);
                                }
                            }
                            else
                            {
                                m_logger.LogWarning("Event with id {0} not found in configuration", evId);
                            }

                            m_bConfigDirty = true;
                            SaveConfigFile();
                        }
                    }
                    else
                    {
                        result = ConfigurationResult.SubSystemNodeRedNotAvailable;
                    }
                }
            }
            


            return result;
        }

        /// <summary>
        /// Delete an already added action.
        /// </summary>
        /// <param name="actionId"></param>
        /// <returns></returns>
        public ConfigurationResult DeleteActionDefinition(int actionId)
        {
            ConfigurationResult result = ConfigurationResult.UnknownEntity;

            lock (m_locker)
            {
                if (m_actions.ContainsKey(actionId))
                {
                    // A disconnected engine makes the delete fail, so the configuration is not
                    // changed while the matching rule cannot be updated.
                    if (m_bRuleEngineConnected)
                    {
                        // The property list is kept before removal because its EventId is needed
                        // afterwards to rebuild or delete that event's rule.
                        var actionToRemove = m_actions[actionId];

                        m_actions.Remove(actionId);

                        // The rule for the event registered to this action must be updated
                        int evId = SystemProperty.GetPropertyInt(actionToRemove, "EventId", INVALID_ID);
                        // An action without a known event needs no rule change, and the delete
                        // still succeeds.
                        if (m_events.ContainsKey(evId))
                        {
                            S2SRule s2sRule = CreateEventRule(m_events[evId], m_actions, m_systems);

                            if (s2sRule != null)
                            {
                                // This can mean 2 things: There are more actions assisgned to this rule, or there was an error creating the rule.
                                m_logger.LogDebug("DeleteAction: Adding/updating event {0} because of action delete", evId);
                                if (!m_ruleEngine.UpdateRule(s2sRule))
                                {
                                    m_logger.LogWarning("DeleteAction: Failed to update rule for event {0}", evId);
                                }
                            }
                            else
                            {
                                m_logger.LogDebug("DeleteAction: Deleting event {0} because of action delete", evId);
                                if (!m_ruleEngine.DeleteRule(evId))
                                {
                                    m_logger.LogWarning("DeleteAction: Failed to delete rule for event {0}", evId);
                                }
                            }

                        }
                        result = ConfigurationResult.Ok;

                        m_bConfigDirty = true;
                        SaveConfigFile();
                    }
                    else
                    {
                        result = ConfigurationResult.SubSystemNodeRedNotAvailable;
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Gets the list of actions that are configured
        /// </summary>
        /// <returns></returns>
        public IList<int> GetActionDefinitions()
        {
            List<int> l = null;

            lock (m_locker)
            {
                // The ids are copied under the lock, so the caller gets a snapshot it can
                // enumerate freely.
                l = new List<int>(m_actions.Keys);
            }

            return l;
        }

        /// <summary>
        /// Get a particular action definition
        /// </summary>
        /// <param name="actionId">The id of the action to get</param>
        /// <returns></returns>
        public ActionDefinition GetActionDefinition(int actionId)
        {
            ActionDefinition definition = null;

            lock (m_locker)
            {
                if (m_actions.ContainsKey(actionId))
                {
                    string entityName = null;
                    int? eventDefinitionId = null;
                    int? definitionId = null;
                    string actionTypeName = null;
                    // enabled defaults to true when EnableAction is missing or not a boolean text;
                    // the event and system ids stay null when missing or not integers.
                    bool enabled = true;

                    List<SystemProperty> l = new List<SystemProperty>();
                    // Same split as GetSystemDefinition: known keys become definition fields and
                    // the rest goes into Values, which is what SetActionDefinition takes back.
                    foreach (SystemProperty p in m_actions[actionId])
                    {
                        switch (p.Name)
                        {
                            case "ConfiguredActionName":
                                entityName = p.Value;
                                break;

                            case "EventId":
                                if (int.TryParse(p.Value, out int evId))
                                {
                                    eventDefinitionId = evId;
                                }
                                break;

                            case "SystemId":
                                if (int.TryParse(p.Value, out int syId))
                                {
                                    definitionId = syId;
                                }
                                break;

                            case "ActionType":
                                actionTypeName = p.Value;
                                break;

                            case "EnableAction":
                                if (bool.TryParse(p.Value, out bool en))
                                {
                                    enabled = en;
                                }
                                break;

                            default:
                                l.Add(p);
                                break;
                        }
                    }

                    definition = new ActionDefinition(actionId, entityName, eventDefinitionId, definitionId, actionTypeName, enabled, l);
                }
            }

            return definition;
        }

        /// <summary>
        /// Updates the given action definition
        /// </summary>
        /// <param name="actionId">The id of the action to change</param>
        /// <param name="definition">The parameters of the action</param>
        /// <returns></returns>
        public ConfigurationResult SetActionDefinition(int actionId, ActionDefinition definition)
        {
            ConfigurationResult result = ConfigurationResult.UnknownEntity;

            lock (m_locker)
            {
                if (m_actions.ContainsKey(actionId))
                {
                    if (m_bRuleEngineConnected)
                    {
                        result = ConfigurationResult.Ok;

                        //
                        // Check if name is valid and not already used by another system
                        //
                        if (definition.entityName != null)
                        {
                            // The action being edited is skipped in the duplicate scan, so keeping
                            // its own name is allowed.
                            if (IsNameValid(definition.entityName))
                            {
                                // Check if name is in use by another system
                                foreach (var item in m_actions)
                                {
                                    if (item.Key != actionId)
                                    {
                                        SystemProperty nameProperty = SystemProperty.GetProperty(item.Value, "ConfiguredActionName");

                                        if (nameProperty != null && nameProperty.Value == definition.entityName)
                                        {
                                            m_logger.LogWarning("Cannot change name of actionId {0} to '{1}', because it exists on actionId {2}", actionId, definition.entityName, item.Key);
                                            result = ConfigurationResult.DuplicateName;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                result = ConfigurationResult.InvalidCharactersInName;
                            }
                        }
                        else
                        {
                            result = ConfigurationResult.IncompletePropertyValueList;
                        }

                        if (result == ConfigurationResult.Ok)
                        {
                            // The old list is kept to find which event the action belonged to
                            // before the edit.
                            List<SystemProperty> previousAction = m_actions[actionId];

                            // The list is rebuilt in the same order as AddActionDefinition;
                            // anything the definition does not carry is dropped.
                            m_actions[actionId] = new List<SystemProperty> { new SystemProperty("EnableAction", definition.IsEnabled.ToString()) };

                            if (string.IsNullOrWhiteSpace(definition.entityName) == false)
                            {
                                m_actions[actionId].Add(new SystemProperty("ConfiguredActionName", definition.entityName));
                            }

                            if (definition.EventDefinitionId != null)
                            {
                                m_actions[actionId].Add(new SystemProperty("EventId", definition.EventDefinitionId.ToString()!));
                            }

                            if (definition.SystemDefinitionId != null)
                            {
                                m_actions[actionId].Add(new SystemProperty("SystemId", definition.SystemDefinitionId.ToString()!));
                            }

                            if (string.IsNullOrWhiteSpace(definition.ActionTypeName) == false)
                            {
                                m_actions[actionId].Add(new SystemProperty("ActionType", definition.ActionTypeName));
                            }

                            if (definition.Values != null)
                            {
                                m_actions[actionId].AddRange(definition.Values);
                            }

                            // A missing EventId reads as 0, which matches no event. Example:
                            // moving an action from event 110 to 112 rebuilds 110 without it, or
                            // deletes 110's rule when no valid rule remains, then rebuilds 112
                            // with it.
                            int previousEventId = SystemProperty.GetPropertyInt(previousAction, "EventId", INVALID_ID);
                            int newEventId = SystemProperty.GetPropertyInt(m_actions[actionId], "EventId", INVALID_ID);

                            // Update previous event rule
                            if (previousEventId != newEventId && m_events.ContainsKey(previousEventId))
                            {
                                S2SRule s2sRule = CreateEventRule(m_events[previousEventId], m_actions, m_systems);
                                if (s2sRule!=null)
                                {
                                    if (!m_ruleEngine.UpdateRule(s2sRule))
                                    {
                                        m_logger.LogWarning("SetActionValues: Failed to update rule for old event {0}", previousEventId);
                                    }
                                }
                                else
                                {
                                    if (!m_ruleEngine.DeleteRule(previousEventId))
                                    {
                                        m_logger.LogWarning("SetActionValues: Failed to delete rule for old event {0}", previousEventId);
                                    }
                                }
                            }

                            // Update new event rule
                            if (m_events.ContainsKey(newEventId))
                            {
                                // The new event is rebuilt even when the event id did not change,
                                // so edits to the action's own values reach the engine.
                                S2SRule s2sRule = CreateEventRule(m_events[newEventId], m_actions, m_systems);
                                if (s2sRule != null)
                                {
                                    if (!m_ruleEngine.UpdateRule(s2sRule))
                                    {
                                        m_logger.LogWarning("SetActionValues: Failed to update rule for new event {0}", newEventId);
                                    }
                                }
                                else
                                {
                                    // This action now points at the event, so null here comes from
                                    // CreateRule failing; the engine's rule for the event is then
                                    // deleted.
                                    m_logger.LogWarning("SetActionValues: unexpected s2srule==null for new event {0}", newEventId);
                                    if (!m_ruleEngine.DeleteRule(newEventId))
                                    {
                                        m_logger.LogWarning("SetActionValues: Failed to delete rule for new event {0}", newEventId);
                                    }
                                }
                            }

                            m_bConfigDirty = true;
                            SaveConfigFile();
                        }
                    }
                    else
                    {
                        result = ConfigurationResult.SubSystemNodeRedNotAvailable;
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Remove the systemData
        /// </summary>
        /// <param name="systemType"></param>
        /// <param name="systemName"></param>
        public void RemoveSystemData(string systemType, string systemName)
        {

            // An unknown type is ignored. Otherwise the named system's descriptions are removed
            // from the type and the file rewritten; the secret-field table is rebuilt because it
            // is derived from the driver table.
            lock (m_locker)
            {
                if (m_systemsDriverHandler.TryGetValue(systemType, out var type))
                {
                    type.DeleteSystemDescriptions(systemName);

                    SaveSystemsDataConfigFile();
                    SetSecretFields();
                }
            }
        }

        /// <summary>
        /// Set the event descriptions for the a particular system type and name
        /// </summary>
        /// <param name="systemType"></param>
        /// <param name="systemName"></param>
        /// <param name="typeDescriptions"></param>
        public void SetTriggerDescriptions(string systemType, string systemName, IReadOnlyCollection<TypeDescription> typeDescriptions)
        {
            // A type first seen through its trigger descriptions is created with canCreate true;
            // the descriptions are stored under this system name and the systems-data file is
            // rewritten on every call.
            lock (m_locker)
            {
                if (!m_systemsDriverHandler.ContainsKey(systemType))
                {
                    m_systemsDriverHandler.Add(systemType, new S2SDataSystemType(true));
                }

                m_systemsDriverHandler[systemType].SetTriggerDescriptions(systemName, typeDescriptions);

                SaveSystemsDataConfigFile();
            }
        }

        /// <summary>
        /// Set the action descriptions for the a particular system type and name.
        /// </summary>
        /// <param name="systemType"></param>
        /// <param name="systemName"></param>
        /// <param name="typeDescriptions"></param>
        public void SetActionDescriptions(string systemType, string systemName, IReadOnlyCollection<TypeDescription> typeDescriptions)
        {
            // Same as SetTriggerDescriptions for action descriptions, including the creation of
            // unknown types with canCreate true.
            lock (m_locker)
            {
                if (!m_systemsDriverHandler.ContainsKey(systemType))
                {
                    m_systemsDriverHandler.Add(systemType, new S2SDataSystemType(true));
                }

                m_systemsDriverHandler[systemType].SetActionDescriptions(systemName, typeDescriptions);

                SaveSystemsDataConfigFile();
            }
        }

        /// <summary>
        /// Gets the list of actions that can be performed by the given connected system, defined by id
        /// </summary>
        /// <param name="connectionId">The id of the connected system</param>
        /// <returns></returns>
        public IList<TypeDescription> GetActionTypes(int connectionId)
        {
            // An empty list comes back for an unknown id, a system lacking type or name, or a type
            // missing from the driver table; otherwise the type returns the action descriptions
            // stored for that system's name.
            List<TypeDescription>? l = new List<TypeDescription>();

            lock (m_locker)
            {
                if (m_systems.ContainsKey(connectionId))
                {
                    List<SystemProperty> c = m_systems[connectionId];

                    string? systemType = null;
                    string? systemName = null;

                    var systemTypeProperty = SystemProperty.GetProperty(c, "SystemType");
                    if (systemTypeProperty != null)
                    {
                        systemType = systemTypeProperty.Value;
                    }

                    var systemNameProperty = SystemProperty.GetProperty(c, "ConfiguredSystemName");
                    if (systemNameProperty != null)
                    {
                        systemName = systemNameProperty.Value;
                    }

                    if ((string.IsNullOrEmpty(systemType) == false) && (string.IsNullOrEmpty(systemName) == false) && m_systemsDriverHandler.ContainsKey(systemType))
                    {
                        l = m_systemsDriverHandler[systemType].GetActionDescriptions(systemName);
                    }
                }
            }

            return l;
        }

        /// <summary>
        /// Get the list of events that are sent by the given connected system, defined by id
        /// </summary>
        /// <param name="connectionId">The id of the connected system</param>
        /// <returns></returns>
        public IList<TypeDescription> GetEventTypes(int connectionId)
        {
            // Mirror of GetActionTypes for trigger descriptions; for system 1 this yields the four
            // DateTimeDevice types registered in Initialize.
            List<TypeDescription>? l = new List<TypeDescription>();

            lock (m_locker)
            {
                if (m_systems.ContainsKey(connectionId))
                {
                    List<SystemProperty> c = m_systems[connectionId];

                    string? systemType = null;
                    string? systemName = null;

                    var systemTypeProperty = SystemProperty.GetProperty(c, "SystemType");
                    if (systemTypeProperty != null)
                    {
                        systemType = systemTypeProperty.Value;
                    }

                    var systemNameProperty = SystemProperty.GetProperty(c, "ConfiguredSystemName");
                    if (systemNameProperty != null)
                    {
                        systemName = systemNameProperty.Value;
                    }

                    if ((string.IsNullOrEmpty(systemType) == false) && (string.IsNullOrEmpty(systemName) == false) && m_systemsDriverHandler.ContainsKey(systemType))
                    {
                        l = m_systemsDriverHandler[systemType].GetTriggerDescriptions(systemName);
                    }
                }
            }

            return l;
        }
        #region Event Configuration support

        /// <summary>
        /// Gets all identifier's of the configured events
        /// </summary>
        /// <returns></returns>
        public IList<int> GetEventDefinitions()
        {
            List<int> l = null;

            lock (m_locker)
            {
                l = new List<int>(m_events.Keys);
            }

            return l;
        }

        /// <summary>
        /// Get the configuration of a particular event definition.
        /// </summary>
        /// <param name="eventId">The id of an event definition</param>
        /// <returns></returns>
        public EventDefinition GetEventDefinition(int eventId)
        {
            EventDefinition definition = null;

            lock (m_locker)
            {
                if (m_events.ContainsKey(eventId))
                {
                    // The name is the ConfiguredEventName property, or null when the event has
                    // none; the stored conditions list is passed to the definition.
                    definition = new EventDefinition(eventId, SystemProperty.GetProperty(m_events[eventId].Values, "ConfiguredEventName")?.Value!, m_events[eventId].Conditions);
                }
            }

            return definition;
        }

        /// <summary>
        /// Update the event configuration for the given event definition.
        /// </summary>
        /// <param name="eventId">The id of an event definition</param>
        /// <param name="definition">The parameters of the event</param>
        /// <returns></returns>
        public ConfigurationResult SetEventDefinition(int eventId, EventDefinition definition)
        {
            ConfigurationResult result = ConfigurationResult.UnknownEntity;

            lock (m_locker)
            {
                if (m_events.ContainsKey(eventId))
                {
                    // For an existing event, a null definition or one without OR conditions gives
                    // IncompletePropertyValueList before the connection is checked.
                    result = ConfigurationResult.IncompletePropertyValueList;

                    if ((definition != null) && (definition.Conditions.Count > 0))
                    {
                        if (m_bRuleEngineConnected)
                        {
                            result = ConfigurationResult.Ok;

                            //
                            // Check if name is valid and not already used by another system
                            //
                            if (definition.entityName != null)
                            {
                                if (IsNameValid(definition.entityName))
                                {
                                    // Check if name is in use by another system
                                    foreach (var item in m_events)
                                    {
                                        // Unlike the system and action scans, this loop does not
                                        // stop at the first clash; the outcome is the same
                                        // DuplicateName.
                                        if (item.Key != eventId)
                                        {
                                            SystemProperty nameProperty = SystemProperty.GetProperty(item.Value.Values, "ConfiguredEventName");

                                            if (nameProperty != null && nameProperty.Value == definition.entityName)
                                            {
                                                result = ConfigurationResult.DuplicateName;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    result = ConfigurationResult.InvalidCharactersInName;
                                }
                            }
                            else
                            {
                                result = ConfigurationResult.IncompletePropertyValueList;
                            }

                            if (result == ConfigurationResult.Ok)
                            {
                                // Every AND condition must name an existing system through a
                                // numeric SystemId, as CheckEventConditions requires; on failure
                                // the event is left unchanged.
                                if (CheckEventConditions(definition.Conditions, m_systems))
                                {
                                    // Values is reset to hold only the name, so any other stored
                                    // event values are dropped; the conditions are copied into a
                                    // new list.
                                    m_events[eventId].Values = new List<SystemProperty>();

                                    if (string.IsNullOrWhiteSpace(definition.entityName) == false)
                                    {
                                        m_events[eventId].Values.Add(new SystemProperty("ConfiguredEventName", definition.entityName));
                                    }


                                    m_events[eventId].Conditions = new List<OrCondition>(definition.Conditions);

                                    // A null rule, for an event with no actions or with an invalid
                                    // one, sends nothing to the engine; the configuration is saved
                                    // either way.
                                    S2SRule s2sRule = CreateEventRule(m_events[eventId], m_actions, m_systems);
                                    if (s2sRule != null)
                                    {
                                        if (!m_ruleEngine.UpdateRule(s2sRule))
                                        {
                                            m_logger.LogWarning("SetConfiguredEventDefinition: Failed to updaterule for event {0}", eventId);
                                        }
                                    }

                                    m_bConfigDirty = true;
                                    SaveConfigFile();
                                }
                                else
                                {
                                    result = ConfigurationResult.IncompletePropertyValueList;
                                }
                            }
                        }
                        else
                        {
                            result = ConfigurationResult.SubSystemNodeRedNotAvailable;
                        }
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Create a new event configuration based on the given parameters.
        /// </summary>
        /// <param name="definition">The parameters of the event</param>
        /// <param name="eventId">The id of the given configuration</param>
        /// <returns></returns>
        public ConfigurationResult AddEventDefinition(EventDefinition definition, out int eventId)
        {
            ConfigurationResult result = ConfigurationResult.IncompletePropertyValueList;
            eventId = INVALID_ID;

            // A null definition or an empty condition list gives IncompletePropertyValueList and
            // eventId 0. Adding an event needs no engine connection and sends no rule; its rule is
            // built once an action is added or changed to point at it.
            if ((definition != null) && (definition.Conditions.Count > 0))
            {
                result = ConfigurationResult.Ok;
                lock (m_locker)
                {
                    //
                    // Check if name is valid and not already used by another system
                    //
                    if (definition.entityName != null)
                    {
                        if (IsNameValid(definition.entityName))
                        {
                            // Check if name is in use by another system
                            foreach (var item in m_events.Values)
                            {
                                var nameProperty = SystemProperty.GetProperty(item.Values, "ConfiguredEventName");

                                // Every existing event is compared, and the scan does not stop
                                // early.
                                if (nameProperty != null && nameProperty.Value == definition.entityName)
                                {
                                    result = ConfigurationResult.DuplicateName;
                                }
                            }
                        }
                        else
                        {
                            result = ConfigurationResult.InvalidCharactersInName;
                        }
                    }
                    else
                    {
                        result = ConfigurationResult.IncompletePropertyValueList;
                    }

                    if (result == ConfigurationResult.Ok)
                    {
                        if (CheckEventConditions(definition.Conditions, m_systems))
                        {
                            // The id is taken only after the name and conditions pass, so a
                            // rejected add does not advance the counter.
                            eventId = GetNextId();

                            List<SystemProperty> l = new List<SystemProperty>();

                            if (string.IsNullOrWhiteSpace(definition.entityName) == false)
                            {
                                l.Add(new SystemProperty("ConfiguredEventName", definition.entityName));
                            }

                            m_events.Add(eventId, new S2SEventConfiguration(eventId, l, definition.Conditions));

                            m_bConfigDirty = true;
                            SaveConfigFile();
                        }
                        else
                        {
                            result = ConfigurationResult.IncompletePropertyValueList;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Delete configuration of the given event.
        /// </summary>
        /// <param name="eventId">The id of the given configuration</param>
        /// <returns></returns>
        public ConfigurationResult DeleteEventDefinition(int eventId)
        {
            ConfigurationResult result = ConfigurationResult.UnknownEntity;

            lock (m_locker)
            {
                if (m_events.ContainsKey(eventId))
                {
                    // A disconnected engine makes the delete fail, since removing the event also
                    // removes its rule on the engine.
                    if (m_bRuleEngineConnected)
                    {
                        // Check if the eventid is referenced in an action
                        if (!m_actions.Values.SelectMany(list => list)
                            .Where(sp => string.Equals(sp.Name, "EventId", StringComparison.Ordinal) &&
                                string.Equals(sp.Value, eventId.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal))
                                .Any())
                        {
                            // The event is removed from the configuration first and then from the
                            // engine; the return value of DeleteRule is not used.
                            m_events.Remove(eventId);

                            m_ruleEngine.DeleteRule(eventId);

                            result = ConfigurationResult.Ok;

                            m_bConfigDirty = true;
                            SaveConfigFile();
                        }
                        else
                        {
                            // The event stays untouched while any action's EventId text equals its
                            // id; those actions must be deleted or retargeted first.
                            result = ConfigurationResult.EntityInUse;
                        }
                    }
                    else
                    {
                        result = ConfigurationResult.SubSystemNodeRedNotAvailable;
                    }
                }
            }
            return result;
        }
        #endregion

        #region Import/Export
        /// <summary>
        /// Get a compressed byte array, containing a hash to determine that the data is not compromised 
        /// </summary>
        /// <returns></returns>
        public byte[] GetConfigurationFile()
        {
            byte[] result = null;

            lock (m_locker)
            {
                // Null is returned when no configuration is loaded, as before Initialize or after
                // Shutdown.
                if (m_configFile != null)
                {
                    // Make copy
                    S2SConfigurationFile exportData = m_configFile.Clone();
                    // The clone is serialized, so the live configuration object is not touched
                    // while the export is produced.
                    if (exportData != null)
                    {
                        byte[] serialized = exportData.SerializeConfiguration();

                        if (serialized != null)
                        {
                            // Export layout is 32 SHA-256 bytes followed by the serialized
                            // configuration. A 500-byte serialization yields a 532-byte array:
                            // hash in 0 to 31, data in 32 to 531.
                            byte[] hash = CalculateHash(serialized);
                            if (hash != null && hash.Length == HASHLENGTH)
                            {
                                result = new byte[serialized.Length + HASHLENGTH];
                                Array.Copy(hash, result, HASHLENGTH);
                                Array.Copy(serialized, 0, result, HASHLENGTH, serialized.Length);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sets a file that is exported before. Check the hash to detect file integrity.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public ConfigurationResult SetConfigurationFile(byte[] source)
        {
            // CorruptConfigurationFile is the starting result, so every failed check below, an
            // unsupported newer file version included, ends with it; only a disconnected engine
            // gives a different failure.
            ConfigurationResult result = ConfigurationResult.CorruptConfigurationFile;

            lock (m_locker)
            {
                if (m_bRuleEngineConnected == true)
                {
                    // The input must be longer than the hash, so 32 bytes or fewer are rejected.
                    // The first 32 bytes are read as the stored hash and the rest as the data, the
                    // reverse of GetConfigurationFile.
                    if (source != null && source.Length > HASHLENGTH)
                    {
                        byte[] sourceHash = new byte[HASHLENGTH];
                        byte[] deserializedata = new byte[source.Length - HASHLENGTH];

                        Array.Copy(source, sourceHash, HASHLENGTH);
                        Array.Copy(source, HASHLENGTH, deserializedata, 0, source.Length - HASHLENGTH);

                        byte[] calculatedHash = CalculateHash(deserializedata);

                        if (calculatedHash != null && calculatedHash.Length == HASHLENGTH)
                        {
                            // SequenceEqual compares the 32 bytes in order; any mismatch nulls the
                            // data so nothing is deserialized.
                            if (!calculatedHash.SequenceEqual(sourceHash))
                            {
                                deserializedata = null;
                                result = ConfigurationResult.CorruptConfigurationFile;
                            }
                        }
                        else
                        {
                            deserializedata = null;
                            result = ConfigurationResult.CorruptConfigurationFile;
                        }

                        if (deserializedata != null)
                        {
                            S2SConfigurationFile configurationFileData = S2SConfigurationFile.DeserializeConfiguration(deserializedata);
                            // All three sections must be present; otherwise the current
                            // configuration stays as it was.
                            if (configurationFileData != null && configurationFileData.Systems != null && configurationFileData.Events != null && configurationFileData.Actions != null)
                            {
                                if (UpgradeConfiguration(configurationFileData))
                                {
                                    // From here the imported file replaces the current
                                    // configuration completely: system 1 is re-added if absent and
                                    // the working dictionaries alias the new file's, as in
                                    // Initialize.
                                    m_configFile = configurationFileData;

                                    if (!m_configFile.Systems.ContainsKey(1))
                                    {
                                        m_configFile.Systems.Add(1, new List<SystemProperty> { new SystemProperty("SystemType", "DateTimeDevice"), new SystemProperty("ConfiguredSystemName", "DateTimeDevice") });
                                    }

                                    m_actions = m_configFile.Actions;
                                    m_systems = m_configFile.Systems;
                                    m_events = m_configFile.Events;

                                    // The counter only grows: an import whose largest id is 90
                                    // keeps the current value, so later ids stay above both the
                                    // old and the new data.
                                    foreach (int id in m_systems.Keys)
                                    {
                                        if (id > m_lastId)
                                        {
                                            m_lastId = id;
                                        }
                                    }
                                    foreach (int id in m_actions.Keys)
                                    {
                                        if (id > m_lastId)
                                        {
                                            m_lastId = id;
                                        }
                                    }
                                    foreach (int id in m_events.Keys)
                                    {
                                        if (id > m_lastId)
                                        {
                                            m_lastId = id;
                                        }
                                    }

                                    // The import is always saved, then every rule on the engine is
                                    // replaced by rules built from the imported data.
                                    m_bConfigDirty = true;
                                    SaveConfigFile();
                                    m_ruleEngine.ResetRules(CreateRules(m_systems, m_actions, m_events));

                                    result = ConfigurationResult.Ok;
                                }
                            }
                        }
                    }
                }
                else
                {
                    result = ConfigurationResult.SubSystemNodeRedNotAvailable;
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Defines fields that are secret and will be stored encrypted.
        /// </summary>
        /// <param name="systemType">The defined system type</param>
        /// <param name="propertyName">The name of a system type property</param>
        /// <returns>True if the field with the given systemtype and propertyname must be stored encrypted</returns>
        public bool IsSecretField(string systemType, string propertyName)
        {
            bool secret = false;

            // Blank arguments give false. The table is read without m_locker; SetSecretFields
            // swaps in a complete new dictionary, so a reader sees either the old table or the new
            // one.
            if (string.IsNullOrWhiteSpace(systemType) == false && string.IsNullOrWhiteSpace(propertyName) == false)
            {
                secret = m_tmpSecretFields.ContainsKey(systemType) && m_tmpSecretFields[systemType].Contains(propertyName);
            }

            return secret;
        }

        /// <summary>
        /// Add logentry to the logs
        /// </summary>
        /// <param name="logEntry">The log entry to add</param>
        public void AddActivityLogEntry(SystemLogEntry logEntry)
        {
            // A null entry is ignored. The log has its own lock object, so logging does not wait
            // for configuration work holding m_locker.
            if (logEntry != null)
            {
                lock (m_activityLog)
                {
                    m_activityLog.Add(logEntry);

                    // Purge oldest entries
                    while (m_activityLog.Count > MAX_EVENT_LOG_ENTRIES_FILE)
                    {
                        // The list is capped at MAX_EVENT_LOG_ENTRIES_FILE (50000) by dropping the
                        // oldest entries; with 50000 stored, adding one removes index 0, shifting
                        // every entry down by one.
                        m_activityLog.RemoveAt(0);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the list of loggings
        /// </summary>
        /// <returns></returns>
        public IList<SystemLogEntry> GetAllActivityLogging(ActivityLogFilter? filter)
        {
            List<SystemLogEntry> result;

            lock (m_activityLog)
            {
                // Without a filter the newest 1000 entries come back in stored order; with 1500
                // stored, GetRange starts at index 500 and returns entries 500 to 1499.
                if (filter == null)
                {
                    if (m_activityLog.Count > MAX_EVENT_LOG_ENTRIES)
                    {
                        result = m_activityLog.GetRange(m_activityLog.Count - MAX_EVENT_LOG_ENTRIES, MAX_EVENT_LOG_ENTRIES);
                    }
                    else
                    {
                        result = new List<SystemLogEntry>(m_activityLog);
                    }
                }
                else
                {
                    // Criteria combine with AND; a null bound or a null or empty list means that
                    // criterion is ignored. Times are compared in UTC, so entries and bounds of
                    // different DateTimeKind compare on one scale.
                    IEnumerable<SystemLogEntry> query = m_activityLog;
                    if (filter.StartTime != null)
                    {
                        query = query.Where(e => e.LoggingDateTime.ToUniversalTime() >= filter.StartTime.Value.ToUniversalTime());
                    }
                    if (filter.EndTime != null)
                    {
                        query = query.Where(e => e.LoggingDateTime.ToUniversalTime() <= filter.EndTime.Value.ToUniversalTime());
                    }
                    if (filter.SystemTypes != null && filter.SystemTypes.Count > 0)
                    {
                        query = query.Where(e => filter.SystemTypes.Contains(e.SystemType));
                    }
                    if (filter.SystemNames != null && filter.SystemNames.Count > 0)
                    {
                        query = query.Where(e => filter.SystemNames.Contains(e.SystemName));
                    }
                    if (filter.LogEntryTypes != null && filter.LogEntryTypes.Count > 0)
                    {
                        query = query.Where(e => filter.LogEntryTypes.Contains(e.LoggingType));
                    }
                    if (filter.LogTypes != null && filter.LogTypes.Count > 0)
                    {
                        // System type and property name are matched against the pair list
                        // independently: an entry passes when its SystemType appears in any pair
                        // and its Type appears in any pair, not necessarily the same one.
                        query = query.Where(e => filter.LogTypes.Select(stp => stp.SystemType).Contains(e.SystemType) &&
                                                 filter.LogTypes.Select(stp => stp.PropertyName).Contains(e.Type));
                    }
                    if (filter.Names != null && filter.Names.Count > 0)
                    {
                        query = query.Where(e => filter.Names.Contains(e.Name));
                    }

                    // The filter runs over all stored entries, then only the newest 1000 matches
                    // are kept, the same cap as the unfiltered path.
                    result = query.ToList();
                    if (result.Count > MAX_EVENT_LOG_ENTRIES)
                    {
                        result = result.GetRange(result.Count - MAX_EVENT_LOG_ENTRIES, MAX_EVENT_LOG_ENTRIES);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the logfile as a filestream
        /// </summary>
        /// <returns></returns>
        public byte[] GetAllActivityLoggingFile()
        {
            byte[] result;

            lock (m_activityLog)
            {
                StringBuilder sb = new();
                // Rows are written with the invariant culture; text fields are wrapped in double
                // quotes as they are, and the date uses a fixed year-month-day hour:minute:second
                // pattern.
                sb.AppendLine("\"Number\",\"Date/Time\",\"System name\",\"System type\",\"Log type\",\"Type\",\"Name\",\"Value\"");
                foreach (SystemLogEntry entry in m_activityLog)
                {
                    sb.AppendLine(String.Format(CultureInfo.InvariantCulture, "{0},{1:yyyy'-'MM'-'dd HH':'mm':'ss},\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\"",
                        entry.EntryNumber, entry.LoggingDateTime, entry.SystemName, entry.SystemType, entry.LoggingType, entry.Type, entry.Name, entry.Value));
                }

                // Encoding.ASCII turns characters outside ASCII into question marks in the
                // returned bytes.
                result = Encoding.ASCII.GetBytes(sb.ToString());
            }

            return result;
        }

        /// <summary>
        /// Gets the list of loggings
        /// </summary>
        /// <returns></returns>
        public IList<SystemTypeProperty> GetActivityLogActionTypes()
        {
            IList<SystemTypeProperty> result;

            lock (m_activityLog)
            {
                // Distinct relies on the equality of SystemTypeProperty; the result holds the
                // system type and Type pairs seen in action start or stop entries.
                result = m_activityLog.Where(sle => sle.LoggingType == LogEntryType.ActionStart || sle.LoggingType == LogEntryType.ActionStop)
                    .Select(sle => new SystemTypeProperty(sle.SystemType, sle.Type))
                    .Distinct()
                    .ToList();
            }

            return result;
        }

        /// <summary>
        /// Gets the list of loggings
        /// </summary>
        /// <returns></returns>
        public IList<SystemTypeProperty> GetActivityLogEventTypes()
        {
            IList<SystemTypeProperty> result;

            lock (m_activityLog)
            {
                // Same as GetActivityLogActionTypes for Trigger entries.
                result = m_activityLog.Where(sle => sle.LoggingType == LogEntryType.Trigger)
                    .Select(sle => new SystemTypeProperty(sle.SystemType, sle.Type)).Distinct().ToList();
            }

            return result;
        }

        #region Private functions

        /// <summary>
        /// Permanently store the configuration of the rest-interface consumers
        /// </summary>
        private void SaveSystemsDataConfigFile()
        {
            // Every caller already holds m_locker; a C# lock is reentrant for the same thread, so
            // this nested lock does not block. Data is assigned before each store so the file
            // always writes the current driver table.
            lock (m_locker)
            {
                if (m_systemDataFile != null)
                {
                    m_systemDataFile.Data = m_systemsDriverHandler;

                    // A failed store is only logged; the in-memory table keeps the change and the
                    // next call writes the full table again.
                    if (!m_systemDataFile.Store(m_systemsDataFileName))
                    {
                        m_logger.LogError("Failed to save system data file to \"{0}\"", m_systemsDataFileName);
                    }
                }
            }
        }

        /// <summary>
        /// Permanently store the configuration
        /// </summary>
        private void SaveConfigFile()
        {
            // Locking wrapper around SaveConfigFileNoLock, called from methods that already hold
            // m_locker; Shutdown calls the unlocked variant directly.
            lock (m_locker)
            {
                SaveConfigFileNoLock();
            }
        }

        /// <summary>
        /// Permanently store the configuration
        /// </summary>
        private void SaveConfigFileNoLock()
        {
            // Writes only when a change is pending and a configuration is loaded. The current
            // assembly version is stamped into the file, which Initialize compares on the next
            // start to set DifferentApplicationVersion.
            if (m_bConfigDirty && m_configFile != null)
            {
                // Maintain application version
                FileVersionInfo fv = Assembly.GetExecutingAssembly().GetFileVersion();
                m_configFile.ApplicationVersionMajor = fv.FileMajorPart;
                m_configFile.ApplicationVersionMinor = fv.FileMinorPart;
                m_configFile.ApplicationVersionBuild = fv.FileBuildPart;

                // The working dictionaries are assigned back, so the stored file matches memory
                // even after Initialize or SetConfigurationFile swapped them.
                m_configFile.Systems = m_systems;
                m_configFile.Events = m_events;
                m_configFile.Actions = m_actions;
                if (!m_configFile.Store(m_fileName))
                {
                    m_logger.LogError("Failed to save config file to \"{0}\"", m_fileName);
                }
                else
                {
                    // The dirty flag is cleared only on success, so a failed write is tried again
                    // by the next save.
                    m_bConfigDirty = false;
                }
            }
        }

        /// <summary>
        /// Defines fields that are secret and will be stored encrypted.
        /// </summary>
        private void SetSecretFields()
        {
            // A new table is built and swapped in with one assignment, so IsSecretField never sees
            // a half-built table. Only types with connection properties get an entry; a type
            // declaring User as plain text and Password as ValueEncodedString maps to [Password].
            lock (m_locker)
            {
                Dictionary<string, List<string>> tmpSecretFields = new Dictionary<string, List<string>>();
                foreach (KeyValuePair<string, S2SDataSystemType> keyValuePair in m_systemsDriverHandler)
                {
                    if (keyValuePair.Value != null && keyValuePair.Value.ConnectionProperties != null && keyValuePair.Value.ConnectionProperties != null)
                    {
                        tmpSecretFields.Add(keyValuePair.Key, new List<string>());
                        foreach (SystemPropertyDescription s in keyValuePair.Value.ConnectionProperties)
                        {
                            if (SystemPropertyDescription.ValueTypeEnum.ValueEncodedString == s.ValueType)
                            {
                                tmpSecretFields[keyValuePair.Key].Add(s.Name);
                            }
                        }
                    }
                }

                m_tmpSecretFields = tmpSecretFields;
            }
        }

        /// <summary>
        /// Returns a byte array of length <see cref="HASHLENGTH"/> 
        /// </summary>
        /// <param name="input">byte stream to create the hash for (max length of byte array is 2GB / 2,147,483,648 bytes)</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ObjectDisposedException"/>
        private static byte[] CalculateHash(byte[] input)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            byte[] hash = null;
            // SHA256 produces 32 bytes, matching HASHLENGTH, which both export and import check.
            using (System.Security.Cryptography.SHA256 sha2 = System.Security.Cryptography.SHA256.Create())
            {
                hash = sha2.ComputeHash(input);
            }

            return hash;
        }

        /// <summary>
        /// Upgrade the given configuration to the current version
        /// </summary>
        /// <param name="configurationFile"></param>
        /// <returns></returns>
        private bool UpgradeConfiguration(S2SConfigurationFile configurationFile)
        {
            if (configurationFile == null)
            {
                throw new ArgumentNullException(nameof(configurationFile));
            }

            bool result = true;

            // The steps run in sequence, not as alternatives, so a version 1 file passes 1-to-2
            // and then 2-to-3 before being stamped with the current version. A file at the current
            // version is left alone.
            if (configurationFile.ConfigurationVersion < S2SSettings.ConfigurationFileVersion)
            {
                // Intermediate version update. New file version 1->2
                if (configurationFile.ConfigurationVersion == 1)
                {
                    // From version 2 each event carries its own id, which is copied from its
                    // dictionary key.
                    foreach (var kvp in configurationFile.Events)
                    {
                        kvp.Value.Id = kvp.Key;
                    }
                    configurationFile.ConfigurationVersion = 2;
                }
                // Intermediate version update. New file version 2->3
                if (configurationFile.ConfigurationVersion == 2)
                {
                    // From version 3 secret connection properties are stored wrapped: each
                    // property that IsSecretField flags for the system's type has its plain value
                    // replaced by the key wrapper's result, so SetSecretFields must have run
                    // first.
                    foreach (KeyValuePair<int, List<SystemProperty>> kvp in configurationFile.Systems)
                    {
                        string systemType = SystemProperty.GetPropertyString(kvp.Value, "SystemType", null);
                        if (string.IsNullOrWhiteSpace(systemType) == false)
                        {
                            foreach (SystemProperty sp in kvp.Value)
                            {
                                if (IsSecretField(systemType, sp.Name))
                                {
                                    sp.Value = m_keyWrapper.Wrap(sp.Value);
                                }
                            }
                        }
                    }
                }

                configurationFile.ConfigurationVersion = S2SSettings.ConfigurationFileVersion;
                // The flag makes the next SaveConfigFile write the upgraded data.
                m_bConfigDirty = true;
            }
            else if (configurationFile.ConfigurationVersion > S2SSettings.ConfigurationFileVersion)
            {
                m_logger.LogWarning("Current known configuration file version = {0}, but the configuration is version {1}", S2SSettings.ConfigurationFileVersion, configurationFile.ConfigurationVersion);
                // A newer format is left unmodified and the caller gets false.
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Checks if the given eventid's and systemid's are referenced in the fixed parameters of the event
        /// </summary>
        private static bool CheckEventConditions(IList<OrCondition> conditions, Dictionary<int, List<SystemProperty>> systems)
        {
            // Null or empty input fails. Every OR condition needs at least one AND condition, and
            // every AND condition a SystemId that parses as an integer naming an existing system;
            // SystemId "abc", or "999" with no system 999, both fail. The loops do not stop early,
            // and false stays false.
            bool result = (systems != null) && (conditions != null) && conditions.Count > 0;
            if (result)
            {
                // Check all system id's in the ANDconditions
                foreach (OrCondition orlist in conditions)
                {
                    if (orlist.AndConditions != null && orlist.AndConditions.Count > 0)
                    {
                        foreach (SystemCondition s in orlist.AndConditions)
                        {
                            if (s.Conditions != null && s.Conditions.Count > 0)
                            {
                                var systemIdProperty = SystemProperty.GetProperty(s.Conditions, "SystemId");

                                if (systemIdProperty != null)
                                {
                                    if (systemIdProperty.Value != null)
                                    {
                                        if (int.TryParse(systemIdProperty.Value, out int sId))
                                        {
                                            if (!systems.ContainsKey(sId))
                                            {
                                                result = false;
                                            }
                                        }
                                        else
                                        {
                                            result = false;
                                        }
                                    }
                                    else
                                    {
                                        result = false;
                                    }
                                }
                                else
                                {
                                    result = false;
                                }
                            }
                            else
                            {
                                result = false;
                            }
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Checks if the given eventid's and systemid's are referenced in the fixed parameters of the event
        /// </summary>
        private static bool CheckActionConditions(List<SystemProperty> action, Dictionary<int, S2SEventConfiguration> events, Dictionary<int, List<SystemProperty>> systems)
        {
            // Passes only when the action has SystemId and EventId properties that parse as
            // integers naming an existing system and event; it also fails when there are no events
            // at all.
            bool result = (systems != null) && (events != null) && (events.Count > 0) && (action != null);
            if (result)
            {
                var systemIdSp = SystemProperty.GetProperty(action, "SystemId");
                var eventIdSp = SystemProperty.GetProperty(action, "EventId");

                if (systemIdSp != null && eventIdSp != null)
                {
                    // Check all system id's in the ANDconditions
                    if (!int.TryParse(systemIdSp.Value, out int sid))
                    {
                        result = false;
                    }

                    if (!int.TryParse(eventIdSp.Value, out int eid))
                    {
                        result = false;
                    }

                    // result guards the lookups, so the values of a failed parse are never used.
                    if (result && (!systems.ContainsKey(sid) || !events.ContainsKey(eid)))
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Check the systems and the events lists. Create for each event configuration a rule definition
        /// </summary>
        /// <param name="systems"></param>
        /// <param name="actions"></param>
        /// <param name="events"></param>
        /// <returns></returns>
        private List<S2SRule> CreateRules(Dictionary<int, List<SystemProperty>> systems, Dictionary<int, List<SystemProperty>> actions, Dictionary<int, S2SEventConfiguration> events)
        {
            List<S2SRule> l = new List<S2SRule>();

            // Actions are grouped by EventId, parsed with the invariant culture; events without
            // actions get no rule, and actions with an unparsable EventId are skipped.
            Dictionary<int, List<List<SystemProperty>>> eventsWithActions = new Dictionary<int, List<List<SystemProperty>>>();
            // First find out what event configurations are valid, relative to their action configurations
            foreach (List<SystemProperty> action in actions.Values)
            {
                SystemProperty eventIdPorpertyOrList = SystemProperty.GetProperty(action, "EventId");

                if (eventIdPorpertyOrList != null && int.TryParse(eventIdPorpertyOrList.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int eventId))
                {
                    if (!eventsWithActions.ContainsKey(eventId))
                    {
                        eventsWithActions.Add(eventId, new List<List<SystemProperty>>());
                    }

                    eventsWithActions[eventId].Add(action);
                }
            }

            foreach (KeyValuePair<int, List<List<SystemProperty>>> ev in eventsWithActions)
            {
                // A group whose EventId has no stored event is skipped without a log entry.
                if (events.ContainsKey(ev.Key))
                {
                    S2SEventConfiguration e = events[ev.Key];
                    // The fallback name here is "EventId N", whereas CreateEventRule falls back to
                    // "EventN"; either is replaced by ConfiguredEventName when present.
                    string name = string.Format(CultureInfo.InvariantCulture, "EventId {0}", ev.Key);

                    SystemProperty n = SystemProperty.GetProperty(e.Values, "ConfiguredEventName");

                    if (n != null)
                    {
                        name = n.Value;
                    }

                    // Actions need eventid for finding the proper event
                    S2SRule r = CreateRule(name, ev.Value, systems, e);

                    if (r != null)
                    {
                        l.Add(r);
                    }
                    else
                    {
                        // One failed event aborts the whole batch: the method returns null instead
                        // of a partial list, and callers pass that value to ResetRules.
                        m_logger.LogError("Error creating rule for event key={0}", ev.Key);

                        // Reset rules from empty list
                        l = null;
                        break;
                    }
                }
            }

            return l;
        }

        /// <summary>
        /// Given an event return the rule for testing and executing.
        /// </summary>
        /// <param name="ev"></param>
        /// <param name="actions"></param>
        /// <param name="systems"></param>
        /// <returns></returns>
        private S2SRule CreateEventRule(S2SEventConfiguration ev, Dictionary<int, List<SystemProperty>> actions, Dictionary<int, List<SystemProperty>> systems)
        {
            S2SRule r = null;
            // Every action whose EventId equals this event's id is collected; with none, null is
            // returned, which callers take as skip or delete the rule.
            string name = SystemProperty.GetPropertyString(ev.Values, "ConfiguredEventName", string.Format(CultureInfo.InvariantCulture, "Event{0}", ev.Id));
            List<List<SystemProperty>> l = new List<List<SystemProperty>>();
            foreach (List<SystemProperty> a in actions.Values)
            {
                if (ev.Id == SystemProperty.GetPropertyInt(a, "EventId", INVALID_ID))
                {
                    l.Add(a);
                }
            }

            if (l.Count > 0)
            {
                r = CreateRule(name, l, systems, ev);
            }

            return r;
        }

        /// <summary>
        /// Create a rule based on a list of actions, the list of systems and the definition of the event
        /// </summary>
        /// <param name="name"></param>
        /// <param name="actions"></param>
        /// <param name="systems"></param>
        /// <param name="theEvent"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"/>
        private S2SRule CreateRule(string name, List<List<SystemProperty>> actions, Dictionary<int, List<SystemProperty>> systems, S2SEventConfiguration theEvent)
        {
            // A null or blank name, or null actions, systems or event, throws before any rule work
            // starts.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            else if (actions == null)
            {
                throw new ArgumentNullException(nameof(actions));
            }
            else if (systems == null)
            {
                throw new ArgumentNullException(nameof(systems));
            }
            else if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            S2SRule rule = null;
            List<string> resultTemplates = new List<string>();
            // bError is shared by all actions; once one action is invalid, no later action is
            // added and no rule is returned, so a single bad action blocks the event's rule.
            bool bError = false;
            List<System.Tuple<string, string>> l = new List<System.Tuple<string, string>>();
            foreach (List<SystemProperty> action in actions)
            {
                // sid and evid start at 0 (INVALID_ID), so an action lacking either property fails
                // the validity check below.
                int sid = 0;
                int evid = 0;
                string? actionType = null;
                string? configuredActionName = null;
                List<SystemProperty> actionProps = new List<SystemProperty>();

                foreach (SystemProperty item in action)
                {
                    switch (item.Name)
                    {
                        case "SystemId":
                            if (!int.TryParse(item.Value, out sid))
                            {
                                m_logger.LogError("Action {0}, invalid SystemId={1}", name, item.Value);
                                bError = true;
                            }
                            break;

                        case "EventId":
                            if (!int.TryParse(item.Value, out evid))
                            {
                                m_logger.LogError("Action {0}, invalid EventId={1}", name, item.Value);
                                bError = true;
                            }
                            break;

                        case "ActionType":
                            actionType = item.Value;
                            break;

                        case "ConfiguredActionName":
                            configuredActionName = item.Value;
                            break;

                        // EnableAction has no handling of its own and goes into actionProps with
                        // the free values, so the target system receives it in the JSON payload;
                        // actions built by AddActionDefinition therefore never have an empty
                        // payload.
                        case "EnableAction":
                        default:
                            actionProps.Add(item);
                            break;
                    }
                }

                if (!bError)
                {
                    // An action is valid only with non-zero SystemId and EventId, an ActionType, a
                    // name, at least one payload property and an existing system entry; EventId is
                    // not compared with theEvent here, since callers select the actions by
                    // EventId.
                    if (sid == INVALID_ID || evid == INVALID_ID || string.IsNullOrEmpty(actionType) || string.IsNullOrEmpty(configuredActionName) || actionProps.Count == 0 || !systems.ContainsKey(sid) || systems[sid] == null)
                    {
                        m_logger.LogError("Action {0}, one or more invalid properties", name);
                        bError = true;
                    }
                }

                string? saSystemType = null;
                string? saSystemName = null;
                if (!bError)
                {
                    // The target system must have both SystemType and ConfiguredSystemName, since
                    // both go into the action topic.
                    var times = SystemProperty.GetProperty(systems[sid], "SystemType");
                    if (times != null)
                    {
                        saSystemType = times.Value;
                    }

                    var sasa = SystemProperty.GetProperty(systems[sid], "ConfiguredSystemName");
                    if (sasa != null)
                    {
                        saSystemName = sasa.Value;
                    }

                    if (string.IsNullOrEmpty(saSystemName) || string.IsNullOrEmpty(saSystemType))
                    {
                        m_logger.LogError("Action {0}, one or more invalid properties, SystemName={1}, SystemType={2}", name, saSystemName, saSystemType);
                        bError = true;
                    }
                }

                if (!bError)
                {
                    // resultTemplates collects the action names in order; l pairs each topic from
                    // MqttClient.CreateActionTopic with the JSON of that action's payload
                    // properties.
                    resultTemplates.Add(configuredActionName);
                    string actionIteration32template = MqttClient.CreateActionTopic(saSystemType, saSystemName, actionType, configuredActionName);
                    l.Add(new System.Tuple<string, string>(actionIteration32template, JsonSerializer.Serialize(new JsonSystemProperties(actionProps))));
                }
            }

            if (bError == false)
            {
                List<S2SRule.S2SAndList> list = new List<S2SRule.S2SAndList>();
                // Each OR condition becomes one S2SAndList whose AND conditions fill in time
                // windows, day and month lists, triggers and value events; an unusable AND
                // condition is logged and adds nothing.
                foreach (OrCondition orlist in theEvent.Conditions)
                {
                    S2SRule.S2SAndList andList = new S2SRule.S2SAndList();
                    foreach (SystemCondition s in orlist.AndConditions)
                    {
                        int conditionSystemId = 0;
                        string conditionEventType = string.Empty;
                        string conditionEventName = string.Empty;
                        IList<string> conditionEventValue = new List<string>();
                        // Trigger stays the operator when the condition has no RelationalOperator
                        // or an empty one; an unknown operator text becomes Undefined, which skips
                        // the whole condition below.
                        RelationalOperator eventOperator = RelationalOperator.Trigger;

                        foreach (SystemProperty item in s.Conditions)
                        {
                            switch (item.Name)
                            {
                                case "SystemId":
                                    if (!int.TryParse(item.Value, out conditionSystemId))
                                    {
                                        conditionSystemId = INVALID_ID;
                                    }
                                    break;

                                case "EventType":
                                    conditionEventType = item.Value;
                                    break;

                                case "EventName":
                                    conditionEventName = item.Value;
                                    break;

                                case "EventValue":
                                    conditionEventValue = item.Values;
                                    break;

                                case "RelationalOperator":
                                    if (string.IsNullOrEmpty(item.Value))
                                    {
                                        break;
                                    }
                                    else if (Enum.TryParse(item.Value, out RelationalOperator result))
                                    {
                                        eventOperator = result;
                                    }
                                    else
                                    {
                                        eventOperator = RelationalOperator.Undefined;
                                    }
                                    break;

                                // Any property name other than the five above sets bError; the
                                // other properties of the condition are still read.
                                default:
                                    bError = true;
                                    break;
                            }
                        }

                        // A usable condition needs an EventType and a defined operator. SystemId 1
                        // goes to the DateTimeDevice handling; other ids need an EventName and an
                        // existing system.
                        if ((!string.IsNullOrEmpty(conditionEventType)) && (eventOperator != RelationalOperator.Undefined))
                        {
                            if (conditionSystemId == 1)
                            {
                                // Check valid for system id 1
                                if (conditionEventValue.Count > 0 && !string.IsNullOrEmpty(conditionEventValue[0]))
                                {
                                    // DateTime conditions need at least one non-empty value.
                                    // EventType is mapped to DateTimeEventTypes by name, and any
                                    // other text becomes None and ends in the default warning.
                                    DateTimeEventTypes et = DateTimeEventTypes.None;
                                    if (!Enum.TryParse(conditionEventType, out et))
                                    {
                                        et = DateTimeEventTypes.None;
                                    }

                                    switch (et)
                                    {
                                        // SystemId=1/EventType=EventTime. EventValue = Eventtime of day "HH:mm:ss"
                                        case DateTimeEventTypes.EventTime:
                                            // Only the first value is used; null means the text
                                            // was not a usable time, and the condition adds
                                            // nothing.
                                            EventTime? time = EventTime.FromString(conditionEventValue[0]);
                                            if (time == null)
                                            {
                                                m_logger.LogWarning("Invalid event time \"{0}\" for a DateTimeDevice", conditionEventValue[0]);
                                                break;
                                            }
                                            switch (eventOperator)
                                            {
                                                // eventtime must be equal
                                                case RelationalOperator.Equal:
                                                    // Equal becomes a one-minute window: start at the
                                                    // given hour and minute, end at the start's
                                                    // MinuteOfTheDay plus one. Seconds in the value are
                                                    // not used by any operator.
                                                    andList.StartTime = new S2SRule.S2SAndList.S2STime(time.Hours, time.Minutes);
                                                    andList.EndTime = new S2SRule.S2SAndList.S2STime(andList.StartTime.MinuteOfTheDay + 1);
                                                    break;

                                                case RelationalOperator.LessThan:
                                                    // eventtime must be later
                                                    andList.StartTime = new S2SRule.S2SAndList.S2STime(time.Hours, time.Minutes);
                                                    break;

                                                case RelationalOperator.GreaterThanOrEqual:
                                                    // eventtime must be earlier
                                                    andList.EndTime = new S2SRule.S2SAndList.S2STime(time.Hours, time.Minutes);
                                                    break;

                                                default:
                                                    // invalid operator
                                                    m_logger.LogWarning("Unhandled eventoperator \"{0}\" for an EventTime type", eventOperator);
                                                    break;
                                            }
                                            break;

                                        // SystemId=1/EventType=EventDayOfMonth. EventValue= Array of days numbers
                                        case DateTimeEventTypes.EventDayOfMonth:
                                            try
                                            {
                                                // Every value must parse as an invariant integer; if
                                                // one fails, the catch leaves DaysInMonth unset for
                                                // this list, so none of the values apply. Example:
                                                // ["1", "15"] gives [1, 15].
                                                List<int> x = new List<int>(conditionEventValue.Select(s => int.Parse(s, CultureInfo.InvariantCulture)));
                                                andList.DaysInMonth = x;
                                            }
                                            catch (ArgumentNullException)
                                            { } // Define the days in month 
                                            catch (FormatException)
                                            { } // Define the days in month 
                                            catch (OverflowException)
                                            { } // Define the days in month 
                                            break;

                                        // SystemId=1/EventType=EventMonth. EventValue= Array of months numbers
                                        case DateTimeEventTypes.EventMonth:
                                            try
                                            {
                                                // Month names map to their enum value with January =
                                                // 0, so ["March", "December"] gives [2, 11].
                                                // Enum.Parse is case-sensitive here and also accepts
                                                // numeric text; any failing value leaves Months
                                                // unset.
                                                List<Month> x = new List<Month>(conditionEventValue.Select(s => (Month)Enum.Parse(typeof(Month), s)).ToList());
                                                andList.Months = x.Select(e => (int)e).ToList();
                                            }
                                            catch (ArgumentNullException)
                                            { } // Define the months
                                            catch (ArgumentException)
                                            { } // Define the months
                                            catch (OverflowException)
                                            { } // Define the months
                                            break;

                                        // SystemId=1/EventType=EventDayOfWeek. EventValue=Array of weekdays numbers. Sunday=0
                                        case DateTimeEventTypes.EventDayOfWeek:
                                            try
                                            {
                                                // Weekday names map with Sunday = 0, so ["Monday",
                                                // "Friday"] gives [1, 5]; any failing value leaves
                                                // DaysInWeek unset.
                                                List<DayOfTheWeek> x = new List<DayOfTheWeek>(conditionEventValue.Select(s => (DayOfTheWeek)Enum.Parse(typeof(DayOfTheWeek), s)).ToList());
                                                andList.DaysInWeek = x.Select(e => (int)e).ToList();
                                            }
                                            catch (ArgumentNullException)
                                            { } // Define the days of the week
                                            catch (ArgumentException)
                                            { } // Define the days of the week
                                            catch (OverflowException)
                                            { } // Define the days of the week
                                            break;

                                        default:
                                            m_logger.LogWarning("Unhandled eventtype \"{0}\" for a DateTimeDevice", conditionEventType);
                                            break;
                                    }
                                }
                                else
                                {
                                    m_logger.LogWarning("Invalid event values for DateTimeDevice. EventType={0}", conditionEventType);
                                }
                            }
                            else if (conditionSystemId > 0 && !string.IsNullOrEmpty(conditionEventName))
                            {
                                // Other devices
                                if (systems.ContainsKey(conditionSystemId))
                                {
                                    // The condition's system supplies type and name for
                                    // MqttClient.CreateEventTopic, which is why
                                    // SetSystemDefinition rebuilds these rules after a rename.
                                    var sa = SystemProperty.GetProperty(systems[conditionSystemId], "SystemType");
                                    var osn = SystemProperty.GetProperty(systems[conditionSystemId], "ConfiguredSystemName");

                                    if (sa != null && osn != null)
                                    {
                                        string otherTopic = MqttClient.CreateEventTopic(sa.Value, osn.Value, conditionEventType, conditionEventName);
                                        // A Trigger condition fires on the topic with an empty
                                        // value; any other operator compares against the first
                                        // EventValue, or an empty string when there is none.
                                        if (eventOperator == RelationalOperator.Trigger)
                                        {
                                            andList.AddTrigger(new S2SRule.S2SEvent(otherTopic, string.Empty, eventOperator));
                                        }
                                        else
                                        {
                                            andList.AddEvent(new S2SRule.S2SEvent(otherTopic, conditionEventValue.Count > 0 && !string.IsNullOrEmpty(conditionEventValue[0]) ? conditionEventValue[0] : string.Empty, eventOperator));
                                        }
                                    }
                                    else
                                    {
                                        m_logger.LogError("Error get event properties, evSystemId=\"{0}\"", conditionSystemId);
                                    }
                                }
                                else
                                {
                                    m_logger.LogError("Error get event properties, evSystemId=\"{0}\" not in event configuration", conditionSystemId);
                                }
                            }
                            else
                            {
                                m_logger.LogError("Invalid event properties. evSystemId=\"{0}\" eventType=\"{1}\" eventName=\"{2}\" eventValue=\"{3}\"", conditionSystemId, conditionEventType, conditionEventName, conditionEventValue.Count > 0 && !string.IsNullOrEmpty(conditionEventValue[0]) ? conditionEventValue[0] : string.Empty);
                            }
                        }
                        else
                        {
                            m_logger.LogError("Invalid event properties. evSystemId=\"{0}\" eventName=\"{1}\"  eventType=\"{2}\" eventValues.Count=\"{3}\"", conditionSystemId, conditionEventName, string.IsNullOrEmpty(conditionEventType) ? "nullOrempty" : conditionEventType, conditionEventValue.Count);
                        }
                    }
                    // The list is added even when all its conditions were rejected, so an OR
                    // branch can end up with nothing in it.
                    list.Add(andList);
                }

                // Create the rule for the specified event
                if (list.Count > 0)
                {
                    // A rule exists only when the event has at least one OR condition; it carries
                    // the event id, the name, the action topic and payload pairs, the OR branches
                    // and the action names.
                    rule = new S2SRule(theEvent.Id, name, l, list, resultTemplates);
                }
            }

            return rule;
        }

        /// <summary>
        /// Returns true if the name contains only valid characters
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static bool IsNameValid(string name)
        {
            // A blank name is invalid; any other name passes unless it contains one of
            // SystemProperty.InvalidCharacters.
            return (string.IsNullOrWhiteSpace(name) == false) && name.IndexOfAny(SystemProperty.InvalidCharacters) < 0;
        }

        /// <summary>
        /// Called when the ruleengine connection changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRuleEngineConnectionChanged(object? sender, RuleEngineConnectionChangedEventArgs e)
        {
            // Runs from the engine's connection callback without m_locker. The flag is stored
            // first so later calls see the new state; the engine and file references are read once
            // into locals, so the checks and calls below use the same objects even if Shutdown
            // clears the fields meanwhile.
            m_bRuleEngineConnected = e.Connected;
            IRuleEngine ruleEngine = m_ruleEngine;
            S2SConfigurationFile configFile = m_configFile;
            if (m_bRuleEngineConnected && ruleEngine != null && configFile != null)
            {
                // On connect every rule is rebuilt from the configuration and replaces what the
                // engine holds; the public event below is raised for both connect and disconnect.
                if (ruleEngine.ResetRules(CreateRules(configFile.Systems, configFile.Actions, configFile.Events)))
                {
                    m_logger.LogDebug("Ruleengine connected, reset all rules to current set");
                }
                else
                {
                    m_logger.LogError("OnRuleEngineConnectionChanged call to m_ruleEngine.ResetRules failed. Current nodered status unkown");
                }
            }
            RuleEngineConnectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// CreateRule casts these values to int, so the order sets the numbers, January 0 to
        /// December 11; the names are also the choices in the EventMonth description.
        /// </summary>
        private enum Month
        {
            January,
            February,
            March,
            April,
            May,
            June,
            July,
            August,
            September,
            October,
            November,
            December,
        }

        /// <summary>
        /// Sunday is 0 through Saturday 6; the names are the choices in the EventDayOfWeek
        /// description and are cast to int for DaysInWeek.
        /// </summary>
        private enum DayOfTheWeek
        {
            Sunday,
            Monday,
            Tuesday,
            Wednesday,
            Thursday,
            Friday,
            Saturday,
        }

        /// <summary>
        /// The names match the TypeDescription names registered for DateTimeDevice, so
        /// Enum.TryParse can map a condition's EventType; None is the fallback for any other type.
        /// </summary>
        private enum DateTimeEventTypes
        {
            None,
            EventTime,
            EventDayOfWeek,
            EventDayOfMonth,
            EventMonth,
        }

        #endregion

    }
}
