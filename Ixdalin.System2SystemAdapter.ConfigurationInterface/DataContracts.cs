using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using Ixdalin.CalnoTor.Utilities.ApplicationProxies;
using Ixdalin.CalnoTor.Utilities.WebInterfaces;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface;
#region Enums
/// <summary>
/// The result of a configuration operation.
/// </summary>
[DataContract]
public enum ConfigurationResult
{
    /// <summary>
    /// The operation succeeded.
    /// </summary>
    [EnumMember]
    Ok = 0,
    /// <summary>
    /// The requested entity is unknown.
    /// </summary>
    [EnumMember]
    UnknownEntity = 1,
    /// <summary>
    /// The name is already in use.
    /// </summary>
    [EnumMember]
    DuplicateName = 2,
    /// <summary>
    /// The name contains invalid characters.
    /// </summary>
    [EnumMember]
    InvalidCharactersInName = 3,
    /// <summary>
    /// The list of property values is incomplete.
    /// </summary>
    [EnumMember]
    IncompletePropertyValueList = 4,
    /// <summary>
    /// The configuration file is corrupt.
    /// </summary>
    [EnumMember]
    CorruptConfigurationFile = 5,
    /// <summary>
    /// New credentials are required.
    /// </summary>
    [EnumMember]
    RequestNewCredentials = 6,
    /// <summary>
    /// The system configuration does not match.
    /// </summary>
    [EnumMember]
    UnmatchingSystemConfiguration = 7,
    /// <summary>
    /// An unknown error occurred while processing.
    /// </summary>
    [EnumMember]
    UnknownProcessingError = 8,
    /// <summary>
    /// The Node-RED sub system is not available.
    /// </summary>
    [EnumMember]
    SubSystemNodeRedNotAvailable = 9,
    /// <summary>
    /// The entity is already locked.
    /// </summary>
    [EnumMember]
    AlreadyLocked = 10,
    /// <summary>
    /// The entity is not locked.
    /// </summary>
    [EnumMember]
    NotLocked = 11,
    /// <summary>
    /// The configuration file is locked.
    /// </summary>
    [EnumMember]
    ConfigurationFileLocked = 12,
    /// <summary>
    /// The entity is in use.
    /// </summary>
    [EnumMember]
    EntityInUse = 13,
    /// <summary>
    /// No license is available.
    /// </summary>
    [EnumMember]
    NoLicenseAvailable = 14,
    /// <summary>
    /// The request failed.
    /// </summary>
    [EnumMember]
    RequestFailed = 15,
    /// <summary>
    /// The request timed out.
    /// </summary>
    [EnumMember]
    TimeOut = 16,
    /// <summary>
    /// The response could not be parsed.
    /// </summary>
    [EnumMember]
    UnableToParseResponse = 17
}

/// <summary>
/// Defines the log as it appears in the server's activity log
/// </summary>
[DataContract]
public enum LogEntryType
{
    /// <summary>
    /// The event was triggered
    /// </summary>
    Trigger,
    /// <summary>
    /// The action was triggered
    /// </summary>
    ActionStart,
    /// <summary>
    /// The action was completed
    /// </summary>
    ActionStop
}

#region WebAuthorization
/// <summary>
/// Web authorization enumeration flags.
/// </summary>
[Flags]
public enum WebAuthorizations
{
    /// <summary>
    /// No web authorization
    /// </summary>
    None = 0,

    /// <summary>
    /// Enables the web request to view the system definitions.
    /// </summary>
    ViewSystemDefinitions = 1,

    /// <summary>
    /// Enables the web request to edit the system definitions.
    /// </summary>
    EditSystemDefinitions = 2,

    /// <summary>
    /// Enables the web request to view the triggers.
    /// </summary>
    ViewEventDefinitions = 4,

    /// <summary>
    /// Enables the web request to edit the triggers.
    /// </summary>
    EditEventDefinitions = 8,

    /// <summary>
    /// Enables the web request to view the actions.
    /// </summary>
    ViewActionDefinitions = 16,

    /// <summary>
    /// Enables the web request to edit the actions.
    /// </summary>
    EditActionDefinitions = 32,

