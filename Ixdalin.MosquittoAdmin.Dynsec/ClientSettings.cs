namespace Ixdalin.MosquittoAdmin.Dynsec
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// class for ACL client settings
    /// </summary>
    public class ClientSettings : AclSettings
    {
        /// <summary>
        /// Defines the SecondColumnPosition position where the value starts in every line of a client settings.
        /// </summary>
        private const int SecondColumnPosition = 10;

        /// <summary>
        /// Defines the client id
        /// </summary>
        private readonly string m_clientId;

        /// <summary>
        /// Defines the disabled flag
        /// </summary>
        private readonly bool m_disabled;

        /// <summary>
        /// Defines the roles
        /// </summary>
        private readonly List<string> m_roles;

        /// <summary>
        /// Defines the groups
        /// </summary>
        private readonly List<string> m_groups;

        /// <summary>
        /// client id
        /// </summary>
        public string ClientId => m_clientId;

        /// <summary>
        /// disabled flag
        /// </summary>
        public bool Disabled => m_disabled;

        /// <summary>
        /// Roles list
        /// </summary>
        public IReadOnlyList<string> Roles => m_roles;

        /// <summary>
        /// Groups list
        /// </summary>
        public IReadOnlyList<string> Groups => m_groups;

        /// <summary>
        /// Process the result of "getClient" command. The result must contain at least 2 lines. The first line contains the name of the client, the second line the client id. The rest of the lines are optional and can be empty.
        /// </summary>
        /// <param name="rawstring">string to parse</param>
        /// <returns>parsed client settings</returns>
        public static ClientSettings? Parse(string rawstring)
        {
            if (rawstring is null)
            {
                throw new ArgumentNullException(nameof(rawstring));
            }

            ClientSettings? cs = null;
            // Lines are split on '\n' only, so each value may still end in '\r'. Each value is
            // then trimmed or skipped accordingly.
            string[] stringlines = rawstring.Split('\n', StringSplitOptions.None);
            if (stringlines.Length > 1)
            {
                try
                {
                    // If the first line is shorter than SecondColumnPosition, this throws
                    // ArgumentOutOfRangeException and Parse returns null. A line of exactly 10
                    // characters gives an empty name.
                    string name = stringlines[0][SecondColumnPosition..].TrimEnd('\r');

                    // client id may be empty so make sure there is string that can be stored, don't trim less than available.
                    string clientId = string.Empty;
                    if (stringlines[1].Length > SecondColumnPosition)
                    {
                        clientId = stringlines[1][SecondColumnPosition..].TrimEnd('\r');
                    }

                    // Disabled with default false
                    List<string> roles = new List<string>();
                    List<string> groups = new List<string>();
                    var disabled = false;

                    // Check if one of the optional parameters follows
                    if (stringlines.Length > 2)
                    {
                        var offsetNextLines = 2;
                        // Only the third line is checked for the disabled flag. A value that does
                        // not parse leaves disabled false.
                        if (stringlines[2].StartsWith("Disabled", StringComparison.Ordinal))
                        {
                            string subTring = stringlines[2][SecondColumnPosition..];
                            _ = Boolean.TryParse(subTring, out disabled);

                            offsetNextLines += 1;
                        }

                        bool findingRoles = false;
                        bool findingGroups = false;
                        // A "Roles" or "Groups" line opens a section and also holds that section's
                        // first entry. Following lines stay in the section until the other label
                        // appears. Lines of 10 characters or less, such as a bare '\r', are
                        // skipped without closing the section.
                        for (int ind = offsetNextLines; ind < stringlines.Length; ind++)
                        {
                            // Groups and roles can be empty.
                            if (stringlines[ind].Length > SecondColumnPosition)
                            {
                                if (stringlines[ind].StartsWith("Roles", StringComparison.Ordinal))
                                {
                                    findingRoles = true;
                                    findingGroups = false;
                                }
                                else if (stringlines[ind].StartsWith("Groups", StringComparison.Ordinal))
                                {
                                    findingGroups = true;
                                    findingRoles = false;
                                }

                                if (findingRoles)
                                {
                                    // An entry is the text from column 10 up to the first '(',
                                    // trimmed. For a value part reading "r1 (x)" this gives "r1".
                                    // A line without '(' gives a negative length and throws, and
                                    // the whole parse then returns null.
                                    roles.Add(stringlines[ind].Substring(SecondColumnPosition, stringlines[ind].IndexOf('(', StringComparison.Ordinal) - SecondColumnPosition).Trim());
                                }

                                if (findingGroups)
                                {
                                    groups.Add(stringlines[ind].Substring(SecondColumnPosition, stringlines[ind].IndexOf('(', StringComparison.Ordinal) - SecondColumnPosition).Trim());
                                }
                            }
                        }
                    }

                    cs = new ClientSettings(name, clientId, disabled, roles, groups);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // skip wrong parsed data
                }
            }

            return cs;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">The name of the ACL settings.</param>
        /// <param name="clientId">The client id.</param>
        /// <param name="disabled">The disabled status.</param>
        /// <param name="roles">The roles ACL settings.</param>
        /// <param name="groups">The groups ACL settings.</param>
        public ClientSettings(string name, string clientId, bool disabled, List<string> roles, List<string> groups)
            : base(name)
        {
            m_clientId = clientId ?? throw new ArgumentNullException(nameof(clientId));

            m_disabled = disabled;
            m_roles = roles ?? throw new ArgumentNullException(nameof(roles)); // an empty list is allowed, a null not
            m_groups = groups ?? throw new ArgumentNullException(nameof(groups));
        }

        /// <summary>
        /// Returns a string that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Name: {0}, Id: {1}, {2}, Roles: \"{3}\", Groups: \"{4}\"", Name, m_clientId, m_disabled ? "disabled" : "enabled", string.Join(",", m_roles), string.Join(",", m_groups));
        }
    }
}
