/*
 * Serves the adapter's configuration web API under intelligentcontrol/wcf. Its HTTP endpoints
 * cover system, event and action definitions, the activity log, the whole configuration file,
 * licenses and diagnostics, and each one forwards to Program.AdapterServer after a
 * WebAuthorizations check. Editing uses a check-out model held in static dictionaries that every
 * controller instance shares: a client connection locks a definition, changes or deletes it, then
 * unlocks it, and each lock change is broadcast through Program.EventServer. While a whole
 * configuration file is being uploaded, a global flag blocks all per-definition work. Bulk enable,
 * disable and delete run on background threads and report progress as events to the requesting
 * connection.
 */
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.CalnoTor.Utilities.Controllers;
using Ixdalin.CalnoTor.Utilities.Json;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
using Ixdalin.System2SystemAdapter.ConfigurationInterface;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents;
using Ixdalin.System2SystemAdapter.S2SBusinessLogic;
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Text.Json;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Snap.S2SAdapterApplicationTests")]

namespace Ixdalin.System2SystemAdapter.S2SAdapterService
{
    /// <summary>
    /// ApiController plus the class Route make each public action reachable at SERVICE_ROOT
    /// followed by its own Route segment, for example intelligentcontrol/wcf/GetSystemDefinition.
    /// ASP.NET Core creates a controller per request, which is why the lock state below is static
    /// and not kept in instance fields.
    /// </summary>
    [ApiController]
    [Route(SERVICE_ROOT)]
    public class S2SAdapterServiceInstance : AuthorizedController<WebAuthorizations>, ISystem2SystemConfiguration
    {
        /// <summary>
        /// Base route shared by every endpoint in this controller. Changing it moves the whole API
        /// for clients.
        /// </summary>
        private const string SERVICE_ROOT = "intelligentcontrol/wcf";
        /// <summary>
        /// Scope string that ParseAuthorizationScope turns into the read-only set of view
        /// permissions. It must match the incoming scope exactly, because a switch on a string
        /// compares ordinally.
        /// </summary>
        private const string CONFIGURATION_READ_SCOPE = "calnotor-ixdalin-st-intelligentcontrol.web.configuration.r";
        /// <summary>
        /// Scope string that ParseAuthorizationScope turns into WebAuthorizations.All. Any other
        /// scope string maps to None.
        /// </summary>
        private const string CONFIGURATION_READ_WRITE_SCOPE = "calnotor-ixdalin-st-intelligentcontrol.web.configuration.rw";
        /// <summary>
        /// Id written onto an action definition before it is handed to the adapter server by
        /// TestActionDefinition, so a test run does not carry the id of a stored action.
        /// </summary>
        private const int TEST_ACTION_ID = 0;
        /// <summary>
        /// Maps a system definition id to the connection id that holds its edit lock, so each id
        /// has at most one holder. Every read and write of this map goes through s_locker, because
        /// separate request threads and bulk worker threads touch it at the same time.
        /// </summary>
        private static IDictionary<int, string> s_lockedSystemDefinitions = new Dictionary<int, string>();
        /// <summary>
        /// Same holder map as s_lockedSystemDefinitions, keyed by event definition id and guarded
        /// by s_locker.
        /// </summary>
        private static IDictionary<int, string> s_lockedEventDefinitions = new Dictionary<int, string>();
        /// <summary>
        /// Same holder map as s_lockedSystemDefinitions, keyed by action definition id and guarded
        /// by s_locker.
        /// </summary>
        private static IDictionary<int, string> s_lockedActionDefinitions = new Dictionary<int, string>();
        /// <summary>
        /// True only while SetConfigurationFile is replacing the configuration. Every lock, unlock,
        /// set, add and delete path tests it first and answers ConfigurationFileLocked while it is
        /// set.
        /// </summary>
        private static bool s_lockedConfigFile = false;
        /// <summary>
        /// Single monitor object for the three holder maps and the configuration-file flag, so one
        /// critical section can test all four together, as SetConfigurationFile does.
        /// </summary>
        private static object s_locker = new object();

        /// <summary>
        /// Releases every lock held by the given event connection, across all three definition
        /// kinds, and broadcasts an unlocked event for each one so other clients see the
        /// definitions as free again. Ids are compared ordinally, so only an exact match of the
        /// stored connection id is released. If the connection holds nothing, the method sends no
        /// messages.
        /// </summary>
        public static void OnEventConnectionClosed(string connectionId)
        {
            // Freed ids are gathered here so the unlocked events can be sent after s_locker is
            // released, keeping message sending out of the critical section.
            var systemsToUnlock = new List<int>();
            var eventsToUnlock = new List<int>();
            var actionsToUnlock = new List<int>();
            lock (s_locker)
            {
                // Keys are copied with ToList because removing an entry while enumerating the live
                // Keys collection would throw InvalidOperationException.
                foreach (var id in s_lockedSystemDefinitions.Keys.ToList())
                {
                    if (string.Equals(s_lockedSystemDefinitions[id], connectionId, StringComparison.Ordinal))
                    {
                        s_lockedSystemDefinitions.Remove(id);
                        systemsToUnlock.Add(id);
                    }
                }
                foreach (var id in s_lockedEventDefinitions.Keys.ToList())
                {
                    if (string.Equals(s_lockedEventDefinitions[id], connectionId, StringComparison.Ordinal))
                    {
                        s_lockedEventDefinitions.Remove(id);
                        eventsToUnlock.Add(id);
                    }
                }
                foreach (var id in s_lockedActionDefinitions.Keys.ToList())
                {
                    if (string.Equals(s_lockedActionDefinitions[id], connectionId, StringComparison.Ordinal))
                    {
                        s_lockedActionDefinitions.Remove(id);
                        actionsToUnlock.Add(id);
                    }
                }
            }
            // Without an EventServer the locks are still released, but no client receives an
            // unlocked event.
            foreach (var id in systemsToUnlock)
            {
                Program.EventServer?.SendMessage(new SystemDefinitionUnlockedEvent(id), EventClientDestinations.All);
            }
            foreach (var id in eventsToUnlock)
            {
                Program.EventServer?.SendMessage(new EventDefinitionUnlockedEvent(id), EventClientDestinations.All);
            }
            foreach (var id in actionsToUnlock)
            {
                Program.EventServer?.SendMessage(new ActionDefinitionUnlockedEvent(id), EventClientDestinations.All);
            }
        }

        /// <summary>
        /// Builds the client view of one system definition without any authorization check, so
        /// every caller must check permissions first. It returns null when there is no adapter
        /// server or the server knows no such id. Otherwise it stamps the requested id onto the
        /// object and sets lockedBy to the connection that currently holds the lock.
        /// </summary>
        private static SystemDefinition? AuthorizedGetSystemDefinition(int systemId)
        {
            SystemDefinition? systemDefinition = Program.AdapterServer?.GetSystemDefinition(systemId);

            if (systemDefinition != null)
            {
                // The id comes from the request argument, so the returned object always carries
                // the id it was asked for.
                systemDefinition.id = systemId;
                lock (s_locker)
                {
                    // Read under s_locker so that lockedBy reflects one consistent state of the
                    // holder map.
                    if (s_lockedSystemDefinitions.ContainsKey(systemId))
                    {
                        systemDefinition.lockedBy = s_lockedSystemDefinitions[systemId];
                    }
                    else
                    {
                        // Explicitly cleared, so an object that arrives with a lockedBy value
                        // still reports unlocked when no entry exists.
                        systemDefinition.lockedBy = null;
                    }
                }
            }
            return systemDefinition;
        }

        /// <summary>
        /// Writes a system definition only if connectionId currently holds its lock. While an
        /// upload runs it returns ConfigurationFileLocked. A connection that holds no lock,
        /// including the case where nobody holds one, gets NotLocked. With no adapter server the
        /// result stays UnknownProcessingError; otherwise the server's own result is returned. The
        /// lock is not released here, so the caller still has to unlock.
        /// </summary>
        private static ConfigurationResult AuthorizedSetSystemDefinition(string connectionId, int systemId, SystemDefinition? definition)
        {
            ConfigurationResult result = ConfigurationResult.UnknownProcessingError;
            if (!s_lockedConfigFile)
            {
                bool lockedByMe = false;
                lock(s_locker)
                {
                    // Both conditions are needed: ContainsKey guards the indexer, which would
                    // throw KeyNotFoundException for an id that is not locked.
                    lockedByMe = s_lockedSystemDefinitions.ContainsKey(systemId) && string.Equals(s_lockedSystemDefinitions[systemId], connectionId, StringComparison.Ordinal);
                }
                if (lockedByMe)
                {
                    if (Program.AdapterServer != null)
                    {
                         result = Program.AdapterServer.SetSystemDefinition(systemId, definition);
                    }
                }
                else
                {
                    result = ConfigurationResult.NotLocked;
                }
            }
            else
            {
                result = ConfigurationResult.ConfigurationFileLocked;
            }
            return result;
        }