    /// <summary>
    /// Enables the web request to view the activity log.
    /// </summary>
    ViewActivityLog = 64,

    /// <summary>
    /// Enables the web request to save the configuration to file
    /// </summary>
    SaveConfiguration = 128,

    /// <summary>
    /// Enables the web request to upload a configuration file
    /// </summary>
    UploadConfiguration = 256,

    /// <summary>
    /// Enables the web request to view the runtime status of the systems / connections
    /// </summary>
    ViewSystemStatus = 512,

    /// <summary>
    /// Enables the web request to view the licenses
    /// </summary>
    ViewLicenses = 1024,

    /// <summary>
    /// Enables the web request to upload and delete licenses
    /// </summary>
    EditLicenses = 2048,

    /// <summary>
    /// Enables the web request to view all items.
    /// </summary>
    ViewAll = ViewSystemDefinitions | ViewEventDefinitions | ViewActionDefinitions | ViewActivityLog | ViewSystemStatus | ViewLicenses,
    /// <summary>
    /// Enables the web request to edit all items.
    /// </summary>
    EditAll = EditSystemDefinitions | EditEventDefinitions | EditActionDefinitions | EditLicenses,

    /// <summary>
    /// Enables the web request to view all items, edit all items and save or upload the configuration.
    /// </summary>
    All = ViewAll | EditAll | SaveConfiguration | UploadConfiguration
}
#endregion //WebAuthorization
#endregion //Enums
/// <summary>
/// This interface carries no [ServiceContract]. Only the [OperationContract] methods it inherits
/// through ISystem2SystemConfiguration form the WCF contract, so the events declared here reach
/// only code that holds this interface directly.
/// </summary>
public interface IServerCommunication :
    ILicensedApplicationCommunication<LicenseInformation>,
    IBaseServerCommunication,
    ILicensedApplicationConfiguration<LicenseInformation>,
    IAuthorizedApplicationConfiguration,
    ISystem2SystemConfiguration
{
    #region Events
    #region System Type Events
    /// <summary>
    /// Triggered when a new system type has been added to the firewall
    /// </summary>
    event EventHandler<TypeDescriptionEventArgs>? SystemTypeAdded;

    /// <summary>
    /// A system type has been changed since the last call of <see cref="ISystem2SystemConfiguration.GetSystemTypes"/>.
    /// </summary>
    event EventHandler<TypeDescriptionEventArgs>? SystemTypeChanged;

    /// <summary>
    /// A system type has been deleted since the last call of <see cref="ISystem2SystemConfiguration.GetSystemTypes"/>.
    /// </summary>
    event EventHandler<TypeNameEventArgs>? SystemTypeDeleted;
    #endregion //System Type Events

    #region System Instance Events
    /// <summary>
    /// A new system instance has been added by another instance of the ConfigurationGUi.
    /// </summary>
    event EventHandler<SystemDefinitionEventArgs>? SystemDefinitionAdded;

    /// <summary>
    /// An existing system instance has been changed by another instance of the ConfigurationGUi.
    /// </summary>
    event EventHandler<SystemDefinitionEventArgs>? SystemDefinitionChanged;

    /// <summary>
    /// An existing system instance has been deleted by another instance of the ConfigurationGUi.
    /// </summary>
    event EventHandler<EntityIdEventArgs>? SystemDefinitionDeleted;

    /// <summary>
    /// An existing system instance has been locked by another instance of the ConfigurationGUi.
    /// </summary>
    event EventHandler<LockEventArgs>? SystemDefinitionLocked;

    /// <summary>
    /// The lock on an existing system instance has been reset by another instance of the ConfigurationGUi.
    /// </summary>
    event EventHandler<EntityIdEventArgs>? SystemDefinitionUnlocked;

    /// <summary>
    /// Triggered when one or multiple connections were started.
    /// </summary>
    event EventHandler<EntityIdEventArgs>? SystemDefinitionConnected;

    /// <summary>
    /// Triggered when one or multiple connections were stopped.
    /// </summary>
    event EventHandler<EntityIdEventArgs>? SystemDefinitionDisconnected;

    /// <summary>
    /// Triggered when one or multiple connections experienced an error.
    /// </summary>
    event EventHandler<EntityIdEventArgs>? SystemDefinitionConnectionFailed;
    #endregion //System Instance Events

    #region Event Type Events
    /// <summary>
    /// A new event type has been added to the firewall.
    /// </summary>
    event EventHandler<SystemIdTypeDescriptionEventArgs>? EventTypeAdded;

    /// <summary>
    /// An event type has been changed since the last call of <see cref="ISystem2SystemConfiguration.GetEventTypes"/>.
    /// </summary>
    event EventHandler<SystemIdTypeDescriptionEventArgs>? EventTypeChanged;

    /// <summary>
    /// An event type has been deleted since the last call of <see cref="ISystem2SystemConfiguration.GetEventTypes"/>.
    /// </summary>
    event EventHandler<SystemIdTypeNameEventArgs>? EventTypeDeleted;
    #endregion //Event Type Events

    #region Event Instance Events
    /// <summary>
    /// A new event definition has been added by another instance of the ConfigurationGUI
    /// </summary>
    event EventHandler<EventDefinitionEventArgs>? EventDefinitionAdded;

    /// <summary>
    /// An event definition has been modified by another instance of the ConfigurationGUI
    /// </summary>
    event EventHandler<EventDefinitionEventArgs>? EventDefinitionChanged;

    /// <summary>
    /// An event definition has been deleted by another instance of the ConfigurationGUI
    /// </summary>
    event EventHandler<EntityIdEventArgs>? EventDefinitionDeleted;

    /// <summary>
    /// An event definition has been locked by another instance of the ConfigurationGUI
    /// </summary>
    event EventHandler<LockEventArgs>? EventDefinitionLocked;

    /// <summary>
    /// The lock of an event definition has been removed by another instance of the ConfigurationGUI
    /// </summary>
    event EventHandler<EntityIdEventArgs>? EventDefinitionUnlocked;
    #endregion //Event Instance Events

    #region Action Type Events
    /// <summary>
    /// A new action type has been added to the firewall.
    /// </summary>
    event EventHandler<SystemIdTypeDescriptionEventArgs>? ActionTypeAdded;

    /// <summary>
    /// An action type has been changed since the last call of <see cref="ISystem2SystemConfiguration.GetActionTypes"/>.
    /// </summary>
    event EventHandler<SystemIdTypeDescriptionEventArgs>? ActionTypeChanged;

    /// <summary>
    /// An action type has been deleted since the last call of <see cref="ISystem2SystemConfiguration.GetActionTypes"/>.
    /// </summary>
    event EventHandler<SystemIdTypeNameEventArgs>? ActionTypeDeleted;
    #endregion //Action Type Events

    #region Action Instance Events
    /// <summary>
    /// A new action definition has been added by another instance of the ConfigurationGUI
    /// </summary>
    event EventHandler<ActionDefinitionEventArgs>? ActionDefinitionAdded;

    /// <summary>
    /// An action definition has been modified by another instance of the ConfigurationGUI
    /// </summary>
    event EventHandler<ActionDefinitionEventArgs>? ActionDefinitionChanged;

    /// <summary>
    /// An action definition has been deleted by another instance of the ConfigurationGUI
    /// </summary>
    event EventHandler<EntityIdEventArgs>? ActionDefinitionDeleted;

    /// <summary>
    /// An action definition has been locked by another instance of the ConfigurationGUI
    /// </summary>
    event EventHandler<LockEventArgs>? ActionDefinitionLocked;

    /// <summary>
    /// The lock of an action definition has been removed by another instance of the ConfigurationGUI
    /// </summary>
    event EventHandler<EntityIdEventArgs>? ActionDefinitionUnlocked;
    #endregion //Action Instance Events

    #region Log Events
    /// <summary>
    /// Triggered when a new log entry has been added
    /// </summary>
    event EventHandler<SystemLogEntryEventArgs>? ActivityLogEntryAdded;
    #endregion //Log Events

    #region Configuration Events
    /// <summary>
    /// Triggered when the configuration file has been changed
    /// </summary>
    event EventHandler<EventArgs>? ConfigurationFileChanged;
    #endregion //Configuration Events
    #endregion //Events
}

