namespace Ixdalin.MosquittoAdmin.Dynsec
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// class for ACL group settings
    /// </summary>
    public class GroupSettings : AclSettings
    {
        /// <summary>
        /// Defines the SecondColumnPosition position where the value starts in every line of a group settings.
        /// </summary>
        private const int SecondColumnPosition = 11;

        /// <summary>
        /// Defines the roles
        /// </summary>
        private List<string> m_roles;

        /// <summary>
        /// Defines the clients
        /// </summary>
        private List<string> m_clients;

        /// <summary>
        /// Gets the Roles. The list may be empty but not null.
        /// </summary>
        public IReadOnlyList<string> Roles => m_roles;

        /// <summary>
        /// Gets the client assignments. The list may be empty but not null.
        /// </summary>
        public IReadOnlyList<string> Clients => m_clients;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">The name of the ACL settings.</param>
        /// <param name="roles">The roles ACL settings.</param>
        /// <param name="clients">The clients assigned to the group.</param>
        public GroupSettings(string name, List<string> roles, List<string> clients)
            : base(name)
        {
            m_roles = roles ?? throw new ArgumentNullException(nameof(roles));
            m_clients = clients ?? throw new ArgumentNullException(nameof(clients));
        }

        /// <summary>
        /// Process the result of "getGroup" command. The result must contain at least 2 lines. The first line contains the name of the group. The rest of the lines are optional and can be empty.
        /// </summary>
        /// <param name="rawstring">string to parse</param>
        /// <returns>parsed group settings</returns>
        public static GroupSettings? Parse( string rawstring )
        {
            if (rawstring is null)
            {
                throw new ArgumentNullException(nameof(rawstring));
            }

            GroupSettings? cs = null;
            string[] stringlines = rawstring.Split('\n', StringSplitOptions.None);
            // Two lines are required even though only the first is read for the name, so a
            // one-line result returns null.
            if (stringlines.Length > 1)
            {
                try
                {
                    // Group lines put the value at column 11, one further than client lines. The
                    // name is fully trimmed, and a first line shorter than 11 characters makes
                    // Parse return null.
                    string name = stringlines[0][SecondColumnPosition..].Trim();

                    // Check if one of the optional parameters follows
                    var findingRoles = false;
                    var findingClients = false;
                    var roles = new List<string>();
                    var clients = new List<string>();
                    // There is no id line, so sections are searched from the second line on. A
                    // "Roles" or "Clients" line holds its first entry, and later lines continue
                    // that section until the other label appears.
                    for (int ind = 1; ind < stringlines.Length; ind++)
                    {
                        // Clients and roles can be empty. The line is then 1 char long '\r' (from a 'CarriageReturn' 0x0D ASCII char).
                        if (stringlines[ind].Length > SecondColumnPosition)
                        {
                            if (stringlines[ind].StartsWith("Roles", StringComparison.Ordinal))
                            {
                                findingRoles = true;
                                findingClients = false;
                            }
                            else if (stringlines[ind].StartsWith("Clients", StringComparison.Ordinal))
                            {
                                findingClients = true;
                                findingRoles = false;
                            }

                            if (findingRoles)
                            {
                                // Role entries end at the first '('. A role line without one
                                // throws, and the whole parse returns null.
                                roles.Add(stringlines[ind].Substring(SecondColumnPosition, stringlines[ind].IndexOf('(', StringComparison.Ordinal) - SecondColumnPosition).Trim());
                            }

                            if (findingClients)
                            {
                                // Client entries take the whole rest of the line, trimmed, with no
                                // cut at '('.
                                clients.Add(stringlines[ind][SecondColumnPosition..].Trim());
                            }
                        }
                    }

                    cs = new GroupSettings(name, roles, clients);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // skip wrong parsed data
                }
            }

            return cs;
        }

        /// <summary>
        /// Returns a string that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Name: {0}, Roles: \"{1}\", Clients: \"{2}\"", Name, string.Join(",", m_roles), string.Join(",", m_clients));
        }
    }
}