        /// <summary>
        /// Deletes a system definition when connectionId holds its lock, with the same
        /// ConfigurationFileLocked, NotLocked and UnknownProcessingError outcomes as
        /// AuthorizedSetSystemDefinition.
        /// </summary>
        private static ConfigurationResult AuthorizedDeleteSystemDefinition(string connectionId, int systemId)
        {
            ConfigurationResult result = ConfigurationResult.UnknownProcessingError;
            if (!s_lockedConfigFile)
            {
                bool lockedByMe = false;
                lock(s_locker)
                {
                    lockedByMe = s_lockedSystemDefinitions.ContainsKey(systemId) && string.Equals(s_lockedSystemDefinitions[systemId], connectionId, StringComparison.Ordinal);
                }
                if (lockedByMe)
                {
                    if (Program.AdapterServer != null)
                    {
                        result = Program.AdapterServer.DeleteSystemDefinition(systemId);
                        // Only after a successful delete is the lock entry dropped, so a failed
                        // delete leaves the caller still holding the lock. No unlocked event is
                        // broadcast here.
                        if (result == ConfigurationResult.Ok)
                        {
                            lock(s_locker)
                            {
                                s_lockedSystemDefinitions.Remove(systemId);
                            }
                        }
                    }
                }
                else
                {
                    result = ConfigurationResult.NotLocked;
                }
            }
            else
            {
                result = ConfigurationResult.ConfigurationFileLocked;
            }
            return result;
        }

        /// <summary>
        /// Takes the edit lock on a system definition for connectionId. It returns Ok when the lock
        /// is newly taken and also when this connection already holds it; only the first case
        /// records the lock and broadcasts it. It returns AlreadyLocked when another connection
        /// holds the lock, UnknownEntity for a rejected or unknown id, and ConfigurationFileLocked
        /// during an upload. Authorization is the caller's job, as the debug message notes.
        /// </summary>
        private ConfigurationResult AuthorizedLockSystemDefinition(string connectionId, int systemId)
        {
            Logger?.LogDebug("Lock system definition {0} without authorization check", systemId);
            ConfigurationResult result = ConfigurationResult.Ok;
            if (!s_lockedConfigFile)
            {
                // The definition is fetched before s_locker is taken, and it is used only to
                // confirm that the id exists.
                var systemDefinition = AuthorizedGetSystemDefinition(systemId);
                // Ids of 100 or lower are answered with UnknownEntity even when a definition
                // exists. For example, systemId 100 gives UnknownEntity, while 101 with a stored
                // definition goes on to the lock check.
                if (systemId > 100 && systemDefinition != null)
                {
                    lock(s_locker)
                    {
                        // The test and the Add happen inside one s_locker section, so two
                        // connections racing for the same id cannot both succeed: the second one
                        // sees the key and gets AlreadyLocked.
                        if (!s_lockedSystemDefinitions.ContainsKey(systemId))
                        {
                            s_lockedSystemDefinitions.Add(systemId, connectionId);
                            Logger?.LogDebug("System Definition {0} was locked", systemId);

                            // The locked event goes to every client, carrying the holder's
                            // connection id, while s_locker is still held.
                            Program.EventServer?.SendMessage(new SystemDefinitionLockedEvent(systemId, connectionId), EventClientDestinations.All);
                        }
                        else if (!string.Equals(s_lockedSystemDefinitions[systemId], connectionId, StringComparison.Ordinal))
                        {
                            result = ConfigurationResult.AlreadyLocked;
                        }
                    }
                }
                else
                {
                    result = ConfigurationResult.UnknownEntity;
                }
            }
            else
            {
                result = ConfigurationResult.ConfigurationFileLocked;
            }
            return result;
        }

        /// <summary>
        /// Releases a system definition lock, but only for the connection that holds it. Any other
        /// connection, or an id with no lock, gets NotLocked. The same range and existence rules as
        /// locking apply, so an id of 100 or lower gives UnknownEntity.
        /// </summary>
        private ConfigurationResult AuthorizedUnlockSystemDefinition(string connectionId, int systemId)
        {
            Logger?.LogDebug("Unlock system definition {0} without authorization check", systemId);
            ConfigurationResult result = ConfigurationResult.Ok;
            if (!s_lockedConfigFile)
            {
                var systemDefinition = AuthorizedGetSystemDefinition(systemId);
                if (systemId > 100 && systemDefinition != null)
                {
                    lock(s_locker)
                    {
                        if (s_lockedSystemDefinitions.ContainsKey(systemId) && string.Equals(s_lockedSystemDefinitions[systemId], connectionId, StringComparison.Ordinal))
                        {
                            s_lockedSystemDefinitions.Remove(systemId);
                            Logger?.LogDebug("System Definition {0} was unlocked", systemId);

                            Program.EventServer?.SendMessage(new SystemDefinitionUnlockedEvent(systemId), EventClientDestinations.All);
                        }
                        else
                        {
                            result = ConfigurationResult.NotLocked;
                        }
                    }
                }
                else
                {
                    result = ConfigurationResult.UnknownEntity;
                }
            }
            else
            {
                result = ConfigurationResult.ConfigurationFileLocked;
            }
            return result;
        }

        /// <summary>
        /// Shared body of EnableSystemDefinitions and DisableSystemDefinitions. The method returns
        /// Ok at once in every case, including a null list and a caller without
        /// EditSystemDefinitions, where nothing is done. The real outcome reaches the caller only
        /// through BulkProgressEvent messages sent to connectionId.
        /// </summary>
        private ConfigurationResult EnableDisableSystemDefinitions(string connectionId, IList<int>? systemIds, bool enable)
        {
            var result = ConfigurationResult.Ok;
            if (systemIds!=null)
            {
                Logger?.LogDebug("{0}able {1} systems", enable?"En":"Dis", systemIds.Count);
                if (IsAuthorized(WebAuthorizations.EditSystemDefinitions))
                {
                    // Runs as a background thread, so an unfinished batch does not keep the
                    // process alive at shutdown. The lambda captures this controller, connectionId
                    // and the id list, and it keeps using them after the HTTP response has been
                    // sent.
                    Thread configurationUpdater = new Thread(() =>
                                                            {
                                                                var total = 0;
                                                                var numNotLocked = 0;
                                                                var numFailures = 0;
                                                                foreach (var systemId in systemIds)
                                                                {
                                                                    // Each id follows the order fetch, lock, change
                                                                    // Connect, write, unlock. Writing requires the lock,
                                                                    // so skipping the lock step would make every write
                                                                    // return NotLocked.
                                                                    SystemDefinition? definition = AuthorizedGetSystemDefinition(systemId);
                                                                    if (definition != null)
                                                                    {
                                                                        // If the requesting connection already held this
                                                                        // lock, the lock call returns Ok, and the unlock at
                                                                        // the end of this branch releases that earlier lock
                                                                        // as well.
                                                                        var lockResult = AuthorizedLockSystemDefinition(connectionId, systemId);
                                                                        if (lockResult == ConfigurationResult.Ok)
                                                                        {
                                                                            definition.Connect = enable;
                                                                            
                                                                            // The definition fetched before locking is the one
                                                                            // written back, with only Connect changed.
                                                                            lockResult = AuthorizedSetSystemDefinition(connectionId, systemId, definition);
                                                                            if (lockResult != ConfigurationResult.Ok)
                                                                            {
                                                                                numFailures++;
                                                                            }
                                                                            // The unlock runs whether or not the write
                                                                            // succeeded, and its result is ignored.
                                                                            AuthorizedUnlockSystemDefinition(connectionId, systemId);
                                                                        }
                                                                        else
                                                                        {
                                                                            numNotLocked++;
                                                                        }
                                                                    }
                                                                    // total counts every id, including ids with no
                                                                    // definition, which add to neither counter. Example:
                                                                    // for ids 101, 102 and 103, where 102 is held by
                                                                    // another connection and 103 has no definition, the
                                                                    // final message carries Count 3, total 3,
                                                                    // numNotLocked 1, numFailures 0.
                                                                    total++;
                                                                    // A progress message goes out after each id; the one
                                                                    // after the loop repeats the final counts with the
                                                                    // extra true argument marking the batch as finished.
                                                                    Program.EventServer?.SendMessage(new BulkProgressEvent(new ProgressData(systemIds.Count, total, numNotLocked, numFailures)), connectionId);
                                                                }
                                                                Program.EventServer?.SendMessage(new BulkProgressEvent(new ProgressData(systemIds.Count, total, numNotLocked, numFailures, true)), connectionId);
                                                            })
                    {
                        IsBackground = true,
                        Name = "EnableDisableSystemDefinitions"
                    };
                    configurationUpdater.Start();
                }
            }
            return result;
        }

