namespace Ixdalin.MosquittoAdmin.Dynsec
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Defines the <see cref="Commands" />.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Name of the executable that runs the dynsec commands.
        /// </summary>
        private const string MosquittoCtrl_Command = "mosquitto_ctrl";

        #region Client Commands

        /// <summary>
        /// Lists all clients.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <returns>List of clients</returns>
        public static IReadOnlyList<string> ListClients(string adminName, string adminPassword)
        {
            // Trailing newlines are trimmed before the split and blank lines are then dropped.
            // Example: "alice\nbob\n\n" gives ["alice", "bob"], and empty output gives an empty
            // list.
            string[] clientLines = ExecuteCommand(adminName, adminPassword, "listClients").TrimEnd('\n').Split('\n', StringSplitOptions.None);
            return new List<string>(clientLines.Where(s => !string.IsNullOrWhiteSpace(s)));
        }

        /// <summary>
        /// Creates a client.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="clientName">The client user name.</param>
        /// <param name="clientPassword">The client user password.</param>
        public static void CreateClient(string adminName, string adminPassword, string clientName, string clientPassword)
        {
            // Name and password are checked before any process starts, so a blank value never
            // reaches mosquitto_ctrl.
            if (String.IsNullOrWhiteSpace(clientName))
            {
                throw new ArgumentNullException(nameof(clientName));
            }

            if (String.IsNullOrWhiteSpace(clientPassword))
            {
                throw new ArgumentNullException(nameof(clientPassword));
            }

            // Here the password follows a "-p" flag. In setClientPassword it is passed
            // positionally after the client name.
            _ = ExecuteCommand(adminName, adminPassword, "createClient", clientName, "-p", clientPassword);
        }

        /// <summary>
        /// Delete a client.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="clientName">The client user name.</param>
        public static void DeleteClient(string adminName, string adminPassword, string clientName)
        {
            if (String.IsNullOrWhiteSpace(clientName))
            {
                throw new ArgumentNullException(nameof(clientName));
            }

            _ = ExecuteCommand(adminName, adminPassword, "deleteClient", clientName);
        }

        /// <summary>
        /// Changes a client password.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="clientName">The client user name.</param>
        /// <param name="clientPassword">The client user password.</param>
        public static void SetClientPassword(string adminName, string adminPassword, string clientName, string clientPassword)
        {
            if (String.IsNullOrWhiteSpace(clientName))
            {
                throw new ArgumentNullException(nameof(clientName));
            }

            if (String.IsNullOrWhiteSpace(clientPassword))
            {
                throw new ArgumentNullException(nameof(clientPassword));
            }

            // The new password is the positional argument after the client name, without a "-p"
            // flag.
            _ = ExecuteCommand(adminName, adminPassword, "setClientPassword", clientName, clientPassword);
        }

        /// <summary>
        /// Adds the client id.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="clientName">The client user name.</param>
        /// <param name="clientId">The client user ID.</param>
        public static void SetClientId(string adminName, string adminPassword, string clientName, string clientId)
        {
            if (String.IsNullOrWhiteSpace(clientName))
            {
                throw new ArgumentNullException(nameof(clientName));
            }

            if (String.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }

            _ = ExecuteCommand(adminName, adminPassword, "setClientId", clientName, clientId);
        }

        /// <summary>
        /// Adds a client user role.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="clientName">The client user name.</param>
        /// <param name="roleName">The client user role name.</param>
        public static void AddClientRole(string adminName, string adminPassword, string clientName, string roleName)
        {
            if (String.IsNullOrWhiteSpace(clientName))
            {
                throw new ArgumentNullException(nameof(clientName));
            }

            if (String.IsNullOrWhiteSpace(roleName))
            {
                throw new ArgumentNullException(nameof(roleName));
            }

            _ = ExecuteCommand(adminName, adminPassword, "addClientRole", clientName, roleName);
        }

        /// <summary>
        /// Removes a client user role.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="clientName">The client user name.</param>
        /// <param name="roleName">The client user role name.</param>
        public static void RemoveClientRole(string adminName, string adminPassword, string clientName, string roleName)
        {
            if (String.IsNullOrWhiteSpace(clientName))
            {
                throw new ArgumentNullException(nameof(clientName));
            }

            if (String.IsNullOrWhiteSpace(roleName))
            {
                throw new ArgumentNullException(nameof(roleName));
            }

            _ = ExecuteCommand(adminName, adminPassword, "removeClientRole", clientName, roleName);
        }

        /// <summary>
        /// Disables the client user.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="clientName">The client user name.</param>
        public static void DisableClient(string adminName, string adminPassword, string clientName)
        {
            if (String.IsNullOrWhiteSpace(clientName))
            {
                throw new ArgumentNullException(nameof(clientName));
            }

            _ = ExecuteCommand(adminName, adminPassword, "disableClient", clientName);
        }

        /// <summary>
        /// Enables the client user.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="clientName">The client user name.</param>
        public static void EnableClient(string adminName, string adminPassword, string clientName)
        {
            if (String.IsNullOrWhiteSpace(clientName))
            {
                throw new ArgumentNullException(nameof(clientName));
            }

            _ = ExecuteCommand(adminName, adminPassword, "enableClient", clientName);
        }

        /// <summary>
        /// Gets the client user settings.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="clientName">The client user name.</param>
        /// <returns>Client settings</returns>
        public static ClientSettings GetClient(string adminName, string adminPassword, string clientName)
        {
            if (String.IsNullOrWhiteSpace(clientName))
            {
                throw new ArgumentNullException(nameof(clientName));
            }

            // The raw standard output of getClient is passed whole to ClientSettings.Parse. Dynsec
            // errors have already thrown a DynsecException before this point.
            return ClientSettings.Parse(ExecuteCommand(adminName, adminPassword, "getClient", clientName));
        }
        #endregion

        #region Group Commands

        /// <summary>
        /// Lists all groups.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <returns>List of groups</returns>
        public static IReadOnlyList<string> ListGroups(string adminName, string adminPassword)
        {
            // Same parsing as ListClients: one name per non-blank output line, in output order.
            string[] groupLines = ExecuteCommand(adminName, adminPassword, "listGroups").TrimEnd('\n').Split('\n', StringSplitOptions.None);
            return new List<string>(groupLines.Where(s => !string.IsNullOrWhiteSpace(s)));
        }

        /// <summary>
        /// Creates a group.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="groupName">The group user name.</param>
        public static void CreateGroup(string adminName, string adminPassword, string groupName)
        {
            if (String.IsNullOrWhiteSpace(groupName))
            {
                throw new ArgumentNullException(nameof(groupName));
            }

            _ = ExecuteCommand(adminName, adminPassword, "createGroup", groupName);
        }

        /// <summary>
        /// Deletes the group.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="groupName">The group user name.</param>
        public static void DeleteGroup(string adminName, string adminPassword, string groupName)
        {
            if (String.IsNullOrWhiteSpace(groupName))
            {
                throw new ArgumentNullException(nameof(groupName));
            }

            _ = ExecuteCommand(adminName, adminPassword, "deleteGroup", groupName);
        }

        /// <summary>
        /// Adds a client to a group.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="groupName">The group user name.</param>
        /// <param name="clientName">The client user name.</param>
        public static void AddGroupClient(string adminName, string adminPassword, string groupName, string clientName)
        {
            if (String.IsNullOrWhiteSpace(groupName))
            {
                throw new ArgumentNullException(nameof(groupName));
            }

            if (String.IsNullOrWhiteSpace(clientName))
            {
                throw new ArgumentNullException(nameof(clientName));
            }

            // The group name comes before the client name, the reverse of AddClientRole's
            // client-then-role order.
            _ = ExecuteCommand(adminName, adminPassword, "addGroupClient", groupName, clientName);
        }

        /// <summary>
        /// Removes the group client.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="groupName">The group user name.</param>
        /// <param name="clientName">The client user name.</param>
        public static void RemoveGroupClient(string adminName, string adminPassword, string groupName, string clientName)
        {
            if (String.IsNullOrWhiteSpace(groupName))
            {
                throw new ArgumentNullException(nameof(groupName));
            }

            if (String.IsNullOrWhiteSpace(clientName))
            {
                throw new ArgumentNullException(nameof(clientName));
            }

            // The argument order matches AddGroupClient: group name first, then client name.
            _ = ExecuteCommand(adminName, adminPassword, "removeGroupClient", groupName, clientName);
        }

        /// <summary>
        /// Adds a group role.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="groupName">The group user name.</param>
        /// <param name="roleName">The group role name.</param>
        public static void AddGroupRole(string adminName, string adminPassword, string groupName, string roleName)
        {
            if (String.IsNullOrWhiteSpace(groupName))
            {
                throw new ArgumentNullException(nameof(groupName));
            }

            if (String.IsNullOrWhiteSpace(roleName))
            {
                throw new ArgumentNullException(nameof(roleName));
            }

            _ = ExecuteCommand(adminName, adminPassword, "addGroupRole", groupName, roleName);
        }

        /// <summary>
        /// Removes a group role.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="groupName">The group user name.</param>
        /// <param name="roleName">The group role name.</param>
        public static void RemoveGroupRole(string adminName, string adminPassword, string groupName, string roleName)
        {
            if (String.IsNullOrWhiteSpace(groupName))
            {
                throw new ArgumentNullException(nameof(groupName));
            }

            if (String.IsNullOrWhiteSpace(roleName))
            {
                throw new ArgumentNullException(nameof(roleName));
            }

            _ = ExecuteCommand(adminName, adminPassword, "removeGroupRole", groupName, roleName);
        }

        /// <summary>
        /// Gets the group settings.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="groupName">The group user name.</param>
        /// <returns>Settings for group</returns>
        public static GroupSettings GetGroup(string adminName, string adminPassword, string groupName)
        {
            if (String.IsNullOrWhiteSpace(groupName))
            {
                throw new ArgumentNullException(nameof(groupName));
            }

            // The raw getGroup output is handed to GroupSettings.Parse without any trimming.
            return GroupSettings.Parse(ExecuteCommand(adminName, adminPassword, "getGroup", groupName));
        }
        #endregion

        #region Role Commands

        /// <summary>
        /// Lists all roles.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <returns>List of ACL roles</returns>
        public static List<string> ListRoles(string adminName, string adminPassword)
        {
            // Same parsing as ListClients, one role name per non-blank line. This returns a
            // mutable List, unlike the client and group listings.
            string[] roleLines = ExecuteCommand(adminName, adminPassword, "listRoles").TrimEnd('\n').Split('\n', StringSplitOptions.None);
            return new List<string>(roleLines.Where(s => !string.IsNullOrWhiteSpace(s)));
        }

        /// <summary>
        /// Creates a role.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="roleName">The role name.</param>
        public static void CreateRole(string adminName, string adminPassword, string roleName)
        {
            if (String.IsNullOrWhiteSpace(roleName))
            {
                throw new ArgumentNullException(nameof(roleName));
            }

            _ = ExecuteCommand(adminName, adminPassword, "createRole", roleName);
        }

        /// <summary>
        /// Deletes the role.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="roleName">The role name.</param>
        public static void DeleteRole(string adminName, string adminPassword, string roleName)
        {
            if (String.IsNullOrWhiteSpace(roleName))
            {
                throw new ArgumentNullException(nameof(roleName));
            }

            _ = ExecuteCommand(adminName, adminPassword, "deleteRole", roleName);
        }

        /// <summary>
        /// Adds a role ACL.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="roleName">The role ACL name.</param>
        /// <param name="aclType">The ACL type of role.</param>
        /// <param name="topicFilter">The topic filter.</param>
        /// <param name="aclRestrictions">The restrictions 'allow'. 'deny'</param>
        public static void AddRoleACL(string adminName, string adminPassword, string roleName, AclSettings.AclType aclType, string topicFilter, AclSettings.RestrictionsType aclRestrictions)
        {
            if (String.IsNullOrWhiteSpace(roleName))
            {
                throw new ArgumentNullException(nameof(roleName));
            }

            if (String.IsNullOrWhiteSpace(topicFilter))
            {
                throw new ArgumentNullException(nameof(topicFilter));
            }

            // The enum member names go onto the command line as text through ToString. Renaming a
            // member of AclType or RestrictionsType therefore changes the argument sent, e.g.
            // "publishClientSend" and "allow".
            _ = ExecuteCommand(adminName, adminPassword, "addRoleACL", roleName, aclType.ToString(), topicFilter, aclRestrictions.ToString());
        }

        /// <summary>
        /// Removes a role ACL.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="roleName">The role ACL name.</param>
        /// <param name="aclType">The ACL type of role.</param>
        /// <param name="topicFilter">The topic filter.</param>
        public static void RemoveRoleACL(string adminName, string adminPassword, string roleName, AclSettings.AclType aclType, string topicFilter)
        {
            if (String.IsNullOrWhiteSpace(roleName))
            {
                throw new ArgumentNullException(nameof(roleName));
            }

            if (String.IsNullOrWhiteSpace(topicFilter))
            {
                throw new ArgumentNullException(nameof(topicFilter));
            }

            // The same enum-to-text rule applies as in AddRoleACL. No restriction argument is sent
            // for removal.
            _ = ExecuteCommand(adminName, adminPassword, "removeRoleACL", roleName, aclType.ToString(), topicFilter);
        }

        /// <summary>
        /// Gets the role settings.
        /// </summary>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="roleName">The role name.</param>
        /// <returns>Settngs of the role.</returns>
        public static RoleSettings GetRole(string adminName, string adminPassword, string roleName)
        {
            if (String.IsNullOrWhiteSpace(roleName))
            {
                throw new ArgumentNullException(nameof(roleName));
            }

            // The raw getRole output is handed to RoleSettings.Parse without any trimming.
            return RoleSettings.Parse(ExecuteCommand(adminName, adminPassword, "getRole", roleName));
        }
        #endregion

        /// <summary>
        /// Executes a dynsec command with admin user credentials.
        /// <see href="https://mosquitto.org/man/mosquitto-ctrl-8.html">https://mosquitto.org/man/mosquitto-ctrl-8.html</see>
        /// </summary>
        /// <param name="adminName">Administrative user name.</param>
        /// <param name="adminPassword">Administrative user password.</param>
        /// <param name="dynsecCommandParameters">Dynsec commands and first parameters.</param>
        /// <returns>Standard output of the command</returns>
        /// <exception cref="ArgumentNullException"><paramref name="adminName"/> is <see langword="null" /> or empty <see cref="string"/>,or <paramref name="adminPassword"/> is <see langword="null" /> or empty <see cref="string"/>.</exception>
        private static string ExecuteCommand(string adminName, string adminPassword, params string[] dynsecCommandParameters)
        {
            // The admin credentials are checked here, once for every command, rather than in each
            // public method. Blank values are rejected like null ones.
            if (String.IsNullOrWhiteSpace(adminName))
            {
                throw new ArgumentNullException(nameof(adminName));
            }

            if (String.IsNullOrWhiteSpace(adminPassword))
            {
                throw new ArgumentNullException(nameof(adminPassword));
            }

            // It stays empty if starting or reading the process throws, and then that empty string
            // is returned to the caller.
            string stdOut = string.Empty;
            string errorOut = string.Empty;

            using (Process process = new Process())
            {
                // There is no directory part. With UseShellExecute false, the executable is looked
                // up through the process's search path.
                process.StartInfo.FileName = $"{MosquittoCtrl_Command}";

                // Options go before the module name "dynsec", and everything after it is passed to
                // the module. Reordering these adds changes how mosquitto_ctrl reads the command.
                process.StartInfo.ArgumentList.Add("-u");
                // ArgumentList passes each entry as a single argument without shell quoting. A
                // name or password containing spaces still arrives as one argument.
                process.StartInfo.ArgumentList.Add(adminName);
                process.StartInfo.ArgumentList.Add("-P");
                process.StartInfo.ArgumentList.Add(adminPassword);
                process.StartInfo.ArgumentList.Add("dynsec");

                // Parameters keep the caller's order, which is the positional order of each dynsec
                // subcommand.
                foreach (var par in dynsecCommandParameters)
                {
                    process.StartInfo.ArgumentList.Add(par);
                }

                process.StartInfo.UseShellExecute = false; // Do not use OS shell
                process.StartInfo.RedirectStandardOutput = true; // Any output, generated by application will be redirected back
                process.StartInfo.RedirectStandardError = true; // Any error in standard output will be redirected back (for example exceptions)
                process.StartInfo.RedirectStandardInput = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.CreateNoWindow = true;

                try
                {
                    process.Start();
                    // Standard output is read to its end before WaitForExit, so the child's output
                    // is fully taken in by the time it is awaited.
                    stdOut = process.StandardOutput.ReadToEnd();
                    errorOut = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                }
                catch (ObjectDisposedException)
                {
                    // Caught failures are recorded in errorOut instead of propagating, and the
                    // stderr check below then decides whether to throw.
                    errorOut = $"ObjectDisposedException";
                }
                catch (System.InvalidOperationException ioe)
                {
                    errorOut = $"InvalidOperationException: {ioe}";
                }
                catch (System.ComponentModel.Win32Exception w32e)
                {
                    errorOut = $"Win32Exception: {w32e}";
                }
                catch (System.PlatformNotSupportedException)
                {
                    errorOut = $"PlatformNotSupportedException";
                }
            }

            string[] memberlines = errorOut.Split('\n', StringSplitOptions.None);
            // A stderr text with no '\n' splits into one element, so it raises nothing. The exit
            // code is never read; failure is detected only from this stderr text.
            if (memberlines.Length > 1)
            {
                // last string contains ACL errors
                string errorString = memberlines[memberlines.Length - 2];
                if (!string.IsNullOrWhiteSpace(errorString))
                {
                    // Rebuilds the dynsec part of the command line for the exception message.
                    StringBuilder sb = new StringBuilder();
                    foreach (string parameter in dynsecCommandParameters)
                    {
                        sb.Append(parameter);
                        sb.Append(' ');
                    }

                    // The message lists only dynsecCommandParameters, never the -u/-P values. Each
                    // parameter is followed by a space, e.g. "deleteClient bob ", so the quoted
                    // command ends in a space.
                    throw new DynsecException(string.Format(CultureInfo.InvariantCulture, "Command: \"{0}\" Error: \"{1}\"", sb.ToString(), errorString));
                }
            }

            // Return the whole raw output string.
            return stdOut;
        }
    }
}
