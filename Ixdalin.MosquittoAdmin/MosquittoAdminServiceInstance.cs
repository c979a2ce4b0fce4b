/*
 * Provides the HTTP endpoints that list, view, create, edit, lock and delete MQTT broker users by
 * issuing dynamic-security commands through a private admin account. The static constructor
 * settles that account's password before the class is first used. Static maps shared by all
 * requests give each broker client a stable integer id and record which event connection holds an
 * edit lock on it. Most endpoints first resync the id map from the broker, then check visibility
 * and the caller's lock before changing anything. Changes are broadcast as server-sent events,
 * routed to local or remote hosts depending on whether the user is a local-host-only user.
 */
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.CalnoTor.Utilities.Controllers;
using Ixdalin.CalnoTor.Utilities.Json;
using Ixdalin.CalnoTor.Utilities.ServerSentEvents;
using Ixdalin.CalnoTor.Utilities.WebInterfaces;
using Ixdalin.MosquittoAdmin.ConfigurationInterface;
using Ixdalin.MosquittoAdmin.ConfigurationInterface.ServerSentEvents;
using Ixdalin.MosquittoAdmin.ConfigurationInterface.SystemProperties;
using Ixdalin.MosquittoAdmin.Dynsec;
using Ixdalin.MosquittoAdmin.MosquittoAdminLibrary;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Ixdalin.MosquittoAdmin.MosquittoAdmin
{
    /// <summary>
    /// The routes below are relative to SERVICE_ROOT. Authorization checks come from the base
    /// class, which calls back into the overrides in the AuthorizedController region.
    /// </summary>
    [ApiController]
    [Route(SERVICE_ROOT)]
    public class MosquittoAdminServiceInstance : AuthorizedController<WebAuthorizations>, IMosquittoAdminConfiguration, IAuthorizedApplicationConfiguration
    {
        private const string SERVICE_ROOT = "mqttbroker/wcf";

        /// <summary>
        /// ParseAuthorizationScope matches these scope strings exactly: the first grants viewing
        /// only, the second grants viewing and editing.
        /// </summary>
        private const string CONFIGURATION_READ_SCOPE = "calnotor-ixdalin-st-mqttbroker.web.configuration.r";
        private const string CONFIGURATION_READ_WRITE_SCOPE = "calnotor-ixdalin-st-mqttbroker.web.configuration.rw";

        /// <summary>
        /// Broker account used for every dynamic-security command. Its initial password equals
        /// DEFAULT_ADMIN_PASSWORD, which the static constructor replaces.
        /// </summary>
        private const string ADMIN_USER_NAME = "admin";
        private const string DEFAULT_ADMIN_PASSWORD = "admin";
        /// <summary>
        /// Number of random bytes, and so of characters, in the generated admin password.
        /// </summary>
        private const int ADMIN_PASSWORD_LENGTH = 20;
        /// <summary>
        /// File in the data directory that holds the admin password's source bytes as Base64, read
        /// back on later starts.
        /// </summary>
        private const string ADMIN_PASSWORD_FILE = "adpwd.txt";
        /// <summary>
        /// Each user gets its own role named after the trimmed user name, for example "bob" becomes
        /// "bob_role".
        /// </summary>
        private const string ROLE_NAME_FORMAT = "{0}_role";

        /// <summary>
        /// Filter suffix meaning "this topic and everything below". A stored filter "a/b/#" maps to
        /// topic "a/b" with includeSubTopics set, and "#" alone means every topic.
        /// </summary>
        private const string SUB_TOPIC_POSTFIX = "/#";
        private const string ALL_TOPICS = "#";

        /// <summary>
        /// Admin password in effect for this process, set once by the static constructor and used
        /// by every broker command.
        /// </summary>
        private static string s_adminPassword;
        /// <summary>
        /// Next id to hand out. It starts at 1 and only grows, so ids of deleted users are not
        /// reused within a process. It changes only under s_locker.
        /// </summary>
        private static int s_nextUserId;
        /// <summary>
        /// Maps user id to broker client name and is shared by all requests. Adds, removes and
        /// renames happen under s_locker, while lookups read it without the lock and rely on the
        /// concurrent dictionary.
        /// </summary>
        private static IDictionary<int, string> s_userMappings;
        /// <summary>
        /// Maps user id to the event connection id that holds its edit lock, with at most one
        /// holder per user. It is a plain dictionary, so each access here holds s_locker.
        /// </summary>
        private static IDictionary<int, string> s_lockedUsers;

        /// <summary>
        /// Single lock guarding s_lockedUsers, s_nextUserId and the compound updates of
        /// s_userMappings.
        /// </summary>
        private static object s_locker;

        // whether the caller is local, kept for the DeleteUsers thread that runs on after its request (and HttpContext) ended
        private bool? m_isLocalRequest;

        /// <summary>
        /// Runs once before the class is first used, so that first use waits until the admin
        /// password is settled. Each pass probes whether the default password still works. If it
        /// does not and a non-empty password file exists, the file supplies the password and the
        /// loop ends. Otherwise a new random password is generated and saved, applied using the
        /// default password, and verified with a listing. On failure the file is removed and the
        /// pass repeats after five seconds, with no retry limit.
        /// </summary>
        static MosquittoAdminServiceInstance()
        {
            s_locker = new object();
            s_nextUserId = 1;
            s_userMappings = new ConcurrentDictionary<int, string>();
            s_lockedUsers = new Dictionary<int, string>();

            var adminPasswordFileName = Path.Combine(MosquittoEnvironment.DataDirectory, ADMIN_PASSWORD_FILE);
            var repeat = true;
            while (repeat)
            {
                try
                {
                    // Only a probe: success means the broker still accepts the default admin
                    // password. The listing itself is discarded.
                    _ = Commands.ListClients(ADMIN_USER_NAME, DEFAULT_ADMIN_PASSWORD);
                }
                catch (DynsecException)
                {
                    // The default password is rejected, so the password was changed on an earlier
                    // run and should be in the saved file.
                    repeat = false;
                }
                Program.Logger?.LogDebug("Mosquitto control is currently {0}using the default password", repeat ? string.Empty : "NOT ");
                // An empty file is treated like a missing one, and a new password is generated.
                if (!repeat && System.IO.File.Exists(adminPasswordFileName) && new FileInfo(adminPasswordFileName).Length > 0)
                {
                    // The file holds the raw random bytes in Base64, so they pass through the same
                    // byte mapping as when first created and give identical text.
                    s_adminPassword = GetPasswordFromBytes(Convert.FromBase64String(System.IO.File.ReadAllText(adminPasswordFileName)));
                }
                else
                {
                    var passwordAsBytes = new byte[ADMIN_PASSWORD_LENGTH];
                    // Cryptographic random bytes, which GetPasswordFromBytes turns into printable
                    // characters.
                    RandomNumberGenerator.Fill(passwordAsBytes);
                    s_adminPassword = GetPasswordFromBytes(passwordAsBytes);
                    var base64EncodedPassword = Convert.ToBase64String(passwordAsBytes, Base64FormattingOptions.None);
                    // The password is saved before the broker is changed, so if the process stops
                    // right after the change the new password can still be recovered.
                    System.IO.File.WriteAllText(adminPasswordFileName, base64EncodedPassword);
                    try
                    {
                        // Changing from the default password succeeds only while the default is
                        // still valid. The listing afterwards confirms that the broker accepts the
                        // new password.
                        Commands.SetClientPassword(ADMIN_USER_NAME, DEFAULT_ADMIN_PASSWORD, ADMIN_USER_NAME, s_adminPassword);
                        _ = Commands.ListClients(ADMIN_USER_NAME, s_adminPassword);
                        repeat = false;
                    }
                    catch (DynsecException)
                    {
                        // Removing the file makes the next pass generate a new password instead of
                        // reading one the broker never accepted.
                        System.IO.File.Delete(adminPasswordFileName);
                        repeat = true;
                        // Waits five seconds before probing the broker again.
                        Thread.Sleep(5 * 1000);
                    }
                }
            }
        }

        /// <summary>
        /// Releases every edit lock held by the given event connection, for use when that
        /// connection closes. Ids are collected under s_locker, and the unlock events are sent
        /// after the lock is released. If the connection holds no locks, nothing is sent.
        /// </summary>
        public static void OnEventConnectionClosed(string connectionId)
        {
            var lockedUserIds = new List<int>();
            lock (s_locker)
            {
                // Iterates over a copy of the keys because entries are removed inside the loop,
                // which would otherwise invalidate the enumerator.
                foreach (var kvp in s_lockedUsers.Keys.ToList())
                {
                    if (string.Equals(s_lockedUsers[kvp], connectionId, StringComparison.Ordinal))
                    {
                        s_lockedUsers.Remove(kvp);
                        lockedUserIds.Add(kvp);
                    }
                }
            }

            foreach (var lockedUserId in lockedUserIds)
            {
                // Unlock events go to both local and remote hosts, whether or not the user is
                // local-host-only.
                Program.EventServer?.SendMessage(new UserUnlockedEvent(lockedUserId), EventClientDestinations.LocalHost | EventClientDestinations.RemoteHosts);
            }
        }

        #region
        /// <summary>
        /// Maps each byte into printable ASCII 32..126 as (b % 95) + 32, so the text has as many
        /// characters as there are bytes. Examples: 0 gives 32 (space); 200 gives 200 % 95 = 10,
        /// plus 32 = 42 ('*'); 255 gives 65 + 32 = 97 ('a').
        /// </summary>
        private static string GetPasswordFromBytes(byte[] bytes)
        {
            return Encoding.ASCII.GetString(bytes.Select(b => (byte)((b % 95) + 32)).ToArray());
        }

        /// <summary>
        /// Under Conditional("SNAP"), calls to this method take effect only in builds that define
        /// SNAP, and the same holds for every method marked this way here. Resyncs s_userMappings
        /// with the broker. Unmapped clients get a fresh id when their configuration can be
        /// represented. Mapped ids whose names no longer appear are dropped. Matching added and
        /// deleted events are sent.
        /// </summary>
        [Conditional("SNAP")]
        private static void GetUsersFromDynsec()
        {
            try
            {
                // Starts with every known id as a deletion candidate. Each id whose name is still
                // listed is struck off, so whatever remains at the end has vanished from the
                // broker.
                var userMappingsToDelete = s_userMappings.Keys.ToList<int>();
                foreach (var clientName in Commands.ListClients(ADMIN_USER_NAME, s_adminPassword))
                {
                    // The admin account is never mapped as a user.
                    if (Equals(ADMIN_USER_NAME, clientName))
                    {
                        continue;
                    }

                    var nameFound = false;
                    // Linear search by name for each client, so a full resync costs the number of
                    // clients times the number of mapped users.
                    foreach (var mapping in s_userMappings)
                    {
                        if (Equals(clientName, mapping.Value))
                        {
                            nameFound = true;
                            _ = userMappingsToDelete.Remove(mapping.Key);
                            break;
                        }
                    }
                    if (nameFound)
                    {
                        continue;
                    }

                    // Gives null for clients with more than one role, with any group, or whose
                    // allow entries set flags without a topic. Such clients stay unmapped and are
                    // hidden from every endpoint.
                    var userConfiguration = GetUserConfigurationFromDynsec(clientName);
                    if (userConfiguration != null)
                    {
                        int userId;
                        lock (s_locker)
                        {
                            // Id assignment and map insert happen together under s_locker, so two
                            // concurrent resyncs cannot hand out the same id.
                            userId = s_nextUserId;
                            Program.Logger?.LogDebug("Add user {0} to the map", userId);
                            s_userMappings.Add(userId, clientName);
                            s_nextUserId++;
                        }
                        userConfiguration.id = userId;
                        // Local-host-only users are announced only to local hosts; all others go
                        // to local and remote hosts.
                        Program.EventServer?.SendMessage(new UserAddedEvent(userConfiguration), userConfiguration.IsLocalHostUser ? EventClientDestinations.LocalHost : EventClientDestinations.LocalHost | EventClientDestinations.RemoteHosts);
                    }
                }

                if (userMappingsToDelete.Count > 0)
                {
                    // Removes under the lock and sends the events after it, as
                    // OnEventConnectionClosed does.
                    lock (s_locker)
                    {
                        foreach (var userMappingToDelete in userMappingsToDelete)
                        {
                            Program.Logger?.LogDebug("Remove user {0} from the map", userMappingToDelete);
                            _ = s_userMappings.Remove(userMappingToDelete);
                        }
                    }
                    foreach (var userMappingToDelete in userMappingsToDelete)
                    {
                        Program.EventServer?.SendMessage(new UserDeletedEvent(userMappingToDelete), EventClientDestinations.LocalHost | EventClientDestinations.RemoteHosts);
                    }
                }
            }
            catch (DynsecException e)
            {
                // Any broker error ends the resync early. Mappings already added or removed in
                // this pass stay as they are.
                Program.Logger?.LogWarning("DynsecException: {0}", e.Message);
            }
        }

        /// <summary>
        /// Reads one client and its single role from the broker and turns them into a
        /// UserConfiguration, or returns null when the client cannot be represented. Only a client
        /// with exactly one role and no groups qualifies. The first allow entry fixes the topic,
        /// later allow entries on that same filter add their flags, and entries on other filters or
        /// without allow are ignored. Broker errors also give null.
        /// </summary>
        private static UserConfiguration GetUserConfigurationFromDynsec(string userName)
        {
            Program.Logger?.LogDebug("Retrieve configuration for user {0}", userName);
            UserConfiguration userConfiguration = null;
            try
            {
                var dynsecClient = Commands.GetClient(ADMIN_USER_NAME, s_adminPassword, userName);
                // The null-conditional counts log as empty when the broker returns no client.
                Program.Logger?.LogDebug("User {0}: {1} roles, {2} groups", userName, dynsecClient?.Roles.Count, dynsecClient?.Groups.Count);
                if (dynsecClient != null && dynsecClient.Roles.Count == 1 && dynsecClient.Groups.Count == 0)
                {
                    var dynsecRole = Commands.GetRole(ADMIN_USER_NAME, s_adminPassword, dynsecClient.Roles[0]);
                    if (dynsecRole != null)
                    {
                        var acl = AclSettings.AclType.None;
                        var topic = string.Empty;
                        foreach (var roleSetting in dynsecRole.Settings)
                        {
                            Program.Logger?.LogDebug("Inspect role {0} for user {1}: acl {2}, restriction {3}, topic {4}", dynsecClient.Roles[0], userName, roleSetting.Acl, roleSetting.Restrictions, roleSetting.TopicFilter);
                            if (roleSetting.Restrictions == AclSettings.RestrictionsType.allow)
                            {
                                // Example: allow subscribeLiteral on "s/#", then allow
                                // publishClientSend on "s/#", then allow subscribeLiteral on "t".
                                // The topic stays "s/#", acl gathers the flags of the first two
                                // entries, and the third entry is skipped.
                                if (string.IsNullOrEmpty(topic) || string.Equals(topic, roleSetting.TopicFilter, StringComparison.Ordinal))
                                {
                                    topic = roleSetting.TopicFilter;
                                    acl |= roleSetting.Acl;
                                }
                            }
                        }
                        // An allow entry with an empty filter leaves the topic empty. If flags
                        // were set that way, neither branch below matches and the result stays
                        // null.
                        if (!string.IsNullOrEmpty(topic))
                        {
                            Program.Logger?.LogDebug("Create user configuration: user {0}, topic {1}, access {{{2}}}", userName, topic, acl);
                            var normalizedTopic = topic;
                            bool includeSubTopics = false;
                            // "#" alone becomes an empty topic with includeSubTopics, the inverse
                            // of the mapping in AddAcl.
                            if (string.Equals(normalizedTopic, ALL_TOPICS, StringComparison.Ordinal))
                            {
                                normalizedTopic = string.Empty;
                                includeSubTopics = true;
                            }
                            else if (normalizedTopic.EndsWith(SUB_TOPIC_POSTFIX, StringComparison.Ordinal))
                            {
                                // Strips "/#", so "sensors/room1/#" becomes "sensors/room1".
                                normalizedTopic = normalizedTopic.Substring(0, normalizedTopic.Length - SUB_TOPIC_POSTFIX.Length);
                                includeSubTopics = true;
                            }
                            // Read access needs all five read flags that AddAcl grants together,
                            // so a role holding only some of them reads back as having no read
                            // access. Write access needs only publishClientSend.
                            userConfiguration = new UserConfiguration(null, userName, string.Empty, normalizedTopic, includeSubTopics, acl.HasFlag(AclSettings.AclType.subscribeLiteral) && acl.HasFlag(AclSettings.AclType.unsubscribeLiteral) && acl.HasFlag(AclSettings.AclType.subscribePattern) && acl.HasFlag(AclSettings.AclType.unsubscribePattern) && acl.HasFlag(AclSettings.AclType.publishClientReceive), acl.HasFlag(AclSettings.AclType.publishClientSend));
                        }
                        else if (acl == AclSettings.AclType.None)
                        {
                            // A role with no allow entries yields a user with no topic and no
                            // access, and GetUsersFromDynsec still maps such a user.
                            Program.Logger?.LogDebug("Create user configuration: user {0}, access {{{1}}}", userName, acl);
                            userConfiguration = new UserConfiguration(null, userName, string.Empty, string.Empty, includeSubTopics: false, readAccess: false, writeAccess: false);
                        }
                    }
                }
            }
            catch (DynsecException e)
            {
                Program.Logger?.LogWarning("DynsecException: {0}", e.Message);
                userConfiguration = null;
            }
            return userConfiguration;
        }

        /// <summary>
        /// Deletes a mapped user's broker client and any of its roles that nothing else uses. Role
        /// references are counted across every client and group before the client is deleted, so a
        /// count of 1 means only this client held the role. Example: "bob_role" held only by bob
        /// counts 1 and is deleted, while a role also held by a group counts 2 and is kept. userId
        /// must be in s_userMappings. With deleteUserFromMap false, the id stays mapped so the
        /// caller can reuse it.
        /// </summary>
        [Conditional("SNAP")]
        private static void DeleteUserConfigurationFromDynsec(int userId, bool deleteUserFromMap)
        {
            // Read first, so the event routing below uses the user's local-host status from before
            // the deletion.
            var existingConfiguration = GetUserConfigurationFromDynsec(s_userMappings[userId]);
            // One counter per role of the target client, each starting at zero. The loops below
            // count only roles that are already in this dictionary.
            var possibleRoleNames = Commands.GetClient(ADMIN_USER_NAME, s_adminPassword, s_userMappings[userId]).Roles.ToDictionary(r => r, r => 0);
            foreach (var clientName in Commands.ListClients(ADMIN_USER_NAME, s_adminPassword))
            {
                Program.Logger?.LogDebug("Get settings for client {0}", clientName);
                // The target client is also listed, so each of its own roles reaches at least 1.
                foreach (var possibleRoleName in Commands.GetClient(ADMIN_USER_NAME, s_adminPassword, clientName).Roles)
                {
                    if (possibleRoleNames.ContainsKey(possibleRoleName))
                    {
                        possibleRoleNames[possibleRoleName]++;
                    }
                }
            }
            foreach (var groupName in Commands.ListGroups(ADMIN_USER_NAME, s_adminPassword))
            {
                Program.Logger?.LogDebug("Get settings for group {0}", groupName);
                foreach (var possibleRoleName in Commands.GetGroup(ADMIN_USER_NAME, s_adminPassword, groupName).Roles)
                {
                    if (possibleRoleNames.ContainsKey(possibleRoleName))
                    {
                        possibleRoleNames[possibleRoleName]++;
                    }
                }
            }

            var userRemoved = false;
            lock (s_locker)
            {
                Program.Logger?.LogDebug("Delete client {0}", s_userMappings[userId]);
                // Done under s_locker so that id assignment, lock changes and this delete cannot
                // interleave.
                Commands.DeleteClient(ADMIN_USER_NAME, s_adminPassword, s_userMappings[userId]);
                if (deleteUserFromMap)
                {
                    s_userMappings.Remove(userId);
                    userRemoved = true;
                }
            }
            if (userRemoved)
            {
                Program.Logger?.LogDebug("User {0} was removed", userId);
                Program.EventServer?.SendMessage(new UserDeletedEvent(userId), existingConfiguration.IsLocalHostUser ? EventClientDestinations.LocalHost : EventClientDestinations.LocalHost | EventClientDestinations.RemoteHosts);
            }

            // Roles are deleted after their client, since a role counted 1 becomes unused only
            // once that client is gone.
            foreach (var possibleRoleName in possibleRoleNames)
            {
                if (possibleRoleName.Value == 1)
                {
                    Program.Logger?.LogDebug("Delete role {0}", possibleRoleName.Key);
                    Commands.DeleteRole(ADMIN_USER_NAME, s_adminPassword, possibleRoleName.Key);
                }
            }
        }

        /// <summary>
        /// Creates a role named from the trimmed user name, adds its ACLs, creates the client with
        /// the supplied password and attaches the role. Any existing role of that name is deleted
        /// first, so old ACLs do not carry over. With originalConfiguration set, the map entry
        /// under the original id is renamed and the current lock holder is copied in. Without it, a
        /// new id is assigned. Broker errors propagate to the caller.
        /// </summary>
        [Conditional("SNAP")]
        private static void AddUserConfigurationToDynsec(UserConfiguration config, UserConfiguration originalConfiguration)
        {
            var trimmedUserName = config.entityName.Trim();
            var roleName = string.Format(CultureInfo.InvariantCulture, ROLE_NAME_FORMAT, trimmedUserName);

            try
            {
                Commands.DeleteRole(ADMIN_USER_NAME, s_adminPassword, roleName);
            }
            catch (DynsecException)
            {
                // it is ok, if the role does not exist
            }
            Program.Logger?.LogDebug("Create role {0}", roleName);
            Commands.CreateRole(ADMIN_USER_NAME, s_adminPassword, roleName);

            AddAcl(roleName, config.mqttTopic, config.includeSubTopics, config.readAccess, config.writeAccess);

            Program.Logger?.LogDebug("Create client {0}", config.entityName);
            // The client name is trimmed, matching the role name built above.
            Commands.CreateClient(ADMIN_USER_NAME, s_adminPassword, trimmedUserName, config.password);
            Program.Logger?.LogDebug("Add role {0} to client {1}", roleName, config.entityName);
            Commands.AddClientRole(ADMIN_USER_NAME, s_adminPassword, trimmedUserName, roleName);

            if (originalConfiguration != null)
            {
                var userChanged = false;
                lock (s_locker)
                {
                    // The lock holder is copied from s_lockedUsers, so the event carries the
                    // current holder rather than whatever the body sent.
                    if (s_lockedUsers.ContainsKey((int)originalConfiguration.id))
                    {
                        config.lockedBy = s_lockedUsers[(int)originalConfiguration.id];
                    }
                    else
                    {
                        config.lockedBy = null;
                    }
                    // The map entry is rewritten, and the change event sent, only when the stored
                    // name differs.
                    if (!Equals(s_userMappings[(int)originalConfiguration.id], config.entityName))
                    {
                        s_userMappings[(int)originalConfiguration.id] = config.entityName;
                        userChanged = true;
                    }
                }
                if (userChanged)
                {
                    Program.Logger?.LogDebug("User {0} was changed: original local host user = {1}, new local host user = {2}\n", originalConfiguration.id, originalConfiguration.IsLocalHostUser, config.IsLocalHostUser);
                    // Copies the original id into the new configuration, so the event names the
                    // existing user.
                    config.id = originalConfiguration.id;
                    SendChangedUserEvent(originalConfiguration, config);
                }
            }
            else
            {
                config.lockedBy = null;
                int userId;
                lock (s_locker)
                {
                    userId = s_nextUserId;
                    // The new id and its map entry are created under one lock, as in
                    // GetUsersFromDynsec.
                    s_userMappings.Add(userId, config.entityName);
                    s_nextUserId++;
                }
                Program.Logger?.LogDebug("User {0} was added", userId);
                config.id = userId;
                Program.EventServer?.SendMessage(new UserAddedEvent(config), config.IsLocalHostUser ? EventClientDestinations.LocalHost : EventClientDestinations.LocalHost | EventClientDestinations.RemoteHosts);
            }
        }

        /// <summary>
        /// Turns the form fields into a broker topic filter and adds allow ACL entries to the role.
        /// With includeSubTopics, an empty topic gives "#" and "a/b" gives "a/b/#"; without it, the
        /// topic is used as is. Read access adds five entries and write access adds one, so read
        /// plus write gives six and neither adds nothing.
        /// </summary>
        [Conditional("SNAP")]
        private static void AddAcl(string roleName, string mqttTopic, bool includeSubTopics, bool readAccess, bool writeAccess)
        {
            string normalizedTopic = null;
            if (includeSubTopics && string.IsNullOrEmpty(mqttTopic))
            {
                normalizedTopic = ALL_TOPICS;
            }
            else if (includeSubTopics)
            {
                normalizedTopic = mqttTopic + SUB_TOPIC_POSTFIX;
            }
            else
            {
                normalizedTopic = mqttTopic;
            }

            if (readAccess)
            {
                Program.Logger?.LogDebug("Add read access for role {0} on topic {1}", roleName, normalizedTopic);
                // These five entries are exactly the set GetUserConfigurationFromDynsec checks for
                // read access. Dropping one would make the user read back as having no read
                // access.
                Commands.AddRoleACL(ADMIN_USER_NAME, s_adminPassword, roleName, AclSettings.AclType.subscribeLiteral, normalizedTopic, AclSettings.RestrictionsType.allow);
                Commands.AddRoleACL(ADMIN_USER_NAME, s_adminPassword, roleName, AclSettings.AclType.unsubscribeLiteral, normalizedTopic, AclSettings.RestrictionsType.allow);
                Commands.AddRoleACL(ADMIN_USER_NAME, s_adminPassword, roleName, AclSettings.AclType.subscribePattern, normalizedTopic, AclSettings.RestrictionsType.allow);
                Commands.AddRoleACL(ADMIN_USER_NAME, s_adminPassword, roleName, AclSettings.AclType.unsubscribePattern, normalizedTopic, AclSettings.RestrictionsType.allow);
                Commands.AddRoleACL(ADMIN_USER_NAME, s_adminPassword, roleName, AclSettings.AclType.publishClientReceive, normalizedTopic, AclSettings.RestrictionsType.allow);
            }
            if (writeAccess)
            {
                Program.Logger?.LogDebug("Add write access for role {0} on topic {1}", roleName, mqttTopic);
                Commands.AddRoleACL(ADMIN_USER_NAME, s_adminPassword, roleName, AclSettings.AclType.publishClientSend, normalizedTopic, AclSettings.RestrictionsType.allow);
            }
        }

        /// <summary>
        /// Removes every ACL type that AddAcl can add for the filter built from the given topic and
        /// flag, using the same mapping. Callers must pass the old topic and includeSubTopics so
        /// that the filter matches what was added. Each removal is tried separately, so one missing
        /// entry does not stop the others.
        /// </summary>
        [Conditional("SNAP")]
        private static void ClearAcl(string roleName, string mqttTopic, bool includeSubTopics)
        {
            string normalizedTopic;
            if (includeSubTopics && string.IsNullOrEmpty(mqttTopic))
            {
                normalizedTopic = ALL_TOPICS;
            }
            else if (includeSubTopics)
            {
                normalizedTopic = mqttTopic + SUB_TOPIC_POSTFIX;
            }
            else
            {
                normalizedTopic = mqttTopic;
            }

            Program.Logger?.LogDebug("Clear all access for role {0} on topic {1}", roleName, normalizedTopic);
            try
            {
                Commands.RemoveRoleACL(ADMIN_USER_NAME, s_adminPassword, roleName, AclSettings.AclType.subscribeLiteral, normalizedTopic);
            }
            catch (DynsecException)
            {
                // only remove, if entry is present
            }
            try
            {
                Commands.RemoveRoleACL(ADMIN_USER_NAME, s_adminPassword, roleName, AclSettings.AclType.publishClientSend, normalizedTopic);
            }
            catch (DynsecException)
            {
                // only remove, if entry is present
            }
            try
            {
                Commands.RemoveRoleACL(ADMIN_USER_NAME, s_adminPassword, roleName, AclSettings.AclType.unsubscribeLiteral, normalizedTopic);
            }
            catch (DynsecException)
            {
                // only remove, if entry is present
            }
            try
            {
                Commands.RemoveRoleACL(ADMIN_USER_NAME, s_adminPassword, roleName, AclSettings.AclType.subscribePattern, normalizedTopic);
            }
            catch (DynsecException)
            {
                // only remove, if entry is present
            }
            try
            {
                Commands.RemoveRoleACL(ADMIN_USER_NAME, s_adminPassword, roleName, AclSettings.AclType.unsubscribePattern, normalizedTopic);
            }
            catch (DynsecException)
            {
                // only remove, if entry is present
            }
            try
            {
                Commands.RemoveRoleACL(ADMIN_USER_NAME, s_adminPassword, roleName, AclSettings.AclType.publishClientReceive, normalizedTopic);
            }
            catch (DynsecException)
            {
                // only remove, if entry is present
            }
        }

        /// <summary>
        /// Announces an edited user while keeping local-host-only users hidden from remote hosts.
        /// If the status is unchanged, the change event goes to the matching audience. If the user
        /// became local-host-only, remote hosts get a deletion. If the user became visible
        /// remotely, remote hosts get an addition. Local hosts always get an extra change event, so
        /// they can receive it twice.
        /// </summary>
        private static void SendChangedUserEvent(UserConfiguration oldConfiguration, UserConfiguration newConfiguration)
        {
            if (oldConfiguration.IsLocalHostUser == newConfiguration.IsLocalHostUser)
            {
                Program.EventServer?.SendMessage(new UserChangedEvent(newConfiguration), newConfiguration.IsLocalHostUser ? EventClientDestinations.LocalHost : EventClientDestinations.LocalHost | EventClientDestinations.RemoteHosts);
            }
            else if (newConfiguration.IsLocalHostUser)
            {
                // newConfiguration.id must have a value here, because the cast to int requires
                // one.
                Program.EventServer?.SendMessage(new UserDeletedEvent((int)newConfiguration.id), EventClientDestinations.RemoteHosts);
            }
            else
            {
                Program.EventServer?.SendMessage(new UserAddedEvent(newConfiguration), EventClientDestinations.RemoteHosts);
            }
            Program.EventServer?.SendMessage(new UserChangedEvent(newConfiguration), EventClientDestinations.LocalHost);
        }

        /// <summary>
        /// Looks up a mapped user's configuration without checking the caller's rights. Returns
        /// null for an unknown id, a configuration the broker read cannot represent, or a topic
        /// that IsMqttTopicValid rejects for the caller's locality. On success, the id and the
        /// current lock holder are filled in.
        /// </summary>
        private UserConfiguration AuthorizedGetUserConfiguration(int userId)
        {
            Logger?.LogDebug("Get configuration of user {0} without authorization check", userId);
            UserConfiguration userConfiguration = null;
            if (s_userMappings.ContainsKey(userId))
            {
                // Uses the cached locality when DeleteUsers has set it, and reads HttpContext only
                // otherwise, caching the result.
                var isLocalRequest = m_isLocalRequest ??= HttpContext.IsLocalRequest();
                // Reads fresh from the broker on every call; no configuration is cached.
                userConfiguration = GetUserConfigurationFromDynsec(s_userMappings[userId]);
                if (userConfiguration != null && userConfiguration.IsMqttTopicValid(isLocalRequest))
                {
                    userConfiguration.id = userId;
                }
                else
                {
                    userConfiguration = null;
                }
            }
            if (userConfiguration != null)
            {
                // lockedBy is read under s_locker because s_lockedUsers is a plain dictionary.
                lock (s_locker)
                {
                    if (s_lockedUsers.ContainsKey(userId))
                    {
                        userConfiguration.lockedBy = s_lockedUsers[userId];
                    }
                    else
                    {
                        userConfiguration.lockedBy = null;
                    }
                }
            }
            return userConfiguration;
        }

        /// <summary>
        /// Deletes a user only when the given connection holds its lock, after a resync so the id
        /// reflects the broker's current clients. Returns UnknownEntity for users the caller cannot
        /// see, NotLocked when another connection or nobody holds the lock, and
        /// UnknownProcessingError on broker errors.
        /// </summary>
        private ConfigurationResult AuthorizedDeleteUser(string connectionId, int userId)
        {
            Logger?.LogDebug("Delete configuration of user {0} without authorization check", userId);
            var result = ConfigurationResult.Ok;
            GetUsersFromDynsec();
            var userConfiguration = AuthorizedGetUserConfiguration(userId);
            if (userConfiguration != null)
            {
                bool isLocked;
                lock (s_locker)
                {
                    isLocked = s_lockedUsers.ContainsKey(userId) && string.Equals(s_lockedUsers[userId], connectionId, StringComparison.Ordinal);
                }
                if (isLocked)
                {
                    try
                    {
                        DeleteUserConfigurationFromDynsec(userId, true);
                        lock (s_locker)
                        {
                            // The lock entry is removed only after a successful delete; if the
                            // delete fails, the caller keeps the lock.
                            _ = s_lockedUsers.Remove(userId);
                        }
                    }
                    catch (DynsecException e)
                    {
                        Logger?.LogWarning("DynsecException: {0}", e.Message);
                        result = ConfigurationResult.UnknownProcessingError;
                    }
                }
                else
                {
                    result = ConfigurationResult.NotLocked;
                }
            }
            else
            {
                result = ConfigurationResult.UnknownEntity;
            }
            return result;
        }

        /// <summary>
        /// Gives the edit lock to the connection when nobody holds it. Locking again from the
        /// holder returns Ok without a new event, and a different holder gets AlreadyLocked.
        /// </summary>
        private ConfigurationResult AuthorizedLockUser(string connectionId, int userId)
        {
            Logger?.LogDebug("Lock user {0} without authorization check", userId);
            var result = ConfigurationResult.Ok;
            GetUsersFromDynsec();
            var userConfiguration = AuthorizedGetUserConfiguration(userId);
            if (userConfiguration != null)
            {
                lock (s_locker)
                {
                    // Checked again under s_locker, because the id may have left the map since the
                    // visibility check above.
                    if (s_userMappings.ContainsKey(userId))
                    {
                        if (!s_lockedUsers.ContainsKey(userId))
                        {
                            s_lockedUsers.Add(userId, connectionId);
                            Logger?.LogDebug("User {0} was locked", userId);
                            // Sent inside the lock, so lock events go out in the order the locks
                            // are taken.
                            Program.EventServer?.SendMessage(new UserLockedEvent(userId, connectionId), userConfiguration.IsLocalHostUser ? EventClientDestinations.LocalHost : EventClientDestinations.LocalHost | EventClientDestinations.RemoteHosts);
                        }
                        else if (!string.Equals(s_lockedUsers[userId], connectionId, StringComparison.Ordinal))
                        {
                            result = ConfigurationResult.AlreadyLocked;
                        }
                    }
                    else
                    {
                        result = ConfigurationResult.UnknownEntity;
                    }
                }
            }
            else
            {
                result = ConfigurationResult.UnknownEntity;
            }
            return result;
        }

        /// <summary>
        /// Releases the lock only for its holder. Anyone else, or a request for a user nobody has
        /// locked, gets NotLocked.
        /// </summary>
        private ConfigurationResult AuthorizedUnlockUser(string connectionId, int userId)
        {
            Logger?.LogDebug("Unlock user {0} without authorization check", userId);
            var result = ConfigurationResult.Ok;
            GetUsersFromDynsec();
            var userConfiguration = AuthorizedGetUserConfiguration(userId);
            if (userConfiguration != null)
            {
                lock (s_locker)
                {
                    if (s_userMappings.ContainsKey(userId))
                    {
                        if (s_lockedUsers.ContainsKey(userId) && string.Equals(s_lockedUsers[userId], connectionId, StringComparison.Ordinal))
                        {
                            s_lockedUsers.Remove(userId);
                            Logger?.LogDebug("User {0} was unlocked", userId);
                            Program.EventServer?.SendMessage(new UserUnlockedEvent(userId), userConfiguration.IsLocalHostUser ? EventClientDestinations.LocalHost : EventClientDestinations.LocalHost | EventClientDestinations.RemoteHosts);
                        }
                        else
                        {
                            result = ConfigurationResult.NotLocked;
                        }
                    }
                    else
                    {
                        result = ConfigurationResult.UnknownEntity;
                    }
                }
            }
            else
            {
                result = ConfigurationResult.UnknownEntity;
            }
            return result;
        }
        #endregion

        #region implementation of AuthorizedController
        /// <summary>
        /// Uses the logger shared with the rest of the program.
        /// </summary>
        protected override ILogging Logger => Program.Logger;

        /// <summary>
        /// Passes both user flags to IsAuthorized; the result decides the base class's snap
        /// information access.
        /// </summary>
        protected override bool SnapInformationAllowed => IsAuthorized(WebAuthorizations.ViewUsers, WebAuthorizations.EditUsers);

        /// <summary>
        /// Diagnostics require the edit flag.
        /// </summary>
        protected override bool DiagnosticsAllowed => IsAuthorized(WebAuthorizations.EditUsers);

        protected override string ApplicationServiceName => MosquittoEnvironment.ApplicationServiceName;

        protected override string SnapSystemDataDirectory => MosquittoEnvironment.SnapSystemDataDirectory;

        /// <summary>
        /// The two service units whose logs are collected.
        /// </summary>
        protected override IEnumerable<string> LogbookUnits => new string[2] { "snap.calnotor-ixdalin-st-mqttbroker.mosquitto.service", "snap.calnotor-ixdalin-st-mqttbroker.mosquittoadmin.service" };

        /// <summary>
        /// Adds a JSON list of the configurations of all mapped users to the diagnostics archive.
        /// Each entry comes from the public GetUserConfiguration, so it is null when the caller
        /// lacks view rights or the user is not visible, and the list then holds nulls. A null
        /// archive gets nothing.
        /// </summary>
        protected override void AddApplicationDiagnosticsInfo(ZipArchive archive)
        {
            if (archive != null)
            {
                var userConfigurations = new List<UserConfiguration>();
                // The keys are copied first, so resyncs in other requests cannot change the set
                // during the loop.
                foreach (var userId in s_userMappings.Keys.ToList<int>())
                {
                    userConfigurations.Add(GetUserConfiguration(userId));
                }
                var myZipDiagFile = archive.CreateEntry("application/mqttusers.json", CompressionLevel.SmallestSize);
                // The using declaration disposes the entry stream at the end of the method, which
                // completes the entry's data.
                using var jsonOutputStream = myZipDiagFile.Open();
                JsonSerializer.Serialize(jsonOutputStream, userConfigurations, DiagnosticsController.JSON_SERIALIZER_OPTIONS);
            }
        }

        /// <summary>
        /// Unknown scopes give None. The read-write scope includes the view flag.
        /// </summary>
        protected override WebAuthorizations ParseAuthorizationScope(string scope)
        {
            var authorizationValue = WebAuthorizations.None;
            switch (scope)
            {
                case CONFIGURATION_READ_SCOPE:
                    authorizationValue = WebAuthorizations.ViewUsers;
                    break;

                case CONFIGURATION_READ_WRITE_SCOPE:
                    authorizationValue = WebAuthorizations.ViewUsers | WebAuthorizations.EditUsers;
                    break;
            }
            return authorizationValue;
        }

        /// <summary>
        /// The full set of flags, used by the base class.
        /// </summary>
        protected override WebAuthorizations GetAllAuthorizationsValue()
        {
            return WebAuthorizations.ViewUsers | WebAuthorizations.EditUsers;
        }
        #endregion

        #region implementation of IMosquittoAdminConfiguration
        [HttpGet]
        [Route("GetAuthorizations")]
        [RequestSizeLimit(1000)]
        public Authorizations GetAuthorizations()
        {
            // Also reports through the out parameter whether application access is enabled.
            var webAuhorizations = GetAuthorizations(out var applicationAccessEnabled);
            // The second argument is true when any flag is granted. The users page separates view
            // and edit rights, while the advanced diagnostics page takes both of its permissions
            // from the edit flag.
            return new Authorizations(applicationAccessEnabled, webAuhorizations != WebAuthorizations.None, new List<PageAuthorization>
            {
                new PageAuthorization("/users", false, webAuhorizations.HasFlag(WebAuthorizations.ViewUsers), webAuhorizations.HasFlag(WebAuthorizations.EditUsers)),
                new PageAuthorization("/advanced-diag", true, webAuhorizations.HasFlag(WebAuthorizations.EditUsers), webAuhorizations.HasFlag(WebAuthorizations.EditUsers))
            });
        }

        /// <summary>
        /// Returns the ids of visible users after a resync, or null rather than an empty list for
        /// callers without view or edit rights. Remote callers get only the ids whose configuration
        /// they may see; local callers get every mapped id.
        /// </summary>
        [HttpGet]
        [Route("GetUsers")]
        [RequestSizeLimit(1000)]
        public IList<int> GetUsers()
        {
            List<int> configuredUsers = null;
            if (IsAuthorized(WebAuthorizations.ViewUsers, WebAuthorizations.EditUsers))
            {
                GetUsersFromDynsec();
                Logger?.LogDebug("User list contains {0} elements", s_userMappings.Count);
                configuredUsers = s_userMappings.Keys.ToList<int>();
                if (!HttpContext.IsLocalRequest())
                {
                    // Iterates over a copy because ids are removed from configuredUsers inside the
                    // loop.
                    foreach (var userId in configuredUsers.ToList())
                    {
                        // One broker lookup per user, so a remote caller's request costs one
                        // broker call per mapped user.
                        var userConfig = GetUserConfiguration(userId);
                        if (userConfig == null)
                        {
                            configuredUsers.Remove(userId);
                        }
                    }
                }
            }
            return configuredUsers;
        }

        [HttpGet]
        [Route("GetUserConfiguration")]
        [RequestSizeLimit(1000)]
        public UserConfiguration GetUserConfiguration([FromQuery(Name = "ui")] int userId)
        {
            Logger?.LogDebug("Get configuration of user {0}", userId);
            UserConfiguration userConfiguration = null;
            if (IsAuthorized(WebAuthorizations.ViewUsers, WebAuthorizations.EditUsers))
            {
                userConfiguration = AuthorizedGetUserConfiguration(userId);
            }
            return userConfiguration;
        }

        [HttpPut]
        [Route("SetUserConfiguration")]
        [RequestSizeLimit(5000)]
        public ConfigurationResult SetUserConfiguration([FromQuery(Name = "ci")] string connectionId, [FromQuery(Name = "ui")] int userId, [FromBody] UserConfiguration configuration)
        {
            Logger?.LogDebug("Set configuration of user {0}", userId);
            var result = ConfigurationResult.Ok;
            if (IsAuthorized(WebAuthorizations.EditUsers))
            {
                GetUsersFromDynsec();
                var userConfiguration = AuthorizedGetUserConfiguration(userId);
                if (userConfiguration != null)
                {
                    bool isLocked;
                    lock (s_locker)
                    {
                        isLocked = s_lockedUsers.ContainsKey(userId) && string.Equals(s_lockedUsers[userId], connectionId, StringComparison.Ordinal);
                    }
                    if (isLocked)
                    {
                        if (configuration != null)
                        {
                            var isLocalRequest = HttpContext.IsLocalRequest();
                            var trimmedUserName = configuration.entityName?.Trim();
                            if (string.IsNullOrWhiteSpace(trimmedUserName))
                            {
                                result = ConfigurationResult.EmptyName;
                            }
                            else if (s_userMappings.Where(kvp => kvp.Key != userId && string.Equals(kvp.Value, trimmedUserName, StringComparison.Ordinal)).Any())
                            {
                                result = ConfigurationResult.DuplicateName;
                            }
                            else if (!configuration.IsMqttTopicValid(isLocalRequest))
                            {
                                result = ConfigurationResult.InvalidMqttTopic;
                            }
                            else if (!configuration.readAccess && !configuration.writeAccess)
                            {
                                result = ConfigurationResult.NoAccessDefined;
                            }
                            else
                            {
                                try
                                {
                                    // The stored name equals the trimmed new name, so the existing
                                    // client is edited in place.
                                    if (Equals(userConfiguration.entityName, trimmedUserName))
                                    {
                                        var roleName = string.Format(CultureInfo.InvariantCulture, ROLE_NAME_FORMAT, trimmedUserName);
                                        // The old ACLs are removed using the old topic before the
                                        // new ones are added, so a changed topic does not leave
                                        // the old filter granted.
                                        ClearAcl(roleName, userConfiguration.mqttTopic, userConfiguration.includeSubTopics);
                                        AddAcl(roleName, configuration.mqttTopic, configuration.includeSubTopics, configuration.readAccess, configuration.writeAccess);

                                        // An empty password keeps the current one.
                                        if (!string.IsNullOrEmpty(configuration.password))
                                        {
                                            Commands.SetClientPassword(ADMIN_USER_NAME, s_adminPassword, trimmedUserName, configuration.password);
                                        }
                                        SendChangedUserEvent(userConfiguration, configuration);
                                    }
                                    else if (string.IsNullOrEmpty(configuration.password))
                                    {
                                        // A renamed client is created from scratch, so it needs a
                                        // password.
                                        result = ConfigurationResult.EmptyPassword;
                                    }
                                    else
                                    {
                                        // Deletes the old client and its unshared roles but keeps
                                        // the id mapped, and AddUserConfigurationToDynsec then
                                        // renames that map entry. Example: renaming "bob" to
                                        // "alice" deletes bob and bob_role, creates alice with
                                        // alice_role, and keeps the same id and lock.
                                        DeleteUserConfigurationFromDynsec(userId, false);
                                        AddUserConfigurationToDynsec(configuration, userConfiguration);
                                    }
                                }
                                catch (DynsecException e)
                                {
                                    Logger?.LogWarning("DynsecException: {0}", e.Message);
                                    result = ConfigurationResult.UnknownProcessingError;
                                }
                            }
                        }
                        else
                        {
                            result = ConfigurationResult.UnknownProcessingError;
                        }
                    }
                    else
                    {
                        result = ConfigurationResult.NotLocked;
                    }
                }
                else
                {
                    result = ConfigurationResult.UnknownEntity;
                }
            }
            return result;
        }

        [HttpPost]
        [Route("AddUser")]
        [RequestSizeLimit(5000)]
        public ConfigurationResult AddUser([FromBody] UserConfiguration configuration)
        {
            Logger?.LogDebug("Add configuration of user {0}", configuration?.entityName);
            var result = ConfigurationResult.Ok;
            if (IsAuthorized(WebAuthorizations.EditUsers))
            {
                GetUsersFromDynsec();
                if (configuration != null)
                {
                    var isLocalRequest = HttpContext.IsLocalRequest();
                    var trimmedUserName = configuration.entityName?.Trim();
                    if (string.IsNullOrWhiteSpace(trimmedUserName))
                    {
                        result = ConfigurationResult.EmptyName;
                    }
                    else if (s_userMappings.Where(kvp => string.Equals(kvp.Value, trimmedUserName, StringComparison.Ordinal)).Any())
                    {
                        result = ConfigurationResult.DuplicateName;
                    }
                    else if (string.IsNullOrEmpty(configuration.password))
                    {
                        result = ConfigurationResult.EmptyPassword;
                    }
                    else if (!configuration.IsMqttTopicValid(isLocalRequest))
                    {
                        result = ConfigurationResult.InvalidMqttTopic;
                    }
                    else if (!configuration.readAccess && !configuration.writeAccess)
                    {
                        result = ConfigurationResult.NoAccessDefined;
                    }
                    else
                    {
                        // A new user always starts unlocked, whatever the body says.
                        configuration.lockedBy = null;
                        try
                        {
                            AddUserConfigurationToDynsec(configuration, null);
                        }
                        catch (DynsecException e)
                        {
                            Logger?.LogWarning("DynsecException: {0}", e.Message);
                            result = ConfigurationResult.UnknownProcessingError;
                        }
                    }
                }
                else
                {
                    result = ConfigurationResult.UnknownProcessingError;
                }
            }
            return result;
        }

        [HttpDelete]
        [Route("DeleteUser")]
        [RequestSizeLimit(1000)]
        public ConfigurationResult DeleteUser([FromQuery(Name = "ci")] string connectionId, [FromQuery(Name = "ui")] int userId)
        {
            Logger?.LogDebug("Delete configuration of user {0}", userId);
            var result = ConfigurationResult.Ok;
            if (IsAuthorized(WebAuthorizations.EditUsers))
            {
                result = AuthorizedDeleteUser(connectionId, userId);
            }
            return result;
        }

        [HttpPost]
        [Route("DeleteUsers")]
        [RequestSizeLimit(1000000)]
        public ConfigurationResult DeleteUsers([FromQuery(Name = "ci")] string connectionId, [FromBody] IList<int> userIds)
        {
            var result = ConfigurationResult.Ok;
            if (userIds != null)
            {
                Logger?.LogDebug("Delete configuration of {0} users", userIds.Count);
                if (IsAuthorized(WebAuthorizations.EditUsers))
                {
                    // Set before the thread starts, so every AuthorizedGetUserConfiguration call
                    // inside it finds the value already cached.
                    m_isLocalRequest = HttpContext.IsLocalRequest();
                    var deleteUsersThread = new Thread(() =>
                    {
                        var handledUsers = 0;
                        var lockedUsers = 0;
                        var deletedUsers = 0;
                        foreach (var userId in userIds)
                        {
                            // Also returns Ok when this connection already holds the lock.
                            var res = AuthorizedLockUser(connectionId, userId);
                            if (res == ConfigurationResult.Ok)
                            {
                                res = AuthorizedDeleteUser(connectionId, userId);
                                if (res != ConfigurationResult.Ok)
                                {
                                    AuthorizedUnlockUser(connectionId, userId);
                                    deletedUsers++;
                                }
                            }
                            else
                            {
                                lockedUsers++;
                            }
                            handledUsers++;
                            // One progress event per user, carrying the running totals and false
                            // for still in progress.
                            Program.EventServer?.SendMessage(new BulkProgressEvent(new ProgressData(userIds.Count, handledUsers, lockedUsers, deletedUsers, false)), connectionId);
                        }
                        // The final event, marked true once every id has been handled.
                        Program.EventServer?.SendMessage(new BulkProgressEvent(new ProgressData(userIds.Count, handledUsers, lockedUsers, deletedUsers, true)), connectionId);
                    })
                    {
                        // A background thread, so it does not keep the process alive at shutdown.
                        IsBackground = true,
                        Name = "DeleteUsers"
                    };
                    deleteUsersThread.Start();
                }
                else
                {
                    // Reported as finished with nothing handled and the total placed in the fourth
                    // count.
                    Program.EventServer?.SendMessage(new BulkProgressEvent(new ProgressData(userIds.Count, 0, 0, userIds.Count, true)), connectionId);
                }
            }
            else
            {
                // A null body gets a finished event with all counts at zero.
                Program.EventServer?.SendMessage(new BulkProgressEvent(new ProgressData(0, 0, 0, 0, true)), connectionId);
            }
            return result;
        }

        [HttpPut]
        [Route("LockUser")]
        [RequestSizeLimit(1000)]
        public ConfigurationResult LockUser([FromQuery(Name = "ci")] string connectionId, [FromBody] int userId)
        {
            Logger?.LogDebug("Lock user {0}", userId);
            var result = ConfigurationResult.Ok;
            if (IsAuthorized(WebAuthorizations.EditUsers))
            {
                result = AuthorizedLockUser(connectionId, userId);
            }
            return result;
        }

        [HttpPut]
        [Route("UnlockUser")]
        [RequestSizeLimit(1000)]
        public ConfigurationResult UnlockUser([FromQuery(Name = "ci")] string connectionId, [FromBody] int userId)
        {
            Logger?.LogDebug("Unlock user {0}", userId);
            var result = ConfigurationResult.Ok;
            if (IsAuthorized(WebAuthorizations.EditUsers))
            {
                result = AuthorizedUnlockUser(connectionId, userId);
            }
            return result;
        }
        #endregion
    }
}