        /// <summary>
        /// Event counterpart of AuthorizedGetSystemDefinition. It converts the server's internal
        /// definition with TranslateToExternal, then stamps the id and the current holder. It
        /// performs no authorization check and has no id range rule.
        /// </summary>
        private static EventDefinition? AuthorizedGetEventDefinition(int eventId)
        {
            EventDefinition? eventDefinition = Program.AdapterServer?.GetEventDefinition(eventId)?.TranslateToExternal();

            if (eventDefinition != null)
            {
                eventDefinition.id = eventId;
                lock (s_locker)
                {
                    if (s_lockedEventDefinitions.ContainsKey(eventId))
                    {
                        eventDefinition.lockedBy = s_lockedEventDefinitions[eventId];
                    }
                    else
                    {
                        eventDefinition.lockedBy = null;
                    }
                }
            }
            return eventDefinition;
        }

        /// <summary>
        /// Deletes an event definition for the lock holder. It has the same outcomes as
        /// AuthorizedDeleteSystemDefinition and drops the lock entry only after the server reports
        /// Ok.
        /// </summary>
        private static ConfigurationResult AuthorizedDeleteEventDefinition(string connectionId, int eventId)
        {
            ConfigurationResult result = ConfigurationResult.UnknownProcessingError;
            if (!s_lockedConfigFile)
            {
                bool lockedByMe = false;
                lock(s_locker)
                {
                    lockedByMe = s_lockedEventDefinitions.ContainsKey(eventId) && string.Equals(s_lockedEventDefinitions[eventId], connectionId, StringComparison.Ordinal);
                }
                if (lockedByMe)
                {
                    if (Program.AdapterServer != null)
                    {
                        result = Program.AdapterServer.DeleteEventDefinition(eventId);
                        if (result == ConfigurationResult.Ok)
                        {
                            lock(s_locker)
                            {
                                s_lockedEventDefinitions.Remove(eventId);
                            }
                        }
                    }
                }
                else
                {
                    result = ConfigurationResult.NotLocked;
                }
            }
            else
            {
                result = ConfigurationResult.ConfigurationFileLocked;
            }
            return result;
        }

        /// <summary>
        /// Takes an event definition lock for connectionId. It behaves like the system version,
        /// including returning Ok with no new event when the connection already holds the lock, but
        /// any existing id is accepted with no lower bound.
        /// </summary>
        private ConfigurationResult AuthorizedLockEventDefinition(string connectionId, int eventId)
        {
            Logger?.LogDebug("Lock event definition {0} without authorization check", eventId);
            ConfigurationResult result = ConfigurationResult.Ok;
            if (!s_lockedConfigFile)
            {
                var eventDefinition = AuthorizedGetEventDefinition(eventId);
                if (eventDefinition != null)
                {
                    lock(s_locker)
                    {
                        if (!s_lockedEventDefinitions.ContainsKey(eventId))
                        {
                            s_lockedEventDefinitions.Add(eventId, connectionId);
                            Logger?.LogDebug("Event Definition {0} was locked", eventId);

                            Program.EventServer?.SendMessage(new EventDefinitionLockedEvent(eventId, connectionId), EventClientDestinations.All);
                        }
                        else if (!string.Equals(s_lockedEventDefinitions[eventId], connectionId, StringComparison.Ordinal))
                        {
                            result = ConfigurationResult.AlreadyLocked;
                        }
                    }
                }
                else
                {
                    result = ConfigurationResult.UnknownEntity;
                }
            }
            else
            {
                result = ConfigurationResult.ConfigurationFileLocked;
            }
            return result;
        }

        /// <summary>
        /// Releases an event definition lock held by connectionId. Unlike the system and action
        /// unlock helpers, it checks EditEventDefinitions itself; when that check fails, it returns
        /// Ok and leaves the lock in place.
        /// </summary>
        private ConfigurationResult AuthorizedUnlockEventDefinition(string connectionId, int eventId)
        {
            Logger?.LogDebug("Unlock event definition {0} without authorization check", eventId);
            ConfigurationResult result = ConfigurationResult.Ok;
            if (IsAuthorized(WebAuthorizations.EditEventDefinitions))
            {
                if (!s_lockedConfigFile)
                {
                    var eventDefinition = AuthorizedGetEventDefinition(eventId);
                    if (eventDefinition != null)
                    {
                        lock(s_locker)
                        {
                            if (s_lockedEventDefinitions.ContainsKey(eventId) && string.Equals(s_lockedEventDefinitions[eventId], connectionId, StringComparison.Ordinal))
                            {
                                s_lockedEventDefinitions.Remove(eventId);
                                Logger?.LogDebug("Event Definition {0} was unlocked", eventId);

                                Program.EventServer?.SendMessage(new EventDefinitionUnlockedEvent(eventId), EventClientDestinations.All);
                            }
                            else
                            {
                                result = ConfigurationResult.NotLocked;
                            }
                        }
                    }
                    else
                    {
                        result = ConfigurationResult.UnknownEntity;
                    }
                }
                else
                {
                    result = ConfigurationResult.ConfigurationFileLocked;
                }
            }
            return result;
        }

        /// <summary>
        /// Action counterpart of AuthorizedGetEventDefinition: it translates the server's action
        /// definition to the external form and stamps the id and the current holder, with no
        /// authorization check.
        /// </summary>
        private static ActionDefinition? AuthorizedGetActionDefinition(int actionId)
        {
            ActionDefinition? actionDefinition = Program.AdapterServer?.GetActionDefinition(actionId)?.TranslateToExternal();

            if (actionDefinition != null)
            {
                actionDefinition.id = actionId;
                lock (s_locker)
                {
                    if (s_lockedActionDefinitions.ContainsKey(actionId))
                    {
                        actionDefinition.lockedBy = s_lockedActionDefinitions[actionId];
                    }
                    else
                    {
                        actionDefinition.lockedBy = null;
                    }
                }
            }
            return actionDefinition;
        }

        /// <summary>
        /// Writes an action definition for the lock holder, translating it to the internal form on
        /// the way in. A null body passes through to the adapter server as null. The outcomes match
        /// AuthorizedSetSystemDefinition.
        /// </summary>
        private static ConfigurationResult AuthorizedSetActionDefinition(string connectionId, int actionId, ActionDefinition? definition)
        {
            ConfigurationResult result = ConfigurationResult.UnknownProcessingError;
            if (!s_lockedConfigFile)
            {
                bool lockedByMe = false;
                lock(s_locker)
                {
                    lockedByMe = s_lockedActionDefinitions.ContainsKey(actionId) && string.Equals(s_lockedActionDefinitions[actionId], connectionId, StringComparison.Ordinal);
                }
                if (lockedByMe)
                {
                    if (Program.AdapterServer != null)
                    {
                         result = Program.AdapterServer.SetActionDefinition(actionId, definition?.TranslateToInternal());
                    }
                }
                else
                {
                    result = ConfigurationResult.NotLocked;
                }
            }
            else
            {
                result = ConfigurationResult.ConfigurationFileLocked;
            }
            return result;
        }

        /// <summary>
        /// Deletes an action definition for the lock holder and clears its lock entry only when the
        /// server reports Ok, as the system and event delete helpers do.
        /// </summary>
        private static ConfigurationResult AuthorizedDeleteActionDefinition(string connectionId, int actionId)
        {
            ConfigurationResult result = ConfigurationResult.UnknownProcessingError;
            if (!s_lockedConfigFile)
            {
                bool lockedByMe = false;
                lock(s_locker)
                {
                    lockedByMe = s_lockedActionDefinitions.ContainsKey(actionId) && string.Equals(s_lockedActionDefinitions[actionId], connectionId, StringComparison.Ordinal);
                }
                if (lockedByMe)
                {
                    if (Program.AdapterServer != null)
                    {
                        result = Program.AdapterServer.DeleteActionDefinition(actionId);
                        if (result == ConfigurationResult.Ok)
                        {
                            lock(s_locker)
                            {
                                s_lockedActionDefinitions.Remove(actionId);
                            }
                        }
                    }
                }
                else
                {
                    result = ConfigurationResult.NotLocked;
                }
            }
            else
            {
                result = ConfigurationResult.ConfigurationFileLocked;
            }
            return result;
        }

        /// <summary>
        /// Takes an action definition lock for connectionId. Any existing id qualifies. It returns
        /// Ok when the lock is new or already held by this connection, AlreadyLocked when another
        /// connection holds it, UnknownEntity when the id is unknown, and ConfigurationFileLocked
        /// during an upload.
        /// </summary>
        private ConfigurationResult AuthorizedLockActionDefinition(string connectionId, int actionId)
        {
            Logger?.LogDebug("Lock action definition {0} without authorization check", actionId);
            ConfigurationResult result = ConfigurationResult.Ok;
            if (!s_lockedConfigFile)
            {
                var actionDefinition = AuthorizedGetActionDefinition(actionId);
                if (actionDefinition != null)
                {
                    lock(s_locker)
                    {
                        if (!s_lockedActionDefinitions.ContainsKey(actionId))
                        {
                            s_lockedActionDefinitions.Add(actionId, connectionId);
                            Logger?.LogDebug("Action Definition {0} was locked", actionId);

                            Program.EventServer?.SendMessage(new ActionDefinitionLockedEvent(actionId, connectionId), EventClientDestinations.All);
                        }
                        else if (!string.Equals(s_lockedActionDefinitions[actionId], connectionId, StringComparison.Ordinal))
                        {
                            result = ConfigurationResult.AlreadyLocked;
                        }
                    }
                }
                else
                {
                    result = ConfigurationResult.UnknownEntity;
                }
            }
            else
            {
                result = ConfigurationResult.ConfigurationFileLocked;
            }
            return result;
        }

