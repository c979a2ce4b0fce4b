/*
 * Client proxy for a configuration server. Each public method builds an endpoint path from an
 * operation name and query parameters, serializes any payload, and sends it through the inherited
 * DownloadString or UploadString. It then deserializes the reply into a typed value or a
 * ConfigurationResult. Pushed server events enter through HandleServerSentEvent, which maps each
 * ServerEventType to a typed event object and raises the matching .NET event, or the base license
 * notification. Failures reported by the helpers come back as null, an empty list, -1 or a non-Ok
 * ConfigurationResult, depending on the method, rather than as a separate status channel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;

using Ixdalin.CalnoTor.Utilities;
using Ixdalin.CalnoTor.Utilities.ApplicationProxies;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.Proxies
{
    /// <summary>
    /// Abstract, so a concrete subclass is needed. It inherits the request, serialization and
    /// license plumbing from LicensedApplicationProxy, specialised to ConfigurationResult and
    /// LicenseInformation, and implements IServerCommunication through the public events and
    /// endpoint methods below.
    /// </summary>
    public abstract class ServerCommunicationProxy : LicensedApplicationProxy<ConfigurationResult, LicenseInformation>, IServerCommunication
    {
        /// <summary>
        /// Handed to the base constructor together with the literal "sse". Every endpoint name used
        /// below, such as "GetSystemTypes", is relative and has no leading slash.
        /// </summary>
        private const String WCF_BASE = "wcf/";

        /// <summary>
        /// Protected, so only subclasses can construct it. The logger and baseUrl are forwarded
        /// unchanged, with the fixed path segments this class defines.
        /// </summary>
        protected ServerCommunicationProxy(ILogging logger, Uri baseUrl)
            : base(logger, baseUrl, WCF_BASE, "sse")
        {
        }

        /// <summary>
        /// This override and the two that follow supply the ConfigurationResult values behind the
        /// base hooks of the same names. The generic base can then hand back this class's own enum
        /// for success, an unparseable reply and a failed request.
        /// </summary>
        protected override ConfigurationResult GetConfigurationResultOk()
        {
            return ConfigurationResult.Ok;
        }

        protected override ConfigurationResult GetConfigurationResultUnableToParseResponse()
        {
            return ConfigurationResult.UnableToParseResponse;
        }

        protected override ConfigurationResult GetConfigurationResultRequestFailed()
        {
            return ConfigurationResult.RequestFailed;
        }

        /// <summary>
        /// Dispatcher for pushed events. A null sse is ignored. Any other sse is routed by its
        /// numeric type to exactly one case, or to none.
        /// </summary>
        protected override void HandleServerSentEvent(ServerSentEvent sse)
        {
            if (sse == null)
            {
                return;
            }

            // The raw number is cast to ServerEventType with no range check. A value that names no
            // member still produces an enum value, but no case matches it, so the switch ends and
            // the event is dropped silently.
            ServerEventType serverEventType = (ServerEventType)sse.type.Value;
            // Every case follows the same pattern: wrap sse in the event class for that type, read
            // its payload, and raise the event with ?.Invoke, which does nothing when no handler
            // is attached. Handlers run synchronously inside this call, so an exception from a
            // handler propagates to whoever called HandleServerSentEvent.
            switch (serverEventType)
            {
                case ServerEventType.SystemTypeAdded:
                    SystemTypeAddedEvent systemTypeAddedEvent = new SystemTypeAddedEvent(sse);
                    // Added and Changed system types both carry the full TypeDescription, so
                    // subscribers can replace a cached entry wholesale.
                    SystemTypeAdded?.Invoke(this, new TypeDescriptionEventArgs(systemTypeAddedEvent.Description));
                    break;
                case ServerEventType.SystemTypeChanged:
                    SystemTypeChangedEvent systemTypeChangedEvent = new SystemTypeChangedEvent(sse);
                    SystemTypeChanged?.Invoke(this, new TypeDescriptionEventArgs(systemTypeChangedEvent.Description));
                    break;
                case ServerEventType.SystemTypeDeleted:
                    SystemTypeDeletedEvent systemTypeDeletedEvent = new SystemTypeDeletedEvent(sse);
                    // A deletion carries only the type name, so subscribers must find and remove
                    // their own entry by that name.
                    SystemTypeDeleted?.Invoke(this, new TypeNameEventArgs(systemTypeDeletedEvent.Name));
                    break;
                case ServerEventType.SystemDefinitionAdded:
                    SystemDefinitionAddedEvent systemDefinitionAddedEvent = new SystemDefinitionAddedEvent(sse);
                    SystemDefinitionAdded?.Invoke(this, new SystemDefinitionEventArgs(systemDefinitionAddedEvent.Definition));
                    break;
                case ServerEventType.SystemDefinitionChanged:
                    SystemDefinitionChangedEvent systemDefinitionChangedEvent = new SystemDefinitionChangedEvent(sse);
                    SystemDefinitionChanged?.Invoke(this, new SystemDefinitionEventArgs(systemDefinitionChangedEvent.Definition));
                    break;
                case ServerEventType.SystemDefinitionDeleted:
                    SystemDefinitionDeletedEvent systemDefinitionDeletedEvent = new SystemDefinitionDeletedEvent(sse);
                    // Deletion, unlock, connect, disconnect and connection-failed for system
                    // definitions all use EntityIdEventArgs. Subscribers tell them apart only by
                    // which event fired.
                    SystemDefinitionDeleted?.Invoke(this, new EntityIdEventArgs(systemDefinitionDeletedEvent.SystemId));
                    break;
                case ServerEventType.SystemDefinitionLocked:
                    SystemDefinitionLockedEvent systemDefinitionLockedEvent = new SystemDefinitionLockedEvent(sse);
                    // Lock events are the only ones that pass the ConnectionId alongside the
                    // entity id. The matching Unlocked event carries the id alone.
                    SystemDefinitionLocked?.Invoke(this, new LockEventArgs(systemDefinitionLockedEvent.SystemId, systemDefinitionLockedEvent.ConnectionId));
                    break;
                case ServerEventType.SystemDefinitionUnlocked:
                    SystemDefinitionUnlockedEvent systemDefinitionUnlockedEvent = new SystemDefinitionUnlockedEvent(sse);
                    SystemDefinitionUnlocked?.Invoke(this, new EntityIdEventArgs(systemDefinitionUnlockedEvent.SystemId));
                    break;
                case ServerEventType.SystemDefinitionConnected:
                    SystemDefinitionConnectedEvent systemDefinitionConnectedEvent = new SystemDefinitionConnectedEvent(sse);
                    // Connection-state changes carry only the system id, with no details about the
                    // connection itself.
                    SystemDefinitionConnected?.Invoke(this, new EntityIdEventArgs(systemDefinitionConnectedEvent.SystemId));
                    break;
                case ServerEventType.SystemDefinitionDisconnected:
                    SystemDefinitionDisconnectedEvent systemDefinitionDisconnectedEvent = new SystemDefinitionDisconnectedEvent(sse);
                    SystemDefinitionDisconnected?.Invoke(this, new EntityIdEventArgs(systemDefinitionDisconnectedEvent.SystemId));
                    break;
                case ServerEventType.SystemDefinitionConnectionFailed:
                    SystemDefinitionConnectionFailedEvent systemDefinitionConnectionFailedEvent = new SystemDefinitionConnectionFailedEvent(sse);
                    SystemDefinitionConnectionFailed?.Invoke(this, new EntityIdEventArgs(systemDefinitionConnectionFailedEvent.SystemId));
                    break;
                case ServerEventType.EventTypeAdded:
                    EventTypeAddedEvent eventTypeAddedEvent = new EventTypeAddedEvent(sse);
                    // Event types are scoped to a system, so the args pair the SystemId with the
                    // description. GetEventTypes likewise takes a system definition id.
                    EventTypeAdded?.Invoke(this, new SystemIdTypeDescriptionEventArgs(eventTypeAddedEvent.SystemId, eventTypeAddedEvent.Description));
                    break;
                case ServerEventType.EventTypeChanged:
                    EventTypeChangedEvent eventTypeChangedEvent = new EventTypeChangedEvent(sse);
                    EventTypeChanged?.Invoke(this, new SystemIdTypeDescriptionEventArgs(eventTypeChangedEvent.SystemId, eventTypeChangedEvent.Description));
                    break;
                case ServerEventType.EventTypeDeleted:
                    EventTypeDeletedEvent eventTypeDeletedEvent = new EventTypeDeletedEvent(sse);
                    // Deletion of an event type identifies it by SystemId and name together, since
                    // a name alone is scoped per system here.
                    EventTypeDeleted?.Invoke(this, new SystemIdTypeNameEventArgs(eventTypeDeletedEvent.SystemId, eventTypeDeletedEvent.Name));
                    break;
                case ServerEventType.EventDefinitionAdded:
                    EventDefinitionAddedEvent eventDefinitionAddedEvent = new EventDefinitionAddedEvent(sse);
                    EventDefinitionAdded?.Invoke(this, new EventDefinitionEventArgs(eventDefinitionAddedEvent.Definition));
                    break;
                case ServerEventType.EventDefinitionChanged:
                    EventDefinitionChangedEvent eventDefinitionChangedEvent = new EventDefinitionChangedEvent(sse);
                    EventDefinitionChanged?.Invoke(this, new EventDefinitionEventArgs(eventDefinitionChangedEvent.Definition));
                    break;
                case ServerEventType.EventDefinitionDeleted:
                    EventDefinitionDeletedEvent eventDefinitionDeletedEvent = new EventDefinitionDeletedEvent(sse);
                    // Event definitions are identified by EventId, mirroring how system
                    // definitions use SystemId.
                    EventDefinitionDeleted?.Invoke(this, new EntityIdEventArgs(eventDefinitionDeletedEvent.EventId));
                    break;
                case ServerEventType.EventDefinitionLocked:
                    EventDefinitionLockedEvent eventDefinitionLockedEvent = new EventDefinitionLockedEvent(sse);
                    // As with system definitions, only the lock notification includes the
                    // ConnectionId.
                    EventDefinitionLocked?.Invoke(this, new LockEventArgs(eventDefinitionLockedEvent.EventId, eventDefinitionLockedEvent.ConnectionId));
                    break;
                case ServerEventType.EventDefinitionUnlocked:
                    EventDefinitionUnlockedEvent eventDefinitionUnlockedEvent = new EventDefinitionUnlockedEvent(sse);
                    EventDefinitionUnlocked?.Invoke(this, new EntityIdEventArgs(eventDefinitionUnlockedEvent.EventId));
                    break;
                case ServerEventType.ActionTypeAdded:
                    ActionTypeAddedEvent actionTypeAddedEvent = new ActionTypeAddedEvent(sse);
                    // Action types mirror event types: added, changed and deleted payloads are
                    // keyed by SystemId plus description or name.
                    ActionTypeAdded?.Invoke(this, new SystemIdTypeDescriptionEventArgs(actionTypeAddedEvent.SystemId, actionTypeAddedEvent.Description));
                    break;
                case ServerEventType.ActionTypeChanged:
                    ActionTypeChangedEvent actionTypeChangedEvent = new ActionTypeChangedEvent(sse);
                    ActionTypeChanged?.Invoke(this, new SystemIdTypeDescriptionEventArgs(actionTypeChangedEvent.SystemId, actionTypeChangedEvent.Description));
                    break;
                case ServerEventType.ActionTypeDeleted:
                    ActionTypeDeletedEvent actionTypeDeletedEvent = new ActionTypeDeletedEvent(sse);
                    ActionTypeDeleted?.Invoke(this, new SystemIdTypeNameEventArgs(actionTypeDeletedEvent.SystemId, actionTypeDeletedEvent.Name));
                    break;
                case ServerEventType.ActionDefinitionAdded:
                    ActionDefinitionAddedEvent actionDefinitionAddedEvent = new ActionDefinitionAddedEvent(sse);
                    ActionDefinitionAdded?.Invoke(this, new ActionDefinitionEventArgs(actionDefinitionAddedEvent.Definition));
                    break;
                case ServerEventType.ActionDefinitionChanged:
                    ActionDefinitionChangedEvent actionDefinitionChangedEvent = new ActionDefinitionChangedEvent(sse);
                    ActionDefinitionChanged?.Invoke(this, new ActionDefinitionEventArgs(actionDefinitionChangedEvent.Definition));
                    break;
                case ServerEventType.ActionDefinitionDeleted:
                    ActionDefinitionDeletedEvent actionDefinitionDeletedEvent = new ActionDefinitionDeletedEvent(sse);
                    // Action definitions are identified by ActionId in delete, lock and unlock
                    // notifications.
                    ActionDefinitionDeleted?.Invoke(this, new EntityIdEventArgs(actionDefinitionDeletedEvent.ActionId));
                    break;
                case ServerEventType.ActionDefinitionLocked:
                    ActionDefinitionLockedEvent actionDefinitionLockedEvent = new ActionDefinitionLockedEvent(sse);
                    ActionDefinitionLocked?.Invoke(this, new LockEventArgs(actionDefinitionLockedEvent.ActionId, actionDefinitionLockedEvent.ConnectionId));
                    break;
                case ServerEventType.ActionDefinitionUnlocked:
                    ActionDefinitionUnlockedEvent actionDefinitionUnlockedEvent = new ActionDefinitionUnlockedEvent(sse);
                    ActionDefinitionUnlocked?.Invoke(this, new EntityIdEventArgs(actionDefinitionUnlockedEvent.ActionId));
                    break;
                case ServerEventType.ActivityLogEntryAdded:
                    ActivityLogEntryAddedEvent activityLogEntryAddedEvent = new ActivityLogEntryAddedEvent(sse);
                    // Each pushed log entry is forwarded as-is. Callers that need earlier entries
                    // use GetActivityLog.
                    ActivityLogEntryAdded?.Invoke(this, new SystemLogEntryEventArgs(activityLogEntryAddedEvent.LogEntry));
                    break;
                case ServerEventType.ConfigurationFileChanged:
                    // The event object is built from sse, but none of its data is passed on.
                    // Subscribers receive EventArgs.Empty and must call GetConfigurationFile
                    // themselves to see the new content.
                    new ConfigurationFileChangedEvent(sse);
                    ConfigurationFileChanged?.Invoke(this, EventArgs.Empty);
                    break;
                case ServerEventType.LicensesChanged:
                    // License changes raise no event declared in this class. They are handed to
                    // the base class through NotifyLicensesChanged, which owns license state.
                    new LicensesChangedEvent(sse);
                    NotifyLicensesChanged();
                    break;
            }
        }

        #region SSE handler

        /// <summary>
        /// These events are raised only from HandleServerSentEvent, on the thread that delivers the
        /// server event. They are grouped by entity kind: system types and definitions, event types
        /// and definitions, action types and definitions.
        /// </summary>
        public event EventHandler<TypeDescriptionEventArgs> SystemTypeAdded;
        public event EventHandler<TypeDescriptionEventArgs> SystemTypeChanged;
        public event EventHandler<TypeNameEventArgs> SystemTypeDeleted;
        public event EventHandler<SystemDefinitionEventArgs> SystemDefinitionAdded;
        public event EventHandler<SystemDefinitionEventArgs> SystemDefinitionChanged;
        public event EventHandler<EntityIdEventArgs> SystemDefinitionDeleted;
        public event EventHandler<LockEventArgs> SystemDefinitionLocked;
        public event EventHandler<EntityIdEventArgs> SystemDefinitionUnlocked;
        public event EventHandler<EntityIdEventArgs> SystemDefinitionConnected;
        public event EventHandler<EntityIdEventArgs> SystemDefinitionDisconnected;
        public event EventHandler<EntityIdEventArgs> SystemDefinitionConnectionFailed;

        /// <summary>
        /// Same add/change/delete/lock/unlock shape as the system group, minus the connection-state
        /// events.
        /// </summary>
        public event EventHandler<SystemIdTypeDescriptionEventArgs> EventTypeAdded;
        public event EventHandler<SystemIdTypeDescriptionEventArgs> EventTypeChanged;
        public event EventHandler<SystemIdTypeNameEventArgs> EventTypeDeleted;
        public event EventHandler<EventDefinitionEventArgs> EventDefinitionAdded;
        public event EventHandler<EventDefinitionEventArgs> EventDefinitionChanged;
        public event EventHandler<EntityIdEventArgs> EventDefinitionDeleted;
        public event EventHandler<LockEventArgs> EventDefinitionLocked;
        public event EventHandler<EntityIdEventArgs> EventDefinitionUnlocked;

        /// <summary>
        /// Same shape as the event group, keyed by ActionId instead of EventId.
        /// </summary>
        public event EventHandler<SystemIdTypeDescriptionEventArgs> ActionTypeAdded;
        public event EventHandler<SystemIdTypeDescriptionEventArgs> ActionTypeChanged;
        public event EventHandler<SystemIdTypeNameEventArgs> ActionTypeDeleted;
        public event EventHandler<ActionDefinitionEventArgs> ActionDefinitionAdded;
        public event EventHandler<ActionDefinitionEventArgs> ActionDefinitionChanged;
        public event EventHandler<EntityIdEventArgs> ActionDefinitionDeleted;
        public event EventHandler<LockEventArgs> ActionDefinitionLocked;
        public event EventHandler<EntityIdEventArgs> ActionDefinitionUnlocked;

        /// <summary>
        /// Raised once for each ActivityLogEntryAdded server event.
        /// </summary>
        public event EventHandler<SystemLogEntryEventArgs> ActivityLogEntryAdded;

        /// <summary>
        /// Carries no data; see the ConfigurationFileChanged case in HandleServerSentEvent.
        /// </summary>
        public event EventHandler<EventArgs> ConfigurationFileChanged;

        #endregion

        #region System Configuration

        /// <summary>
        /// All list getters share a three-way outcome. If the download fails, the null initializer
        /// is returned. If it succeeds but the body cannot be deserialized, an empty list is
        /// returned. Otherwise the server's list is returned. Callers must therefore check for null
        /// before treating the result as empty.
        /// </summary>
        public IList<RequiredApplicationInformation> GetRequiredApplications()
        {
            IList<RequiredApplicationInformation> requiredApplications = null;
            ConfigurationResult result;
            // DownloadString reports success or failure through the out result. The returned
            // string is meaningful only when result is Ok.
            String response = DownloadString("GetRequiredApplications", out result);
            if (result == ConfigurationResult.Ok)
            {
                // result is reused here, so it now reflects the parse outcome rather than the
                // download outcome.
                DeserializeResponse<IList<RequiredApplicationInformation>>(response, out result, out requiredApplications);
                if (result != ConfigurationResult.Ok)
                {
                    // A parse failure is flattened to an empty list, which callers cannot tell
                    // apart from a server that truly has no entries.
                    requiredApplications = new List<RequiredApplicationInformation>();
                }
            }
            return requiredApplications;
        }

        #endregion

        #region SystemType Endpoints

        /// <summary>
        /// Same null / empty / populated contract as GetRequiredApplications.
        /// </summary>
        public IList<TypeDescription> GetSystemTypes()
        {
            IList<TypeDescription> systemTypes = null;
            ConfigurationResult result;
            String response = DownloadString("GetSystemTypes", out result);
            if (result == ConfigurationResult.Ok)
            {
                DeserializeResponse<IList<TypeDescription>>(response, out result, out systemTypes);
                if (result != ConfigurationResult.Ok)
                {
                    systemTypes = new List<TypeDescription>();
                }
            }
            return systemTypes;
        }

        #endregion
        #region SystemDefinition Endpoints

        /// <summary>
        /// Returns ids only. Each definition must then be fetched with GetSystemDefinition, one
        /// request per id.
        /// </summary>
        public IList<Int32> GetSystemDefinitions()
        {
            IList<Int32> systemIds = null;
            ConfigurationResult result;
            String response = DownloadString("GetSystemDefinitions", out result);
            if (result == ConfigurationResult.Ok)
            {
                DeserializeResponse<IList<Int32>>(response, out result, out systemIds);
                if (result != ConfigurationResult.Ok)
                {
                    systemIds = new List<Int32>();
                }
            }
            return systemIds;
        }

        /// <summary>
        /// Single-object getters return null on both transport and parse failure, so null carries
        /// no hint of which step failed.
        /// </summary>
        public SystemDefinition GetSystemDefinition(Int32 systemId)
        {
            SystemDefinition systemDefinition = null;
            ConfigurationResult result;
            // InvariantCulture keeps the integer free of culture-specific formatting; for example,
            // systemId 42 always yields "GetSystemDefinition?si=42".
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?si={1}", "GetSystemDefinition", systemId);
            String response = DownloadString(path, out result);
            if (result == ConfigurationResult.Ok)
            {
                DeserializeResponse<SystemDefinition>(response, out result, out systemDefinition);
                if (result != ConfigurationResult.Ok)
                {
                    // Explicitly clears whatever DeserializeResponse left in the out variable on
                    // failure, so a partially parsed object is never returned.
                    systemDefinition = null;
                }
            }
            return systemDefinition;
        }

        /// <summary>
        /// Mutating calls return a layered result. A failed upload returns the transport error. A
        /// reply that cannot be parsed returns the parse error. Otherwise the ConfigurationResult
        /// the server itself sent back is returned. Set also identifies the caller by connectionId.
        /// </summary>
        public ConfigurationResult SetSystemDefinition(String connectionId, Int32 systemId, SystemDefinition definition)
        {
            ConfigurationResult result = default(ConfigurationResult);
            ConfigurationResult error;
            // For connectionId "abc" and systemId 7 this builds "SetSystemDefinition?ci=abc&si=7".
            // The id goes in the query while the definition travels in the body. connectionId is
            // inserted exactly as given.
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}&si={2}", "SetSystemDefinition", connectionId, systemId);
            String requestParameter = SerializeRequest<SystemDefinition>(definition);
            // PUT replaces an existing definition. AddSystemDefinition uses POST with no ids in
            // the path.
            String response = UploadString(path, HttpMethod.Put, requestParameter, out error);
            if (error == ConfigurationResult.Ok)
            {
                // The body of a successful reply is itself a ConfigurationResult, the server's
                // verdict on the change. error now holds only whether that verdict could be
                // parsed.
                DeserializeResponse<ConfigurationResult>(response, out error, out result);
                if (error != ConfigurationResult.Ok)
                {
                    // A parse failure replaces whatever partial value result held, so the caller
                    // sees UnableToParseResponse-style errors rather than a default enum value.
                    result = error;
                }
            }
            else
            {
                // Transport failure skips parsing entirely, because the response string is not
                // meaningful in this case.
                result = error;
            }
            return result;
        }

        /// <summary>
        /// Returns the id the server sends back for a tested definition, or -1 when either the
        /// upload or the parse fails. The 0 initializer is overwritten on every path, so 0 reaches
        /// the caller only if the server sends it.
        /// </summary>
        public Int32 TestSystemDefinition(SystemDefinition definition)
        {
            Int32 systemId = 0;
            ConfigurationResult error;
            String requestParameter = SerializeRequest<SystemDefinition>(definition);
            String response = UploadString("TestSystemDefinition", HttpMethod.Post, requestParameter, out error);
            if (error == ConfigurationResult.Ok)
            {
                // On success systemId is whatever integer the server serialized. Only the error
                // check below distinguishes it from the -1 failure marker.
                DeserializeResponse<Int32>(response, out error, out systemId);
                if (error != ConfigurationResult.Ok)
                {
                    systemId = -1;
                }
            }
            else
            {
                systemId = -1;
            }
            return systemId;
        }

        /// <summary>
        /// Takes no connection id and no target id, unlike Set and Delete. It uses the same layered
        /// result as SetSystemDefinition.
        /// </summary>
        public ConfigurationResult AddSystemDefinition(SystemDefinition definition)
        {
            ConfigurationResult result = default(ConfigurationResult);
            ConfigurationResult error;
            String requestParameter = SerializeRequest<SystemDefinition>(definition);
            String response = UploadString("AddSystemDefinition", HttpMethod.Post, requestParameter, out error);
            if (error == ConfigurationResult.Ok)
            {
                DeserializeResponse<ConfigurationResult>(response, out error, out result);
                if (error != ConfigurationResult.Ok)
                {
                    result = error;
                }
            }
            else
            {
                result = error;
            }
            return result;
        }

        /// <summary>
        /// Both ids go in the query string, and the body is String.Empty. For connectionId "abc"
        /// and systemId 7 the path is "DeleteSystemDefinition?ci=abc&amp;si=7".
        /// </summary>
        public ConfigurationResult DeleteSystemDefinition(String connectionId, Int32 systemId)
        {
            ConfigurationResult result = default(ConfigurationResult);
            ConfigurationResult error;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}&si={2}", "DeleteSystemDefinition", connectionId, systemId);
            // Sent with the HTTP DELETE method. The reply is still parsed as a
            // ConfigurationResult, just like the PUT calls.
            String response = UploadString(path, HttpMethod.Delete, String.Empty, out error);
            if (error == ConfigurationResult.Ok)
            {
                DeserializeResponse<ConfigurationResult>(response, out error, out result);
                if (error != ConfigurationResult.Ok)
                {
                    result = error;
                }
            }
            else
            {
                result = error;
            }
            return result;
        }

        /// <summary>
        /// Bulk calls return only the transport outcome from UploadString. The reply body is
        /// discarded, so any result the server encodes there is not seen. Ok here means only that
        /// the request went through.
        /// </summary>
        public ConfigurationResult DeleteSystemDefinitions(String connectionId, IList<Int32> systemIds)
        {
            ConfigurationResult error;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}", "DeleteSystemDefinitions", connectionId);
            // The ids travel as a serialized list in the POST body, while the connection id stays
            // in the query.
            String requestParameter = SerializeRequest<IList<Int32>>(systemIds);
            UploadString(path, HttpMethod.Post, requestParameter, out error);
            return error;
        }

        /// <summary>
        /// Unlike Delete, the target id is sent as the serialized request body and only the
        /// connection id goes in the query. Result handling is the same layered pattern as
        /// SetSystemDefinition.
        /// </summary>
        public ConfigurationResult LockSystemDefinition(String connectionId, Int32 systemId)
        {
            ConfigurationResult result = default(ConfigurationResult);
            ConfigurationResult error;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}", "LockSystemDefinition", connectionId);
            String requestParameter = SerializeRequest<Int32>(systemId);
            // PUT is used for both lock and unlock; the endpoint name alone selects the operation.
            String response = UploadString(path, HttpMethod.Put, requestParameter, out error);
            if (error == ConfigurationResult.Ok)
            {
                DeserializeResponse<ConfigurationResult>(response, out error, out result);
                if (error != ConfigurationResult.Ok)
                {
                    result = error;
                }
            }
            else
            {
                result = error;
            }
            return result;
        }

        /// <summary>
        /// Mirror of LockSystemDefinition: same path shape and body, different endpoint name.
        /// </summary>
        public ConfigurationResult UnlockSystemDefinition(String connectionId, Int32 systemId)
        {
            ConfigurationResult result = default(ConfigurationResult);
            ConfigurationResult error;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}", "UnlockSystemDefinition", connectionId);
            String requestParameter = SerializeRequest<Int32>(systemId);
            String response = UploadString(path, HttpMethod.Put, requestParameter, out error);
            if (error == ConfigurationResult.Ok)
            {
                DeserializeResponse<ConfigurationResult>(response, out error, out result);
                if (error != ConfigurationResult.Ok)
                {
                    result = error;
                }
            }
            else
            {
                result = error;
            }
            return result;
        }

        /// <summary>
        /// Same bulk contract as DeleteSystemDefinitions: only the transport outcome is returned.
        /// </summary>
        public ConfigurationResult EnableSystemDefinitions(String connectionId, IList<Int32> systemIds)
        {
            ConfigurationResult error;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}", "EnableSystemDefinitions", connectionId);
            String requestParameter = SerializeRequest<IList<Int32>>(systemIds);
            UploadString(path, HttpMethod.Post, requestParameter, out error);
            return error;
        }

        /// <summary>
        /// Same bulk contract; this and EnableSystemDefinitions differ only in the endpoint name.
        /// </summary>
        public ConfigurationResult DisableSystemDefinitions(String connectionId, IList<Int32> systemIds)
        {
            ConfigurationResult error;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}", "DisableSystemDefinitions", connectionId);
            String requestParameter = SerializeRequest<IList<Int32>>(systemIds);
            UploadString(path, HttpMethod.Post, requestParameter, out error);
            return error;
        }


        #endregion

        #region EventType Endpoints

        /// <summary>
        /// Event types are requested per system definition; the id is formatted invariantly into
        /// the si parameter. Same null / empty / populated contract as the other list getters.
        /// </summary>
        public IList<TypeDescription> GetEventTypes(Int32 systemDefinitionId)
        {
            IList<TypeDescription> eventTypes = null;
            ConfigurationResult result;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?si={1}", "GetEventTypes", systemDefinitionId);
            String response = DownloadString(path, out result);
            if (result == ConfigurationResult.Ok)
            {
                DeserializeResponse<IList<TypeDescription>>(response, out result, out eventTypes);
                if (result != ConfigurationResult.Ok)
                {
                    eventTypes = new List<TypeDescription>();
                }
            }
            return eventTypes;
        }

        #endregion
        #region EventDefinition Endpoints

        /// <summary>
        /// Returns event ids only; details come from GetEventDefinition. Same null / empty /
        /// populated contract as the other list getters.
        /// </summary>
        public IList<Int32> GetEventDefinitions()
        {
            IList<Int32> eventIds = null;
            ConfigurationResult result;
            String response = DownloadString("GetEventDefinitions", out result);
            if (result == ConfigurationResult.Ok)
            {
                DeserializeResponse<IList<Int32>>(response, out result, out eventIds);
                if (result != ConfigurationResult.Ok)
                {
                    eventIds = new List<Int32>();
                }
            }
            return eventIds;
        }

        /// <summary>
        /// Same null-on-any-failure contract as GetSystemDefinition, with the id in the ei
        /// parameter.
        /// </summary>
        public EventDefinition GetEventDefinition(Int32 eventId)
        {
            EventDefinition eventDefinition = null;
            ConfigurationResult result;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ei={1}", "GetEventDefinition", eventId);
            String response = DownloadString(path, out result);
            if (result == ConfigurationResult.Ok)
            {
                DeserializeResponse<EventDefinition>(response, out result, out eventDefinition);
                if (result != ConfigurationResult.Ok)
                {
                    eventDefinition = null;
                }
            }
            return eventDefinition;
        }

        /// <summary>
        /// Mirrors SetSystemDefinition, using ei for the event id in the query and a PUT body
        /// carrying the definition.
        /// </summary>
        public ConfigurationResult SetEventDefinition(String connectionId, Int32 eventId, EventDefinition definition)
        {
            ConfigurationResult result = default(ConfigurationResult);
            ConfigurationResult error;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}&ei={2}", "SetEventDefinition", connectionId, eventId);
            String requestParameter = SerializeRequest<EventDefinition>(definition);
            String response = UploadString(path, HttpMethod.Put, requestParameter, out error);
            if (error == ConfigurationResult.Ok)
            {
                DeserializeResponse<ConfigurationResult>(response, out error, out result);
                if (error != ConfigurationResult.Ok)
                {
                    result = error;
                }
            }
            else
            {
                result = error;
            }
            return result;
        }

        /// <summary>
        /// Mirrors AddSystemDefinition: a POST with only the serialized definition and the layered
        /// result.
        /// </summary>
        public ConfigurationResult AddEventDefinition(EventDefinition definition)
        {
            ConfigurationResult result = default(ConfigurationResult);
            ConfigurationResult error;
            String requestParameter = SerializeRequest<EventDefinition>(definition);
            String response = UploadString("AddEventDefinition", HttpMethod.Post, requestParameter, out error);
            if (error == ConfigurationResult.Ok)
            {
                DeserializeResponse<ConfigurationResult>(response, out error, out result);
                if (error != ConfigurationResult.Ok)
                {
                    result = error;
                }
            }
            else
            {
                result = error;
            }
            return result;
        }

        /// <summary>
        /// Mirrors DeleteSystemDefinition: a DELETE with an empty body and both ids in the query.
        /// </summary>
        public ConfigurationResult DeleteEventDefinition(String connectionId, Int32 eventId)
        {
            ConfigurationResult result = default(ConfigurationResult);
            ConfigurationResult error;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}&ei={2}", "DeleteEventDefinition", connectionId, eventId);
            String response = UploadString(path, HttpMethod.Delete, String.Empty, out error);
            if (error == ConfigurationResult.Ok)
            {
                DeserializeResponse<ConfigurationResult>(response, out error, out result);
                if (error != ConfigurationResult.Ok)
                {
                    result = error;
                }
            }
            else
            {
                result = error;
            }
            return result;
        }

        /// <summary>
        /// Bulk delete: the reply body is ignored and only the transport result is returned.
        /// </summary>
        public ConfigurationResult DeleteEventDefinitions(String connectionId, IList<Int32> eventIds)
        {
            ConfigurationResult error;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}", "DeleteEventDefinitions", connectionId);
            String requestParameter = SerializeRequest<IList<Int32>>(eventIds);
            UploadString(path, HttpMethod.Post, requestParameter, out error);
            return error;
        }

        /// <summary>
        /// The event id goes in the PUT body and the connection id in the query, as in
        /// LockSystemDefinition.
        /// </summary>
        public ConfigurationResult LockEventDefinition(String connectionId, Int32 eventId)
        {
            ConfigurationResult result = default(ConfigurationResult);
            ConfigurationResult error;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}", "LockEventDefinition", connectionId);
            String requestParameter = SerializeRequest<Int32>(eventId);
            String response = UploadString(path, HttpMethod.Put, requestParameter, out error);
            if (error == ConfigurationResult.Ok)
            {
                DeserializeResponse<ConfigurationResult>(response, out error, out result);
                if (error != ConfigurationResult.Ok)
                {
                    result = error;
                }
            }
            else
            {
                result = error;
            }
            return result;
        }

        /// <summary>
        /// Mirror of LockEventDefinition with the unlock endpoint.
        /// </summary>
        public ConfigurationResult UnlockEventDefinition(String connectionId, Int32 eventId)
        {
            ConfigurationResult result = default(ConfigurationResult);
            ConfigurationResult error;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}", "UnlockEventDefinition", connectionId);
            String requestParameter = SerializeRequest<Int32>(eventId);
            String response = UploadString(path, HttpMethod.Put, requestParameter, out error);
            if (error == ConfigurationResult.Ok)
            {
                DeserializeResponse<ConfigurationResult>(response, out error, out result);
                if (error != ConfigurationResult.Ok)
                {
                    result = error;
                }
            }
            else
            {
                result = error;
            }
            return result;
        }


        #endregion

        #region ActionType Endpoints

        /// <summary>
        /// Action types are requested per system definition, like event types. A transport failure
        /// gives null; a parse failure gives an empty list.
        /// </summary>
        public IList<TypeDescription> GetActionTypes(Int32 systemDefinitionId)
        {
            IList<TypeDescription> actionTypes = null;
            ConfigurationResult result;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?si={1}", "GetActionTypes", systemDefinitionId);
            String response = DownloadString(path, out result);
            if (result == ConfigurationResult.Ok)
            {
                DeserializeResponse<IList<TypeDescription>>(response, out result, out actionTypes);
                if (result != ConfigurationResult.Ok)
                {
                    actionTypes = new List<TypeDescription>();
                }
            }
            return actionTypes;
        }

        #endregion
        #region ActionDefinition Endpoints

        /// <summary>
        /// Returns action ids only; see GetActionDefinition for the details of each.
        /// </summary>
        public IList<Int32> GetActionDefinitions()
        {
            IList<Int32> actionIds = null;
            ConfigurationResult result;
            String response = DownloadString("GetActionDefinitions", out result);
            if (result == ConfigurationResult.Ok)
            {
                DeserializeResponse<IList<Int32>>(response, out result, out actionIds);
                if (result != ConfigurationResult.Ok)
                {
                    actionIds = new List<Int32>();
                }
            }
            return actionIds;
        }

        /// <summary>
        /// Same null-on-any-failure contract, with the id in the ai parameter.
        /// </summary>
        public ActionDefinition GetActionDefinition(Int32 actionId)
        {
            ActionDefinition actionDefinition = null;
            ConfigurationResult result;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ai={1}", "GetActionDefinition", actionId);
            String response = DownloadString(path, out result);
            if (result == ConfigurationResult.Ok)
            {
                DeserializeResponse<ActionDefinition>(response, out result, out actionDefinition);
                if (result != ConfigurationResult.Ok)
                {
                    actionDefinition = null;
                }
            }
            return actionDefinition;
        }

        /// <summary>
        /// Mirrors SetSystemDefinition, using ai for the action id.
        /// </summary>
        public ConfigurationResult SetActionDefinition(String connectionId, Int32 actionId, ActionDefinition definition)
        {
            ConfigurationResult result = default(ConfigurationResult);
            ConfigurationResult error;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}&ai={2}", "SetActionDefinition", connectionId, actionId);
            String requestParameter = SerializeRequest<ActionDefinition>(definition);
            String response = UploadString(path, HttpMethod.Put, requestParameter, out error);
            if (error == ConfigurationResult.Ok)
            {
                DeserializeResponse<ConfigurationResult>(response, out error, out result);
                if (error != ConfigurationResult.Ok)
                {
                    result = error;
                }
            }
            else
            {
                result = error;
            }
            return result;
        }

        /// <summary>
        /// Sends the definition by POST and returns nothing. The outcome in error is not passed
        /// back, so callers learn of results only through other channels, such as pushed events.
        /// TestSystemDefinition, by contrast, returns an id.
        /// </summary>
        public void TestActionDefinition(ActionDefinition definition)
        {
            ConfigurationResult error;
            String requestParameter = SerializeRequest<ActionDefinition>(definition);
            UploadString("TestActionDefinition", HttpMethod.Post, requestParameter, out error);
        }

        /// <summary>
        /// Mirrors AddSystemDefinition for action definitions.
        /// </summary>
        public ConfigurationResult AddActionDefinition(ActionDefinition definition)
        {
            ConfigurationResult result = default(ConfigurationResult);
            ConfigurationResult error;
            String requestParameter = SerializeRequest<ActionDefinition>(definition);
            String response = UploadString("AddActionDefinition", HttpMethod.Post, requestParameter, out error);
            if (error == ConfigurationResult.Ok)
            {
                DeserializeResponse<ConfigurationResult>(response, out error, out result);
                if (error != ConfigurationResult.Ok)
                {
                    result = error;
                }
            }
            else
            {
                result = error;
            }
            return result;
        }

        /// <summary>
        /// DELETE with an empty body; the connection and action ids go in the query.
        /// </summary>
        public ConfigurationResult DeleteActionDefinition(String connectionId, Int32 actionId)
        {
            ConfigurationResult result = default(ConfigurationResult);
            ConfigurationResult error;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}&ai={2}", "DeleteActionDefinition", connectionId, actionId);
            String response = UploadString(path, HttpMethod.Delete, String.Empty, out error);
            if (error == ConfigurationResult.Ok)
            {
                DeserializeResponse<ConfigurationResult>(response, out error, out result);
                if (error != ConfigurationResult.Ok)
                {
                    result = error;
                }
            }
            else
            {
                result = error;
            }
            return result;
        }

        /// <summary>
        /// Bulk delete: only the transport result is returned, and the reply body is not read.
        /// </summary>
        public ConfigurationResult DeleteActionDefinitions(String connectionId, IList<Int32> actionIds)
        {
            ConfigurationResult error;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}", "DeleteActionDefinitions", connectionId);
            String requestParameter = SerializeRequest<IList<Int32>>(actionIds);
            UploadString(path, HttpMethod.Post, requestParameter, out error);
            return error;
        }

        /// <summary>
        /// The action id is serialized into the PUT body, with the connection id in the query.
        /// </summary>
        public ConfigurationResult LockActionDefinition(String connectionId, Int32 actionId)
        {
            ConfigurationResult result = default(ConfigurationResult);
            ConfigurationResult error;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}", "LockActionDefinition", connectionId);
            String requestParameter = SerializeRequest<Int32>(actionId);
            String response = UploadString(path, HttpMethod.Put, requestParameter, out error);
            if (error == ConfigurationResult.Ok)
            {
                DeserializeResponse<ConfigurationResult>(response, out error, out result);
                if (error != ConfigurationResult.Ok)
                {
                    result = error;
                }
            }
            else
            {
                result = error;
            }
            return result;
        }

        /// <summary>
        /// Mirror of LockActionDefinition with the unlock endpoint.
        /// </summary>
        public ConfigurationResult UnlockActionDefinition(String connectionId, Int32 actionId)
        {
            ConfigurationResult result = default(ConfigurationResult);
            ConfigurationResult error;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}", "UnlockActionDefinition", connectionId);
            String requestParameter = SerializeRequest<Int32>(actionId);
            String response = UploadString(path, HttpMethod.Put, requestParameter, out error);
            if (error == ConfigurationResult.Ok)
            {
                DeserializeResponse<ConfigurationResult>(response, out error, out result);
                if (error != ConfigurationResult.Ok)
                {
                    result = error;
                }
            }
            else
            {
                result = error;
            }
            return result;
        }

        /// <summary>
        /// Bulk enable: only the transport result is returned.
        /// </summary>
        public ConfigurationResult EnableActionDefinitions(String connectionId, IList<Int32> actionIds)
        {
            ConfigurationResult error;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}", "EnableActionDefinitions", connectionId);
            String requestParameter = SerializeRequest<IList<Int32>>(actionIds);
            UploadString(path, HttpMethod.Post, requestParameter, out error);
            return error;
        }

        /// <summary>
        /// Bulk disable: only the transport result is returned.
        /// </summary>
        public ConfigurationResult DisableActionDefinitions(String connectionId, IList<Int32> actionIds)
        {
            ConfigurationResult error;
            String path = String.Format(CultureInfo.InvariantCulture, "{0}?ci={1}", "DisableActionDefinitions", connectionId);
            String requestParameter = SerializeRequest<IList<Int32>>(actionIds);
            UploadString(path, HttpMethod.Post, requestParameter, out error);
            return error;
        }


        #endregion

        #region SystemLogEntry Endpoints

        /// <summary>
        /// The unfiltered overload fetches the log with a plain download. A transport failure gives
        /// null; a parse failure gives an empty list.
        /// </summary>
        public IList<SystemLogEntry> GetActivityLog()
        {
            IList<SystemLogEntry> logEntries = null;
            ConfigurationResult result;
            String response = DownloadString("GetActivityLog", out result);
            if (result == ConfigurationResult.Ok)
            {
                DeserializeResponse<IList<SystemLogEntry>>(response, out result, out logEntries);
                if (result != ConfigurationResult.Ok)
                {
                    logEntries = new List<SystemLogEntry>();
                }
            }
            return logEntries;
        }

        /// <summary>
        /// The filtered overload posts the serialized filter to the same "GetActivityLog" endpoint
        /// name. Only the HTTP method and body distinguish it from the parameterless overload. The
        /// null / empty / populated contract is the same.
        /// </summary>
        public IList<SystemLogEntry> GetActivityLog(ActivityLogFilter filter)
        {
            IList<SystemLogEntry> logEntries = null;
            ConfigurationResult result;
            String requestParameter = SerializeRequest<ActivityLogFilter>(filter);
            // The out parameter is result rather than a separate error variable, because only the
            // list is returned, not a ConfigurationResult.
            String response = UploadString("GetActivityLog", HttpMethod.Post, requestParameter, out result);
            if (result == ConfigurationResult.Ok)
            {
                DeserializeResponse<IList<SystemLogEntry>>(response, out result, out logEntries);
                if (result != ConfigurationResult.Ok)
                {
                    logEntries = new List<SystemLogEntry>();
                }
            }
            return logEntries;
        }

        /// <summary>
        /// The file arrives as a serialized string holding Base64 text, which is decoded to raw
        /// bytes. Null is returned on transport or parse failure; there is no empty-array fallback
        /// as there is for lists.
        /// </summary>
        public Byte[] GetActivityLogFile()
        {
            Byte[] content = null;
            ConfigurationResult result;
            String response = DownloadString("GetActivityLogFile", out result);
            String encodedContent = null;
            if (result == ConfigurationResult.Ok)
            {
                DeserializeResponse<String>(response, out result, out encodedContent);
                if (result == ConfigurationResult.Ok)
                {
                    // Convert.FromBase64String turns "AQID" into the bytes 1, 2, 3. It throws
                    // FormatException for text that is not valid Base64 and ArgumentNullException
                    // for null, and neither is caught here, so both reach the caller.
                    content = Convert.FromBase64String(encodedContent);
                }
                else
                {
                    // Reset to null so a parse failure returns null, the same as a transport
                    // failure.
                    content = null;
                }
            }
            return content;
        }

        #endregion
        #region SystemLogEntryType Endpoints

        /// <summary>
        /// Same null / empty / populated contract as the other list getters.
        /// </summary>
        public IList<SystemTypeProperty> GetActivityLogActionTypes()
        {
            IList<SystemTypeProperty> logActionTypes = null;
            ConfigurationResult result;
            String response = DownloadString("GetActivityLogActionTypes", out result);
            if (result == ConfigurationResult.Ok)
            {
                DeserializeResponse<IList<SystemTypeProperty>>(response, out result, out logActionTypes);
                if (result != ConfigurationResult.Ok)
                {
                    logActionTypes = new List<SystemTypeProperty>();
                }
            }
            return logActionTypes;
        }

        /// <summary>
        /// Counterpart of GetActivityLogActionTypes for the event side of the log.
        /// </summary>
        public IList<SystemTypeProperty> GetActivityLogEventTypes()
        {
            IList<SystemTypeProperty> logEventTypes = null;
            ConfigurationResult result;
            String response = DownloadString("GetActivityLogEventTypes", out result);
            if (result == ConfigurationResult.Ok)
            {
                DeserializeResponse<IList<SystemTypeProperty>>(response, out result, out logEventTypes);
                if (result != ConfigurationResult.Ok)
                {
                    logEventTypes = new List<SystemTypeProperty>();
                }
            }
            return logEventTypes;
        }

        #endregion

        #region ConfigurationFile Endpoints

        /// <summary>
        /// Same Base64-string transport and null-on-failure contract as GetActivityLogFile.
        /// Decoding errors from Convert.FromBase64String propagate to the caller.
        /// </summary>
        public Byte[] GetConfigurationFile()
        {
            Byte[] content = null;
            ConfigurationResult result;
            String response = DownloadString("GetConfigurationFile", out result);
            String encodedContent = null;
            if (result == ConfigurationResult.Ok)
            {
                DeserializeResponse<String>(response, out result, out encodedContent);
                if (result == ConfigurationResult.Ok)
                {
                    content = Convert.FromBase64String(encodedContent);
                }
                else
                {
                    content = null;
                }
            }
            return content;
        }

        /// <summary>
        /// Encodes the bytes as Base64 and sends them by PUT. Convert.ToBase64String throws
        /// ArgumentNullException for a null configFile before any request is made. Otherwise the
        /// layered result applies, as in SetSystemDefinition.
        /// </summary>
        public ConfigurationResult SetConfigurationFile(Byte[] configFile)
        {
            ConfigurationResult result = default(ConfigurationResult);
            ConfigurationResult error;
            // The single "{0}" placeholder yields just "SetConfigurationFile". Unlike other
            // mutating calls, no connection id or other query parameter is sent.
            String path = String.Format(CultureInfo.InvariantCulture, "{0}", "SetConfigurationFile");
            // An empty array encodes to an empty Base64 string and is still uploaded.
            String requestParameter = SerializeRequest<String>(Convert.ToBase64String(configFile));
            String response = UploadString(path, HttpMethod.Put, requestParameter, out error);
            if (error == ConfigurationResult.Ok)
            {
                // As elsewhere, the reply body is the server's ConfigurationResult, and a parse
                // failure replaces it with the parse error.
                DeserializeResponse<ConfigurationResult>(response, out error, out result);
                if (error != ConfigurationResult.Ok)
                {
                    result = error;
                }
            }
            else
            {
                result = error;
            }
            return result;
        }

        #endregion
    }
}