/// <summary>
/// This is the interface to the WCF service "System2System ConfigurationInterface".
/// </summary>
[ServiceContract]
public interface ISystem2SystemConfiguration :
    ILicensedApplicationConfiguration<LicenseInformation>,
    IAuthorizedApplicationConfiguration
{
    #region Methods
    #region Versioning
    #endregion //Versioning

    #region Main Configuration
    #region Licensing
    #endregion //Licensing

    #region Authentication
    #endregion //Authentication
    #endregion //Main Configuration
    #region Systems

    /// <summary>
    /// Returns information about the applications which are required.
    /// </summary>
    [OperationContract]
    IList<RequiredApplicationInformation> GetRequiredApplications();

    /// <summary>
    /// Returns all currently available system types, i.e. the connectors.
    /// <b>The connectors provide the actual functionality on the web side.</b>
    /// </summary>
    [OperationContract]
    IList<TypeDescription> GetSystemTypes();

    /// <summary>
    /// Gets all existing Ids of system definitions (instances of the system types).
    /// </summary>
    /// <returns>A list of Ids of all system definitions. Null if no system is defined.</returns>
    [OperationContract]
    IList<int> GetSystemDefinitions();

    /// <summary>
    /// Get a system definition for a given id.
    /// </summary>
    /// <param name="systemId">The id of the system definition for which to retrieve the definition.</param>
    /// <returns>A system definition or null if an entity with the provided systemId does not exist.</returns>
    [OperationContract]
    SystemDefinition? GetSystemDefinition(int systemId);

    /// <summary>
    /// Modify an existing system definition based on systemId.
    /// </summary>
    /// <param name="connectionId">The unique Id each connection has, so each client knows, if multiple web connections are active.</param>
    /// <param name="systemId">The systemId of the system which should be changed.</param>
    /// <param name="definition">The new system definition. The systemId should stay unchanged.</param>
    /// <returns>Result of the operation of type <see cref="ConfigurationResult"/>. </returns>
    [OperationContract]
    ConfigurationResult SetSystemDefinition(string connectionId, int systemId, SystemDefinition definition);

    /// <summary>
    /// Test which is necessary to verify the properties of connection.
    /// </summary>
    /// <param name="definition">The defintion which should be tested.</param>
    /// <returns>An ID which should be bigger than 0 if test was successful. Otherwise a status or errorcode used to verify the system messges.</returns>
    [OperationContract]
    int TestSystemDefinition(SystemDefinition definition);

    /// <summary>
    /// Add a new system definition.
    /// </summary>
    /// <param name="definition">The system definition which should be added.</param>
    /// <returns>New system Id if the result is <see cref="ConfigurationResult.Ok"/> otherwise an error code.</returns>
    [OperationContract]
    ConfigurationResult AddSystemDefinition(SystemDefinition definition);

    /// <summary>
    /// Delete an existing system definition.
    /// </summary>
    /// <param name="connectionId">The unique Id each connection has, so each client knows, if multiple web connections are active.</param>
    /// <param name="systemId">The systemId of the system which should be deleted.</param>
    /// <returns>Result of the operation of type <see cref="ConfigurationResult"/>. </returns>
    [OperationContract]
    ConfigurationResult DeleteSystemDefinition(string connectionId, int systemId);

    /// <summary>
    /// Delete multiple existing system definitions.
    /// </summary>
    /// <param name="connectionId">The unique Id each connection has, so each client knows, if multiple web connections are active.</param>
    /// <param name="systemIds">The list of systemIds of the systems which should be deleted.</param>
    /// <returns><see cref="ConfigurationResult.Ok"/> or <see cref="ConfigurationResult.RequestFailed"/> if the rest webservice returned with an unknown result.</returns>
    [OperationContract]
    ConfigurationResult DeleteSystemDefinitions(string connectionId, IList<int> systemIds);

    /// <summary>
    /// Lock a system definition, so only this client can edit the system.
    /// </summary>
    /// <param name="connectionId">The unique Id of this connection of the calling webclient.</param>
    /// <param name="systemId">The system Id which should be locked.</param>
    /// <returns>Result of the operation of type <see cref="ConfigurationResult"/>. </returns>
    [OperationContract]
    ConfigurationResult LockSystemDefinition(string connectionId, int systemId);

    /// <summary>
    /// Unlocks a former locked system definition.
    /// </summary>
    /// <param name="connectionId">The unique Id of this connection of the calling webclient.</param>
    /// <param name="systemId">The Id of the system which should be unlocked.</param>
    /// <returns>Result of the operation of the type <see cref="ConfigurationResult"/>. </returns>
    [OperationContract]
    ConfigurationResult UnlockSystemDefinition(string connectionId, int systemId);

    /// <summary>
    /// Enable one or more system definitions.
    /// </summary>
    /// <param name="connectionId">The unique Id each connection has, so each client knows, if multiple web connections are active.</param>
    /// <param name="systemIds">The array of systemIds of the systems which should be turned on.</param>
    /// <returns><see cref="ConfigurationResult.Ok"/> or <see cref="ConfigurationResult.RequestFailed"/> if the rest webservice returned with an unknown result.</returns>
    [OperationContract]
    ConfigurationResult EnableSystemDefinitions(string connectionId, IList<int> systemIds);

    /// <summary>
    /// Disable one or more system definitions.
    /// </summary>
    /// <param name="connectionId">The unique Id each connection has, so each client knows, if multiple web connections are active.</param>
    /// <param name="systemIds">The array of systemIds of the systems which should be disabled.</param>
    /// <returns><see cref="ConfigurationResult.Ok"/> or <see cref="ConfigurationResult.RequestFailed"/> if the rest webservice returned with an unknown result.</returns>
    [OperationContract]
    ConfigurationResult DisableSystemDefinitions(string connectionId, IList<int> systemIds);

    #endregion //Systems
    #region Events

    /// <summary>
    /// Returns all event types for a given system Id.
    /// </summary>
    /// <param name="systemId">The systemId of the system for which the events should be read.</param>
    /// <returns>A list of event types. Empty list if a system with that id does not exist or if it provides no event types.</returns>
    [OperationContract]
    IList<TypeDescription> GetEventTypes(int systemId);

    /// <summary>
    /// Gets all existing ids of event definitions (instances of the event types).
    /// </summary>
    /// <returns>A list of all event definition Ids.</returns>
    [OperationContract]
    IList<int> GetEventDefinitions();

    /// <summary>
    /// Get an event definition for a given id.
    /// </summary>
    /// <param name="eventId">The id of the event definition for which to retrieve the definition.</param>
    /// <returns>An event definition or null if an entity with the provided eventId does not exist.</returns>
    [OperationContract]
    EventDefinition? GetEventDefinition(int eventId);

    /// <summary>
    /// Modify an existing event definition based on eventId.
    /// </summary>
    /// <param name="connectionId">The connectionId of the web client connection which should change the action.</param>
    /// <param name="eventId">The eventId of the event which should be changed.</param>
    /// <param name="definition">The new event definition. The eventId should stay unchanged.</param>
    /// <returns>Result of the operation of type <see cref="ConfigurationResult"/>. </returns>
    [OperationContract]
    ConfigurationResult SetEventDefinition(string connectionId, int eventId, EventDefinition definition);

    /// <summary>
    /// Add a new event definition.
    /// </summary>
    /// <param name="definition">The event definition which should be added.</param>
    /// <returns>New event Id if the result is <see cref="ConfigurationResult.Ok"/> otherwise an error code.</returns>
    [OperationContract]
    ConfigurationResult AddEventDefinition(EventDefinition definition);

    /// <summary>
    /// Delete an existing event definition.
    /// </summary>
    /// <param name="connectionId">The unique Id each connection has, so each client knows, if multiple web connections are active.</param>
    /// <param name="eventId">The eventId of the event which should be deleted.</param>
    /// <returns>Result of the operation of type <see cref="ConfigurationResult"/>. </returns>
    [OperationContract]
    ConfigurationResult DeleteEventDefinition(string connectionId, int eventId);

    /// <summary>
    /// Delete multiple existing event definitions.
    /// </summary>
    /// <param name="connectionId">The unique Id each connection has, so each client knows, if multiple web connections are active.</param>
    /// <param name="eventIds">The list of eventIds of the event which should be deleted.</param>
    /// <returns><see cref="ConfigurationResult.Ok"/> or <see cref="ConfigurationResult.RequestFailed"/> if the rest webservice returned with an unknown result.</returns>
    [OperationContract]
    ConfigurationResult DeleteEventDefinitions(string connectionId, IList<int> eventIds);

    /// <summary>
    /// Lock an event definition, so only this client can edit it.
    /// </summary>
    /// <param name="connectionId">The unique Id of this connection of the calling webclient.</param>
    /// <param name="eventId">The event Id which should be locked.</param>
    /// <returns>Result of the operation of type <see cref="ConfigurationResult"/>. </returns>
    [OperationContract]
    ConfigurationResult LockEventDefinition(string connectionId, int eventId);

    /// <summary>
    /// Unlocks a former locked event definition.
    /// </summary>
    /// <param name="connectionId">The unique Id of this connection of the calling webclient.</param>
    /// <param name="eventId">The Id of the event which should be unlocked.</param>
    /// <returns>Result of the operation of the type <see cref="ConfigurationResult"/>. </returns>
    [OperationContract]
    ConfigurationResult UnlockEventDefinition(string connectionId, int eventId);
    #endregion //Events
    #region Actions

    /// <summary>
    /// Returns all action types for a given system Id.
    /// </summary>
    /// <param name="systemId">The systemId of the system for which the actions should be read.</param>
    /// <returns>A list of action types. Empty list if a system with that id does not exist or if it provides no action types.</returns>
    [OperationContract]
    IList<TypeDescription> GetActionTypes(int systemId);

    /// <summary>
    /// Gets all existing ids of action definitions (instances of the action types).
    /// </summary>
    /// <returns>A list of all action definition Ids.</returns>
    [OperationContract]
    IList<int> GetActionDefinitions();

    /// <summary>
    /// Get an action definition for a given id.
    /// </summary>
    /// <param name="actionId">The id of the action definition for which to retrieve the definition.</param>
    /// <returns>An action definition or null if an entity with the provided actionId does not exist.</returns>
    [OperationContract]
    ActionDefinition? GetActionDefinition(int actionId);

    /// <summary>
    /// Modify an existing action definition based on actionId.
    /// </summary>
    /// <param name="connectionId">The connectionId of the web client connection which should change the action.</param>
    /// <param name="actionId">The actionId of the action which should be changed.</param>
    /// <param name="definition">The new action definition. The actionId should stay unchanged.</param>
    /// <returns>Result of the operation of type <see cref="ConfigurationResult"/>. </returns>
    [OperationContract]
    ConfigurationResult SetActionDefinition(string connectionId, int actionId, ActionDefinition definition);

    /// <summary>
    /// Test the properties of an action definition which defines that an action should be triggered when an event was occoured.
    /// </summary>
    /// <param name="definition">The action which should be tested.</param>
    [OperationContract]
    void TestActionDefinition(ActionDefinition definition);

    /// <summary>
    /// Add a new action definition.
    /// </summary>
    /// <param name="definition">The action definition which should be added.</param>
    /// <returns>New action Id if the result is <see cref="ConfigurationResult.Ok"/> otherwise an error code.</returns>
    [OperationContract]
    ConfigurationResult AddActionDefinition(ActionDefinition definition);

    /// <summary>
    /// Delete an existing action definition.
    /// </summary>
    /// <param name="connectionId">The unique Id each connection has, so each client knows, if multiple web connections are active.</param>
    /// <param name="actionId">The actionId of the action which should be deleted.</param>
    /// <returns>Result of the operation of type <see cref="ConfigurationResult"/>. </returns>
    [OperationContract]
    ConfigurationResult DeleteActionDefinition(string connectionId, int actionId);

    /// <summary>
    /// Delete multiple existing action definitions.
    /// </summary>
    /// <param name="connectionId">The unique Id each connection has, so each client knows, if multiple web connections are active.</param>
    /// <param name="actionIds">The list of actionIds of the action which should be deleted.</param>
    /// <returns><see cref="ConfigurationResult.Ok"/> or <see cref="ConfigurationResult.RequestFailed"/> if the rest webservice returned with an unknown result.</returns>
    [OperationContract]
    ConfigurationResult DeleteActionDefinitions(string connectionId, IList<int> actionIds);

    /// <summary>
    /// Lock an action definition, so only this client can edit it.
    /// </summary>
    /// <param name="connectionId">The unique Id of this connection of the calling webclient.</param>
    /// <param name="actionId">The action Id which should be locked.</param>
    /// <returns>Result of the operation of type <see cref="ConfigurationResult"/>. </returns>
    [OperationContract]
    ConfigurationResult LockActionDefinition(string connectionId, int actionId);

    /// <summary>
    /// Unlocks a former locked action definition.
    /// </summary>
    /// <param name="connectionId">The unique Id of this connection of the calling webclient.</param>
    /// <param name="actionId">The Id of the action which should be unlocked.</param>
    /// <returns>Result of the operation of the type <see cref="ConfigurationResult"/>. </returns>
    [OperationContract]
    ConfigurationResult UnlockActionDefinition(string connectionId, int actionId);

    /// <summary>
    /// Enable one or more action definitions.
    /// </summary>
    /// <param name="connectionId">The unique Id each connection has, so each client knows, if multiple web connections are active.</param>
    /// <param name="actionIds">The array of actionIds of the actions which should be turned on.</param>
    /// <returns><see cref="ConfigurationResult.Ok"/> or <see cref="ConfigurationResult.RequestFailed"/> if the rest webservice returned with an unknown result.</returns>
    [OperationContract]
    ConfigurationResult EnableActionDefinitions(string connectionId, IList<int> actionIds);

    /// <summary>
    /// Disable one or more action definitions.
    /// </summary>
    /// <param name="connectionId">The unique Id each connection has, so each client knows, if multiple web connections are active.</param>
    /// <param name="actionIds">The array of actionIds of the actions which should be disabled.</param>
    /// <returns><see cref="ConfigurationResult.Ok"/> or <see cref="ConfigurationResult.RequestFailed"/> if the rest webservice returned with an unknown result.</returns>
    [OperationContract]
    ConfigurationResult DisableActionDefinitions(string connectionId, IList<int> actionIds);
    #endregion //Actions
    #region Activitylog

    /// <summary>
    /// Gets the activity log entries.
    /// </summary>
    /// <returns><see cref="SystemLogEntry"/></returns>
    [OperationContract]
    IList<SystemLogEntry> GetActivityLog();

    /// <summary>
    /// Gets the activity log entries, which match the filter
    /// </summary>
    /// <returns><see cref="SystemLogEntry"/></returns>
    [OperationContract]
    IList<SystemLogEntry> GetActivityLog(ActivityLogFilter filter);

    /// <summary>
    /// Gets a csv file as an array of bytes
    /// </summary>
    [OperationContract]
    byte[] GetActivityLogFile();

    /// <summary>
    /// Gets all action types used in the log
    /// </summary>
    [OperationContract]
    IList<SystemTypeProperty> GetActivityLogActionTypes();

    /// <summary>
    /// Gets all event types used in the log
    /// </summary>
    [OperationContract]
    IList<SystemTypeProperty> GetActivityLogEventTypes();
    #endregion
    #region Configuration

    /// <summary>
    /// Gets the active configuration file as an array of bytes.
    /// </summary>
    [OperationContract]
    byte[] GetConfigurationFile();

    /// <summary>
    /// Sets the configuration file from an array of bytes.
    /// </summary>
    [OperationContract]
    ConfigurationResult SetConfigurationFile(byte[] configFile);
    #endregion //Configuration
    #region SSEEvents
    #endregion //SSEEvents
    #endregion //Methods
}