        /// <summary>
        /// Releases an action definition lock only for its holder; otherwise it returns NotLocked.
        /// It performs no authorization check of its own.
        /// </summary>
        private ConfigurationResult AuthorizedUnlockActionDefinition(string connectionId, int actionId)
        {
            Logger?.LogDebug("Unlock action definition {0} without authorization check", actionId);
            ConfigurationResult result = ConfigurationResult.Ok;
            if (!s_lockedConfigFile)
            {
                var actionDefinition = AuthorizedGetActionDefinition(actionId);
                if (actionDefinition != null)
                {
                    lock(s_locker)
                    {
                        if (s_lockedActionDefinitions.ContainsKey(actionId) && string.Equals(s_lockedActionDefinitions[actionId], connectionId, StringComparison.Ordinal))
                        {
                            s_lockedActionDefinitions.Remove(actionId);
                            Logger?.LogDebug("Action Definition {0} was unlocked", actionId);

                            Program.EventServer?.SendMessage(new ActionDefinitionUnlockedEvent(actionId), EventClientDestinations.All);
                        }
                        else
                        {
                            result = ConfigurationResult.NotLocked;
                        }
                    }
                }
                else
                {
                    result = ConfigurationResult.UnknownEntity;
                }
            }
            else
            {
                result = ConfigurationResult.ConfigurationFileLocked;
            }
            return result;
        }

        /// <summary>
        /// Action counterpart of EnableDisableSystemDefinitions. It returns Ok immediately, and a
        /// worker thread then locks each action, sets IsEnabled, writes the action back and unlocks
        /// it, reporting the counts to connectionId after each id.
        /// </summary>
        private ConfigurationResult EnableDisableActionDefinitions(string connectionId, IList<int>? actionIds, bool enable)
        {
            var result = ConfigurationResult.Ok;
            if (actionIds!=null)
            {
                Logger?.LogDebug("{0}able {1} actions", enable?"En":"Dis", actionIds.Count);
                if (IsAuthorized(WebAuthorizations.EditActionDefinitions))
                {
                    Thread configurationUpdater = new Thread(() =>
                                                            {
                                                                var total = 0;
                                                                var numNotLocked = 0;
                                                                var numFailures = 0;
                                                                foreach (var actionId in actionIds)
                                                                {
                                                                    ActionDefinition? definition = AuthorizedGetActionDefinition(actionId);
                                                                    if (definition != null)
                                                                    {
                                                                        // An action already locked by another connection is
                                                                        // skipped and counted in numNotLocked, and its
                                                                        // IsEnabled value stays unchanged.
                                                                        var lockResult = AuthorizedLockActionDefinition(connectionId, actionId);
                                                                        if (lockResult == ConfigurationResult.Ok)
                                                                        {
                                                                            // Actions are switched through IsEnabled, while
                                                                            // system definitions are switched through Connect.
                                                                            definition.IsEnabled = enable;
                                                                            
                                                                            lockResult = AuthorizedSetActionDefinition(connectionId, actionId, definition);
                                                                            if (lockResult != ConfigurationResult.Ok)
                                                                            {
                                                                                numFailures++;
                                                                            }
                                                                            // Unlocking runs even after a failed write, so a
                                                                            // failed item does not stay checked out under the
                                                                            // batch's connection.
                                                                            AuthorizedUnlockActionDefinition(connectionId, actionId);
                                                                        }
                                                                        else
                                                                        {
                                                                            numNotLocked++;
                                                                        }
                                                                    }
                                                                    total++;
                                                                    Program.EventServer?.SendMessage(new BulkProgressEvent(new ProgressData(actionIds.Count, total, numNotLocked, numFailures)), connectionId);
                                                                }
                                                                Program.EventServer?.SendMessage(new BulkProgressEvent(new ProgressData(actionIds.Count, total, numNotLocked, numFailures, true)), connectionId);
                                                            })
                    {
                        IsBackground = true,
                        Name = "EnableDisableActionDefinitions"
                    };
                    configurationUpdater.Start();
                }
            }
            return result;
        }

        /// <summary>
        /// Logging for this controller, including the base class, goes through Program.Logger.
        /// </summary>
        protected override ILogging Logger => Program.Logger;
        /// <summary>
        /// The base-class diagnostic switches are tied to this application's permissions: snap
        /// information requires ViewSystemStatus, and diagnostics are tied to the configuration
        /// save and upload permissions.
        /// </summary>
        protected override bool SnapInformationAllowed => IsAuthorized(WebAuthorizations.ViewSystemStatus);
        protected override bool DiagnosticsAllowed => IsAuthorized(WebAuthorizations.SaveConfiguration, WebAuthorizations.UploadConfiguration);
        protected override string ApplicationServiceName => S2SEnvironment.ApplicationServiceName;
        protected override string SnapSystemDataDirectory => S2SEnvironment.SnapSystemDataDirectory;
        /// <summary>
        /// Unit names handed to the base controller as the logbook sources for this application.
        /// </summary>
        protected override IEnumerable<string> LogbookUnits => new string[] { "snap.calnotor-ixdalin-st-intelligentcontrol.driverhandler.service", "snap.calnotor-ixdalin-st-intelligentcontrol.service.service" };

        /// <summary>
        /// Adds application content to a diagnostics archive. The adapter server adds its own
        /// entries first, and then the activity log CSV and the license list JSON are written with
        /// the smallest-size compression. Both are produced by calling this controller's public
        /// GetActivityLogFile and GetLicenses actions, so their permission checks also apply here.
        /// </summary>
        protected override void AddApplicationDiagnosticsInfo(ZipArchive archive)
        {
            Program.AdapterServer?.AddDiagnosticsInfo(archive);

            if (archive != null)
            {
                using (Stream entryStream = archive.CreateEntry("application/activitylog.csv", CompressionLevel.SmallestSize).Open())
                {
                    entryStream.Write(GetActivityLogFile());
                }
                using (Stream entryStream = archive.CreateEntry("application/licenses.json", CompressionLevel.SmallestSize).Open())
                {
                    // The license list is serialized with the shared DiagnosticsController
                    // options, so its JSON matches the format of the base diagnostics output.
                    JsonSerializer.Serialize<IList<LicenseInformation>>(entryStream, GetLicenses(), CalnoTor.Utilities.Controllers.DiagnosticsController.JSON_SERIALIZER_OPTIONS);
                }
            }
        }

        /// <summary>
        /// Maps an access-token scope to permission flags. The read scope yields the six view flags
        /// (system, event and action definitions, activity log, system status and licenses) and
        /// none of the edit, save or upload flags; the read-write scope yields All. Any other
        /// string, including an empty one, yields None.
        /// </summary>
        protected override WebAuthorizations ParseAuthorizationScope(string scope)
        {
            WebAuthorizations result = WebAuthorizations.None;
            switch(scope)
            {
                case CONFIGURATION_READ_SCOPE:
                    result = WebAuthorizations.ViewSystemDefinitions | WebAuthorizations.ViewEventDefinitions | WebAuthorizations.ViewActionDefinitions | WebAuthorizations.ViewActivityLog | WebAuthorizations.ViewSystemStatus | WebAuthorizations.ViewLicenses;
                break;
                case CONFIGURATION_READ_WRITE_SCOPE:
                    result = WebAuthorizations.All;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Tells the base controller that All is the complete permission set for this application.
        /// </summary>
        protected override WebAuthorizations GetAllAuthorizationsValue()
        {
            return WebAuthorizations.All;
        }

        /// <summary>
        /// Reports the caller's permissions to the web front end. The second constructor argument
        /// is true as soon as any flag is granted. Each PageAuthorization pairs a route with a
        /// fixed boolean and two values computed from the caller's flags.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("GetAuthorizations")]
        public CalnoTor.Utilities.Json.Authorizations GetAuthorizations()
        {
            var auth = GetAuthorizations(out bool authInitialized);
            // The overview entry combines flags: its first computed value is true when any of the
            // four view flags is present, and its second when any of the three edit flags is
            // present. For example, the read scope gives true then false.
            return new CalnoTor.Utilities.Json.Authorizations(authInitialized, auth != WebAuthorizations.None, new List<PageAuthorization>()
            {
                new PageAuthorization("/overview",          true,   auth.HasFlag(WebAuthorizations.ViewSystemDefinitions) || auth.HasFlag(WebAuthorizations.ViewEventDefinitions) || auth.HasFlag(WebAuthorizations.ViewActionDefinitions) || auth.HasFlag(WebAuthorizations.ViewActivityLog),  auth.HasFlag(WebAuthorizations.EditSystemDefinitions) || auth.HasFlag(WebAuthorizations.EditEventDefinitions) || auth.HasFlag(WebAuthorizations.EditActionDefinitions)),
                new PageAuthorization("/systems",           false,  auth.HasFlag(WebAuthorizations.ViewSystemDefinitions),                                                                                          auth.HasFlag(WebAuthorizations.EditSystemDefinitions)),
                new PageAuthorization("/events",            false,  auth.HasFlag(WebAuthorizations.ViewEventDefinitions),                                                                                                 auth.HasFlag(WebAuthorizations.EditEventDefinitions)),
                new PageAuthorization("/actions",           false,  auth.HasFlag(WebAuthorizations.ViewActionDefinitions),                                                                                                auth.HasFlag(WebAuthorizations.EditActionDefinitions)),
                new PageAuthorization("/activitylog",       true,   auth.HasFlag(WebAuthorizations.ViewActivityLog),                                                                                            false),
                new PageAuthorization("/licenses",          true,   auth.HasFlag(WebAuthorizations.ViewLicenses),                                                                                           auth.HasFlag(WebAuthorizations.EditLicenses)),
                new PageAuthorization("/saverestore",       true,   auth.HasFlag(WebAuthorizations.SaveConfiguration) || auth.HasFlag(WebAuthorizations.UploadConfiguration),                                  auth.HasFlag(WebAuthorizations.SaveConfiguration) || auth.HasFlag(WebAuthorizations.UploadConfiguration)),
                new PageAuthorization("/advanced-diag",     true,   auth.HasFlag(WebAuthorizations.SaveConfiguration) || auth.HasFlag(WebAuthorizations.UploadConfiguration),                                  auth.HasFlag(WebAuthorizations.SaveConfiguration) || auth.HasFlag(WebAuthorizations.UploadConfiguration)),
                new PageAuthorization("/requiredapps",      true,   auth.HasFlag(WebAuthorizations.ViewSystemStatus),                                                                                   auth.HasFlag(WebAuthorizations.ViewSystemStatus)),
            });
        }


        /// <summary>
        /// List of applications the adapter depends on, taken from a static call on
        /// S2SAdapterServer so it works even without an adapter server instance. It returns null
        /// for callers without ViewSystemStatus.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("GetRequiredApplications")]
        public IList<RequiredApplicationInformation>? GetRequiredApplications()
        {
            IList<RequiredApplicationInformation>? result = null;
            if (IsAuthorized(WebAuthorizations.ViewSystemStatus))
            {
                result = S2SAdapterServer.GetRequiredApplications();
            }
            return result;
        }

        /// <summary>
        /// Describes the available system types, translated to the external form. It returns null
        /// when authorization fails, and otherwise passes whatever the server reports to
        /// TranslateToExternal, which receives null when there is no adapter server.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("GetSystemTypes")]
        public IList<TypeDescription>? GetSystemTypes()
        {
            IList<TypeDescription>? result = null;
            if (IsAuthorized(WebAuthorizations.ViewSystemDefinitions, WebAuthorizations.EditSystemDefinitions))
            {
                result = TypeDescription.TranslateToExternal(Program.AdapterServer?.GetSystemTypes());
            }
            return result;
        }
        
        /// <summary>
        /// Returns only the ids of the stored system definitions; clients fetch each definition
        /// separately through GetSystemDefinition.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("GetSystemDefinitions")]
        public IList<int>? GetSystemDefinitions()
        {
            IList<int>? result = null;
            if (IsAuthorized(WebAuthorizations.ViewSystemDefinitions, WebAuthorizations.EditSystemDefinitions))
            {
                result = Program.AdapterServer?.GetSystemDefinitions();
            }
            return result;
        }

        /// <summary>
        /// Reads one system definition together with its current lock holder, with the id taken
        /// from query parameter si. It returns null when authorization fails or the id is unknown.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("GetSystemDefinition")]
        public SystemDefinition? GetSystemDefinition([FromQuery(Name = "si")] int systemId)
        {
            SystemDefinition? result = null;
            if (IsAuthorized(WebAuthorizations.ViewSystemDefinitions, WebAuthorizations.EditSystemDefinitions))
            {
                result = AuthorizedGetSystemDefinition(systemId);
            }
            return result;
        }

        /// <summary>
        /// Saves a system definition through AuthorizedSetSystemDefinition, with the connection id
        /// in query parameter ci and the definition in the body. A client must lock the definition
        /// first and unlock it afterwards; this call alone returns NotLocked.
        /// </summary>
        [HttpPut]
        [RequestSizeLimit(10000)]
        [Route("SetSystemDefinition")]
        public ConfigurationResult SetSystemDefinition([FromQuery(Name = "ci")] string connectionId, [FromQuery(Name = "si")] int systemId, [FromBody] SystemDefinition? definition)
        {
            ConfigurationResult result = ConfigurationResult.UnknownProcessingError;
            if (IsAuthorized(WebAuthorizations.EditSystemDefinitions))
            {
                result = AuthorizedSetSystemDefinition(connectionId, systemId, definition);
            }
            return result;
        }

        /// <summary>
        /// Passes an unsaved definition to the adapter server for a test and returns the server's
        /// integer result. The value -1 is returned when the caller lacks EditSystemDefinitions or
        /// there is no adapter server.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(10000)]
        [Route("TestSystemDefinition")]
        public int TestSystemDefinition([FromBody] SystemDefinition? definition)
        {
            var result = -1;
            if (IsAuthorized(WebAuthorizations.EditSystemDefinitions))
            {
                if (Program.AdapterServer != null)
                {
                    result = Program.AdapterServer.TestSystemDefinition(definition);
                }
            }
            return result;
        }

        /// <summary>
        /// Adds a new system definition. No lock is needed because no id exists yet, but a running
        /// configuration upload still blocks the add with ConfigurationFileLocked.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(10000)]
        [Route("AddSystemDefinition")]
        public ConfigurationResult AddSystemDefinition([FromBody] SystemDefinition? definition)
        {
            ConfigurationResult result = ConfigurationResult.UnknownProcessingError;
            if (IsAuthorized(WebAuthorizations.EditSystemDefinitions))
            {
                if (!s_lockedConfigFile)
                {
                    if (Program.AdapterServer != null)
                    {
                        result = Program.AdapterServer.AddSystemDefinition(definition);
                    }
                }
                else
                {
                    result = ConfigurationResult.ConfigurationFileLocked;
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes one system definition through AuthorizedDeleteSystemDefinition. The caller must
        /// hold the lock, and a successful delete releases it.
        /// </summary>
        [HttpDelete]
        [RequestSizeLimit(1000)]
        [Route("DeleteSystemDefinition")]
        public ConfigurationResult DeleteSystemDefinition([FromQuery(Name = "ci")] string connectionId, [FromQuery(Name = "si")] int systemId)
        {
            ConfigurationResult result = ConfigurationResult.UnknownProcessingError;
            if (IsAuthorized(WebAuthorizations.EditSystemDefinitions))
            {
                result = AuthorizedDeleteSystemDefinition(connectionId, systemId);
            }
            return result;
        }

        /// <summary>
        /// Deletes many system definitions on a background thread and returns Ok at once, even for
        /// a null list or an unauthorized caller. Progress and final counts are sent to
        /// connectionId as BulkProgressEvent messages.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(1000000)]
        [Route("DeleteSystemDefinitions")]
        public ConfigurationResult DeleteSystemDefinitions([FromQuery(Name = "ci")] string connectionId, [FromBody] IList<int>? systemIds)
        {
            var result = ConfigurationResult.Ok;
            if (systemIds!=null)
            {
                Logger?.LogDebug("Delete configuration of {0} systems", systemIds.Count);
                if (IsAuthorized(WebAuthorizations.EditSystemDefinitions))
                {
                    Thread configurationUpdater = new Thread(() =>
                                                            {
                                                                var total = 0;
                                                                var numNotLocked = 0;
                                                                var numFailures = 0;
                                                                foreach (var systemId in systemIds)
                                                                {
                                                                    // Unlike the enable and disable path, this loop does
                                                                    // not fetch the definition first. An unknown id, an
                                                                    // id of 100 or lower, or one held by another
                                                                    // connection makes the lock fail and is counted in
                                                                    // numNotLocked. For example, ids 50 and 150, with
                                                                    // 150 deletable, end with numNotLocked 1 and
                                                                    // numFailures 0.
                                                                    var lockResult = AuthorizedLockSystemDefinition(connectionId, systemId);
                                                                    if (lockResult == ConfigurationResult.Ok)
                                                                    {
                                                                        // A successful delete drops the lock entry inside
                                                                        // the delete helper. A failed delete is unlocked
                                                                        // here explicitly, so a failed item does not stay
                                                                        // locked by the batch's connection.
                                                                        lockResult = AuthorizedDeleteSystemDefinition(connectionId, systemId);
                                                                        if (lockResult != ConfigurationResult.Ok)
                                                                        {
                                                                            AuthorizedUnlockSystemDefinition(connectionId, systemId);
                                                                            numFailures++;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        numNotLocked++;
                                                                    }
                                                                    total++;
                                                                    Program.EventServer?.SendMessage(new BulkProgressEvent(new ProgressData(systemIds.Count, total, numNotLocked, numFailures)), connectionId);
                                                                }
                                                                Program.EventServer?.SendMessage(new BulkProgressEvent(new ProgressData(systemIds.Count, total, numNotLocked, numFailures, true)), connectionId);
                                                            })
                    {
                        IsBackground = true,
                        Name = "DeleteSystemDefinitions"
                    };
                    configurationUpdater.Start();
                }
            }
            return result;
        }

        /// <summary>
        /// Locks one system definition for the connection in query parameter ci, with the id sent
        /// as a bare JSON number in the body. A caller without EditSystemDefinitions gets Ok back
        /// and no lock is taken.
        /// </summary>
        [HttpPut]
        [RequestSizeLimit(1000)]
        [Route("LockSystemDefinition")]
        public ConfigurationResult LockSystemDefinition([FromQuery(Name = "ci")] string connectionId, [FromBody] int systemId)
        {
            Logger?.LogDebug("Lock system definition {0}", systemId);
            ConfigurationResult result = ConfigurationResult.Ok;
            if (IsAuthorized(WebAuthorizations.EditSystemDefinitions))
            {
                result = AuthorizedLockSystemDefinition(connectionId, systemId);
            }
            return result;
        }

        /// <summary>
        /// Releases a system definition lock; the same body and query layout as
        /// LockSystemDefinition applies. It returns NotLocked unless connectionId is the current
        /// holder.
        /// </summary>
        [HttpPut]
        [RequestSizeLimit(1000)]
        [Route("UnlockSystemDefinition")]
        public ConfigurationResult UnlockSystemDefinition([FromQuery(Name = "ci")] string connectionId, [FromBody] int systemId)
        {
            Logger?.LogDebug("Unlock system definition {0}", systemId);
            ConfigurationResult result = ConfigurationResult.Ok;
            if (IsAuthorized(WebAuthorizations.EditSystemDefinitions))
            {
                result = AuthorizedUnlockSystemDefinition(connectionId, systemId);
            }
            return result;
        }

        /// <summary>
        /// Route for switching many system definitions on; the work runs on the shared enable and
        /// disable worker.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(1000000)]
        [Route("EnableSystemDefinitions")]
        public ConfigurationResult EnableSystemDefinitions([FromQuery(Name = "ci")] string connectionId, [FromBody] IList<int>? systemIds)
        {
            return EnableDisableSystemDefinitions(connectionId, systemIds, true);
        }

        /// <summary>
        /// Route for switching many system definitions off; it is the same worker with enable set
        /// to false.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(1000000)]
        [Route("DisableSystemDefinitions")]
        public ConfigurationResult DisableSystemDefinitions([FromQuery(Name = "ci")] string connectionId, [FromBody] IList<int>? systemIds)
        {
            return EnableDisableSystemDefinitions(connectionId, systemIds, false);
        }

        /// <summary>
        /// Lists the event types offered for the system definition given in query parameter si,
        /// translated to the external form.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("GetEventTypes")]
        public IList<TypeDescription>? GetEventTypes([FromQuery(Name = "si")] int systemDefinitionId)
        {
            IList<TypeDescription>? result = null;
            if (IsAuthorized(WebAuthorizations.ViewEventDefinitions, WebAuthorizations.EditEventDefinitions))
            {
                result = TypeDescription.TranslateToExternal(Program.AdapterServer?.GetEventTypes(systemDefinitionId));
            }
            return result;
        }
        
        /// <summary>
        /// Ids of all stored event definitions, or null without view or edit permission for events.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("GetEventDefinitions")]
        public IList<int>? GetEventDefinitions()
        {
            IList<int>? result = null;
            if (IsAuthorized(WebAuthorizations.ViewEventDefinitions, WebAuthorizations.EditEventDefinitions))
            {
                result = Program.AdapterServer?.GetEventDefinitions();
            }
            return result;
        }

        /// <summary>
        /// Builds the same client view as AuthorizedGetEventDefinition, with the id stamped and
        /// lockedBy taken from the holder map, but does so inline after the permission check.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("GetEventDefinition")]
        public EventDefinition? GetEventDefinition([FromQuery(Name = "ei")] int eventId)
        {
            EventDefinition? result = null;
            if (IsAuthorized(WebAuthorizations.ViewEventDefinitions, WebAuthorizations.EditEventDefinitions))
            {
                result = Program.AdapterServer?.GetEventDefinition(eventId)?.TranslateToExternal();

                if (result != null)
                {
                    result.id = eventId;
                    lock (s_locker)
                    {
                        if (s_lockedEventDefinitions.ContainsKey(eventId))
                        {
                            result.lockedBy = s_lockedEventDefinitions[eventId];
                        }
                        else
                        {
                            result.lockedBy = null;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Saves an event definition for the connection that holds its lock. The same holder check
        /// used by the set helpers is done inline here, and the body is translated to the internal
        /// form before the server call.
        /// </summary>
        [HttpPut]
        [RequestSizeLimit(100000)]
        [Route("SetEventDefinition")]
        public ConfigurationResult SetEventDefinition([FromQuery(Name = "ci")] string connectionId, [FromQuery(Name = "ei")] int eventId, [FromBody] EventDefinition? definition)
        {
            ConfigurationResult result = ConfigurationResult.UnknownProcessingError;
            if (IsAuthorized(WebAuthorizations.EditEventDefinitions))
            {
                if (!s_lockedConfigFile)
                {
                    bool lockedByMe = false;
                    lock(s_locker)
                    {
                        // ContainsKey comes first so the indexer is never used for an id that has
                        // no lock entry.
                        lockedByMe = s_lockedEventDefinitions.ContainsKey(eventId) && string.Equals(s_lockedEventDefinitions[eventId], connectionId, StringComparison.Ordinal);
                    }
                    if (lockedByMe)
                    {
                        if (Program.AdapterServer != null)
                        {
                            result = Program.AdapterServer.SetEventDefinition(eventId, definition?.TranslateToInternal());
                        }
                    }
                    else
                    {
                        result = ConfigurationResult.NotLocked;
                    }
                }
                else
                {
                    result = ConfigurationResult.ConfigurationFileLocked;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds a new event definition. No lock is required, but a running configuration upload
        /// still blocks it.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(100000)]
        [Route("AddEventDefinition")]
        public ConfigurationResult AddEventDefinition([FromBody] EventDefinition? definition)
        {
            ConfigurationResult result = ConfigurationResult.UnknownProcessingError;
            if (IsAuthorized(WebAuthorizations.EditEventDefinitions))
            {
                if (!s_lockedConfigFile)
                {
                    if (Program.AdapterServer != null)
                    {
                        result = Program.AdapterServer.AddEventDefinition(definition?.TranslateToInternal());
                    }
                }
                else
                {
                    result = ConfigurationResult.ConfigurationFileLocked;
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes one event definition through AuthorizedDeleteEventDefinition; the caller must
        /// hold the lock.
        /// </summary>
        [HttpDelete]
        [RequestSizeLimit(1000)]
        [Route("DeleteEventDefinition")]
        public ConfigurationResult DeleteEventDefinition([FromQuery(Name = "ci")] string connectionId, [FromQuery(Name = "ei")] int eventId)
        {
            ConfigurationResult result = ConfigurationResult.UnknownProcessingError;
            if (IsAuthorized(WebAuthorizations.EditEventDefinitions))
            {
                result = AuthorizedDeleteEventDefinition(connectionId, eventId);
            }
            return result;
        }

        /// <summary>
        /// Event counterpart of DeleteSystemDefinitions: it returns Ok at once, then locks and
        /// deletes each id on a worker thread and reports progress to connectionId.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(1000000)]
        [Route("DeleteEventDefinitions")]
        public ConfigurationResult DeleteEventDefinitions([FromQuery(Name = "ci")] string connectionId, [FromBody] IList<int>? eventIds)
        {
            var result = ConfigurationResult.Ok;
            if (eventIds!=null)
            {
                Logger?.LogDebug("Delete configuration of {0} events", eventIds.Count);
                if (IsAuthorized(WebAuthorizations.EditEventDefinitions))
                {
                    Thread configurationUpdater = new Thread(() =>
                                                            {
                                                                var total = 0;
                                                                var numNotLocked = 0;
                                                                var numFailures = 0;
                                                                foreach (var eventId in eventIds)
                                                                {
                                                                    var lockResult = AuthorizedLockEventDefinition(connectionId, eventId);
                                                                    if (lockResult == ConfigurationResult.Ok)
                                                                    {
                                                                        lockResult = AuthorizedDeleteEventDefinition(connectionId, eventId);
                                                                        if (lockResult != ConfigurationResult.Ok)
                                                                        {
                                                                            // This unlock goes through
                                                                            // AuthorizedUnlockEventDefinition, which checks
                                                                            // EditEventDefinitions again on the worker thread.
                                                                            AuthorizedUnlockEventDefinition(connectionId, eventId);
                                                                            numFailures++;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        numNotLocked++;
                                                                    }
                                                                    total++;
                                                                    Program.EventServer?.SendMessage(new BulkProgressEvent(new ProgressData(eventIds.Count, total, numNotLocked, numFailures)), connectionId);
                                                                }
                                                                Program.EventServer?.SendMessage(new BulkProgressEvent(new ProgressData(eventIds.Count, total, numNotLocked, numFailures, true)), connectionId);
                                                            })
                    {
                        IsBackground = true,
                        Name = "DeleteEventDefinitions"
                    };
                    configurationUpdater.Start();
                }
            }
            return result;
        }

        /// <summary>
        /// Locks one event definition for the connection in query parameter ci, with the id in the
        /// body. Without EditEventDefinitions the result is Ok and no lock is taken.
        /// </summary>
        [HttpPut]
        [RequestSizeLimit(1000)]
        [Route("LockEventDefinition")]
        public ConfigurationResult LockEventDefinition([FromQuery(Name = "ci")] string connectionId, [FromBody] int eventId)
        {
            Logger?.LogDebug("Lock event definition {0}", eventId);
            ConfigurationResult result = ConfigurationResult.Ok;
            if (IsAuthorized(WebAuthorizations.EditEventDefinitions))
            {
                result = AuthorizedLockEventDefinition(connectionId, eventId);
            }
            return result;
        }

        /// <summary>
        /// Releases an event definition lock held by the connection in query parameter ci, with the
        /// id in the body.
        /// </summary>
        [HttpPut]
        [RequestSizeLimit(1000)]
        [Route("UnlockEventDefinition")]
        public ConfigurationResult UnlockEventDefinition([FromQuery(Name = "ci")] string connectionId, [FromBody] int eventId)
        {
            Logger?.LogDebug("Unlock event definition {0}", eventId);
            ConfigurationResult result = ConfigurationResult.Ok;
            if (IsAuthorized(WebAuthorizations.EditEventDefinitions))
            {
                result = AuthorizedUnlockEventDefinition(connectionId, eventId);
            }
            return result;
        }

        /// <summary>
        /// Lists the action types offered for the system definition given in query parameter si,
        /// translated to the external form.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("GetActionTypes")]
        public IList<TypeDescription>? GetActionTypes([FromQuery(Name = "si")] int systemDefinitionId)
        {
            IList<TypeDescription>? result = null;
            if (IsAuthorized(WebAuthorizations.ViewActionDefinitions, WebAuthorizations.EditActionDefinitions))
            {
                result = TypeDescription.TranslateToExternal(Program.AdapterServer?.GetActionTypes(systemDefinitionId));
            }
            return result;
        }
        
        /// <summary>
        /// Ids of all stored action definitions, or null without view or edit permission for
        /// actions.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("GetActionDefinitions")]
        public IList<int>? GetActionDefinitions()
        {
            IList<int>? result = null;
            if (IsAuthorized(WebAuthorizations.ViewActionDefinitions, WebAuthorizations.EditActionDefinitions))
            {
                result = Program.AdapterServer?.GetActionDefinitions();
            }
            return result;
        }

        /// <summary>
        /// Reads one action definition with its lock holder, with the id in query parameter ai.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("GetActionDefinition")]
        public ActionDefinition? GetActionDefinition([FromQuery(Name = "ai")] int actionId)
        {
            ActionDefinition? result = null;
            if (IsAuthorized(WebAuthorizations.ViewActionDefinitions, WebAuthorizations.EditActionDefinitions))
            {
                result = AuthorizedGetActionDefinition(actionId);
            }
            return result;
        }

        /// <summary>
        /// Saves an action definition through AuthorizedSetActionDefinition; the caller must hold
        /// its lock.
        /// </summary>
        [HttpPut]
        [RequestSizeLimit(50000)]
        [Route("SetActionDefinition")]
        public ConfigurationResult SetActionDefinition([FromQuery(Name = "ci")] string connectionId, [FromQuery(Name = "ai")] int actionId, [FromBody] ActionDefinition? definition)
        {
            ConfigurationResult result = ConfigurationResult.UnknownProcessingError;
            if (IsAuthorized(WebAuthorizations.EditActionDefinitions))
            {
                result = AuthorizedSetActionDefinition(connectionId, actionId, definition);
            }
            return result;
        }

        /// <summary>
        /// Runs an action once as a test without storing it. The incoming object is changed in
        /// place: its id becomes TEST_ACTION_ID and its entityName gets a prefix, so an action
        /// named Pump is tested as TEST_ACTION_Pump. A null body skips that step and is passed on
        /// as null. Nothing is returned to the client.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(50000)]
        [Route("TestActionDefinition")]
        public void TestActionDefinition([FromBody] ActionDefinition? definition)
        {
            if (IsAuthorized(WebAuthorizations.EditActionDefinitions))
            {
                if (definition != null)
                {
                    definition.id = TEST_ACTION_ID;
                    // The invariant culture keeps the formatted name the same whatever the
                    // server's locale.
                    definition.entityName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "TEST_ACTION_{0}", definition.entityName);
                }
                Program.AdapterServer?.TestActionDefinition(definition?.TranslateToInternal());
            }
        }

        /// <summary>
        /// Adds a new action definition after translating it to the internal form. No lock is
        /// needed, but an upload in progress blocks it.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(50000)]
        [Route("AddActionDefinition")]
        public ConfigurationResult AddActionDefinition([FromBody] ActionDefinition? definition)
        {
            ConfigurationResult result = ConfigurationResult.UnknownProcessingError;
            if (IsAuthorized(WebAuthorizations.EditActionDefinitions))
            {
                if (!s_lockedConfigFile)
                {
                    if (Program.AdapterServer != null)
                    {
                        result = Program.AdapterServer.AddActionDefinition(definition?.TranslateToInternal());
                    }
                }
                else
                {
                    result = ConfigurationResult.ConfigurationFileLocked;
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes one action definition through AuthorizedDeleteActionDefinition; the caller must
        /// hold the lock.
        /// </summary>
        [HttpDelete]
        [RequestSizeLimit(1000)]
        [Route("DeleteActionDefinition")]
        public ConfigurationResult DeleteActionDefinition([FromQuery(Name = "ci")] string connectionId, [FromQuery(Name = "ai")] int actionId)
        {
            ConfigurationResult result = ConfigurationResult.UnknownProcessingError;
            if (IsAuthorized(WebAuthorizations.EditActionDefinitions))
            {
                result = AuthorizedDeleteActionDefinition(connectionId, actionId);
            }
            return result;
        }

        /// <summary>
        /// Action counterpart of DeleteSystemDefinitions. It returns Ok at once, and a worker
        /// thread locks, deletes and if needed unlocks each id, sending progress to connectionId.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(1000000)]
        [Route("DeleteActionDefinitions")]
        public ConfigurationResult DeleteActionDefinitions([FromQuery(Name = "ci")] string connectionId, [FromBody] IList<int>? actionIds)
        {
            var result = ConfigurationResult.Ok;
            if (actionIds!=null)
            {
                Logger?.LogDebug("Delete configuration of {0} actions", actionIds.Count);
                if (IsAuthorized(WebAuthorizations.EditActionDefinitions))
                {
                    Thread configurationUpdater = new Thread(() =>
                                                            {
                                                                var total = 0;
                                                                var numNotLocked = 0;
                                                                var numFailures = 0;
                                                                foreach (var actionId in actionIds)
                                                                {
                                                                    var lockResult = AuthorizedLockActionDefinition(connectionId, actionId);
                                                                    if (lockResult == ConfigurationResult.Ok)
                                                                    {
                                                                        lockResult = AuthorizedDeleteActionDefinition(connectionId, actionId);
                                                                        if (lockResult != ConfigurationResult.Ok)
                                                                        {
                                                                            AuthorizedUnlockActionDefinition(connectionId, actionId);
                                                                            numFailures++;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        numNotLocked++;
                                                                    }
                                                                    total++;
                                                                    Program.EventServer?.SendMessage(new BulkProgressEvent(new ProgressData(actionIds.Count, total, numNotLocked, numFailures)), connectionId);
                                                                }
                                                                Program.EventServer?.SendMessage(new BulkProgressEvent(new ProgressData(actionIds.Count, total, numNotLocked, numFailures, true)), connectionId);
                                                            })
                    {
                        IsBackground = true,
                        Name = "DeleteActionDefinitions"
                    };
                    configurationUpdater.Start();
                }
            }
            return result;
        }

        /// <summary>
        /// Locks one action definition for the connection in query parameter ci, with the id in the
        /// body. Without EditActionDefinitions the result is Ok and no lock is taken.
        /// </summary>
        [HttpPut]
        [RequestSizeLimit(1000)]
        [Route("LockActionDefinition")]
        public ConfigurationResult LockActionDefinition([FromQuery(Name = "ci")] string connectionId, [FromBody] int actionId)
        {
            Logger?.LogDebug("Lock action definition {0}", actionId);
            ConfigurationResult result = ConfigurationResult.Ok;
            if (IsAuthorized(WebAuthorizations.EditActionDefinitions))
            {
                result = AuthorizedLockActionDefinition(connectionId, actionId);
            }
            return result;
        }

        /// <summary>
        /// Releases an action definition lock for its holder, with the same parameter layout as
        /// LockActionDefinition.
        /// </summary>
        [HttpPut]
        [RequestSizeLimit(1000)]
        [Route("UnlockActionDefinition")]
        public ConfigurationResult UnlockActionDefinition([FromQuery(Name = "ci")] string connectionId, [FromBody] int actionId)
        {
            Logger?.LogDebug("Unlock action definition {0}", actionId);
            ConfigurationResult result = ConfigurationResult.Ok;
            if (IsAuthorized(WebAuthorizations.EditActionDefinitions))
            {
                result = AuthorizedUnlockActionDefinition(connectionId, actionId);
            }
            return result;
        }

        /// <summary>
        /// Route for enabling many actions; it uses the shared action worker with enable set to
        /// true.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(1000000)]
        [Route("EnableActionDefinitions")]
        public ConfigurationResult EnableActionDefinitions([FromQuery(Name = "ci")] string connectionId, [FromBody] IList<int>? actionIds)
        {
            return EnableDisableActionDefinitions(connectionId, actionIds, true);
        }

        /// <summary>
        /// Route for disabling many actions; it uses the same worker with enable set to false.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(1000000)]
        [Route("DisableActionDefinitions")]
        public ConfigurationResult DisableActionDefinitions([FromQuery(Name = "ci")] string connectionId, [FromBody] IList<int>? actionIds)
        {
            return EnableDisableActionDefinitions(connectionId, actionIds, false);
        }

        /// <summary>
        /// A GET on GetActivityLog returns the log without a filter by passing null to the server.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("GetActivityLog")]
        public IList<SystemLogEntry>? GetActivityLog()
        {
            IList<SystemLogEntry>? result = null;
            if (IsAuthorized(WebAuthorizations.ViewActivityLog))
            {
                result = Program.AdapterServer?.GetActivityLog(null);
            }
            return result;
        }

        /// <summary>
        /// A POST on the same route carries an ActivityLogFilter, which ApiController binds from
        /// the request body because it is a complex type.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(10000)]
        [Route("GetActivityLog")]
        public IList<SystemLogEntry>? GetActivityLog(ActivityLogFilter? filter)
        {
            IList<SystemLogEntry>? result = null;
            if (IsAuthorized(WebAuthorizations.ViewActivityLog))
            {
                result = Program.AdapterServer?.GetActivityLog(filter);
            }
            return result;
        }

        /// <summary>
        /// Raw activity log file as bytes. It returns null for a caller without ViewActivityLog,
        /// and an empty array when authorized but there is no adapter server, so clients can tell
        /// the two cases apart.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("GetActivityLogFile")]
        public byte[]? GetActivityLogFile()
        {
            byte[]? result = null;
            if (IsAuthorized(WebAuthorizations.ViewActivityLog))
            {
                if (Program.AdapterServer != null)
                {
                    result = Program.AdapterServer.GetActivityLogFile();
                }
                else
                {
                    result = Array.Empty<byte>();
                }
            }
            return result;
        }
        
        /// <summary>
        /// Action types that can appear in activity log entries, for building log filters.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("GetActivityLogActionTypes")]
        public IList<SystemTypeProperty>? GetActivityLogActionTypes()
        {
            IList<SystemTypeProperty>? result = null;
            if (IsAuthorized(WebAuthorizations.ViewActivityLog))
            {
                result = Program.AdapterServer?.GetActivityLogActionTypes();
            }
            return result;
        }
        
        /// <summary>
        /// Event types that can appear in activity log entries, for building log filters.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("GetActivityLogEventTypes")]
        public IList<SystemTypeProperty>? GetActivityLogEventTypes()
        {
            IList<SystemTypeProperty>? result = null;
            if (IsAuthorized(WebAuthorizations.ViewActivityLog))
            {
                result = Program.AdapterServer?.GetActivityLogEventTypes();
            }
            return result;
        }

        /// <summary>
        /// Current configuration as bytes, for saving it. It returns null without SaveConfiguration
        /// and an empty array when there is no adapter server.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("GetConfigurationFile")]
        public byte[]? GetConfigurationFile()
        {
            byte[]? result = null;
            if (IsAuthorized(WebAuthorizations.SaveConfiguration))
            {
                if (Program.AdapterServer != null)
                {
                    result = Program.AdapterServer.GetConfigurationFile();
                }
                else
                {
                    result = Array.Empty<byte>();
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces the whole configuration with an uploaded file. It proceeds only when no
        /// definition of any kind is locked and no other upload is running; otherwise it returns
        /// AlreadyLocked.
        /// </summary>
        [HttpPut]
        [RequestSizeLimit(10000000)]
        [Route("SetConfigurationFile")]
        public ConfigurationResult SetConfigurationFile([FromBody] byte[]? configFile)
        {
            ConfigurationResult result = ConfigurationResult.UnknownProcessingError;
            if (IsAuthorized(WebAuthorizations.UploadConfiguration))
            {
                bool locked = false;
                lock(s_locker)
                {
                    // The check and the flag update share one s_locker section, so two uploads
                    // cannot both start. Example: a single event definition locked by any
                    // connection makes Count 1, and the upload is refused.
                    locked = s_lockedConfigFile || s_lockedSystemDefinitions.Count > 0 || s_lockedEventDefinitions.Count > 0 || s_lockedActionDefinitions.Count > 0;
                    if (!locked)
                    {
                        // From here until the finally block, every lock, add, set and delete
                        // request returns ConfigurationFileLocked.
                        s_lockedConfigFile = true;
                    }
                }
                if (!locked)
                {
                    try
                    {
                        if (Program.AdapterServer != null)
                        {
                             result = Program.AdapterServer.SetConfigurationFile(configFile);
                        }
                    }
                    finally
                    {
                        // The flag is cleared in finally, so an exception thrown by the adapter
                        // server does not leave all editing blocked.
                        lock(s_locker)
                        {
                            s_lockedConfigFile = false;
                        }
                    }
                }
                else
                {
                    result = ConfigurationResult.AlreadyLocked;
                }
            }
            return result;
        }

        /// <summary>
        /// Reports whether the application is licensed. It has no authorization check and answers
        /// false when there is no adapter server.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("ApplicationLicensed")]
        public bool ApplicationLicensed()
        {
            bool result;
            if (Program.AdapterServer != null)
            {
                result = Program.AdapterServer.ApplicationLicensed();
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// License list, for callers with the view or edit permission for licenses; it is also the
        /// source of licenses.json in diagnostics archives.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("GetLicenses")]
        public IList<LicenseInformation>? GetLicenses()
        {
            IList<LicenseInformation>? result = null;
            if (IsAuthorized(WebAuthorizations.ViewLicenses, WebAuthorizations.EditLicenses))
            {
                result = Program.AdapterServer?.GetLicenses();
            }
            return result;
        }

        /// <summary>
        /// Byte content obtained from the adapter server through GetEmptyCapability. It returns
        /// null without EditLicenses or when there is no adapter server.
        /// </summary>
        [HttpGet]
        [RequestSizeLimit(1000)]
        [Route("GetEmptyCapability")]
        public byte[]? GetEmptyCapability()
        {
            byte[]? result = null;
            if (IsAuthorized(WebAuthorizations.EditLicenses))
            {
                if (Program.AdapterServer != null)
                {
                    result = Program.AdapterServer.GetEmptyCapability();
                }
            }
            return result;
        }

        /// <summary>
        /// Generates capability bytes from the posted data. It returns null when the caller lacks
        /// EditLicenses, the body is missing, or there is no adapter server.
        /// </summary>
        [HttpPut]
        [RequestSizeLimit(5000)]
        [Route("GenerateCapability")]
        public byte[]? GenerateCapability([FromBody] GenerateCapabilityData? generateData)
        {
            byte[]? result = null;
            if (IsAuthorized(WebAuthorizations.EditLicenses))
            {
                if (generateData != null && Program.AdapterServer != null)
                {
                    result = Program.AdapterServer.GenerateCapability(generateData);
                }
            }
            return result;
        }

        /// <summary>
        /// Hands a capability response to the adapter server and returns its boolean result. It
        /// returns false without EditLicenses or when there is no adapter server.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(50000)]
        [Route("ProcessCapability")]
        public bool ProcessCapability([FromBody] byte[]? capabilityResponse)
        {
            bool result = false;
            if (IsAuthorized(WebAuthorizations.EditLicenses))
            {
                if (Program.AdapterServer != null)
                {
                    result = Program.AdapterServer.ProcessCapability(capabilityResponse);
                }
            }
            return result;
        }

    }
}
