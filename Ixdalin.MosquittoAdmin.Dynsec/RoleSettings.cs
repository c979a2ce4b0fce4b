namespace Ixdalin.MosquittoAdmin.Dynsec
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// class for role ACL settings
    /// </summary>
    public class RoleSettings : AclSettings
    {
        /// <summary>
        /// Defines the SecondColumnPosition position where the value starts in every line of a role settings.
        /// </summary>
        private const int SecondColumnPosition = 10;

        /// <summary>
        /// Defines the ThirdColumnPosition position where the value starts in every line of a role settings.
        /// </summary>
        private const int ThirdColumnPosition = 30;

        /// <summary>
        /// Defines the FourthColumnPosition position where the value starts in every line of a role settings.
        /// </summary>
        private const int FourthColumnPosition = 41;

        /// <summary>
        /// Defines the settings.
        /// </summary>
        private List<RoleSetting> m_settings = new List<RoleSetting>();

        /// <summary>
        /// Gets the Settings.
        /// </summary>
        public IReadOnlyList<RoleSetting> Settings => m_settings;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">name to set</param>
        public RoleSettings(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Process the result of "getRole" command.
        /// </summary>
        /// <param name="rawstring">string with settings for the role</param>
        /// <returns>parsed role settings</returns>
        public static RoleSettings? Parse(string rawstring)
        {
            if (rawstring is null)
            {
                throw new ArgumentNullException(nameof(rawstring));
            }

            RoleSettings? cs = null;
            string[] stringlines = rawstring.Split('\n', StringSplitOptions.None);
            // Split always returns at least one element, so this test always passes. A first line
            // shorter than SecondColumnPosition is what yields null.
            if (stringlines.Length > 0)
            {
                try
                {
                    string name = stringlines[0][SecondColumnPosition..].TrimEnd('\r');

                    // cs exists before the ACL lines are read. A malformed later line ends parsing
                    // but keeps the name and the entries read so far, unlike the client and group
                    // parsers.
                    cs = new RoleSettings(name);

                    // Process ACL settings for Role starting from second line.
                    for (int ind = 1; ind < stringlines.Length; ind++)
                    {
                        // Parse must work for empty settigs with and without the \r string terminator (carriage return 0x0D ASCII char)
                        if ((stringlines[ind].Length > FourthColumnPosition) && Enum.TryParse<AclType>(stringlines[ind].Substring(SecondColumnPosition, 20).Trim(), out var acl) && Enum.TryParse<RestrictionsType>(stringlines[ind].Substring(33, 5).Trim(), out var restrictions))
                        {
                            string subTring = stringlines[ind][FourthColumnPosition..];
                            // A line without '(' throws here and ends parsing.
                            string topicFilter = subTring.Substring(0, subTring.IndexOf('(', StringComparison.Ordinal)).Trim();
                            // Blank filters are skipped because RoleSetting throws
                            // ArgumentNullException for them, and the catch below would not handle
                            // that exception.
                            if (!string.IsNullOrWhiteSpace(topicFilter))
                            {
                                cs.AddItem(acl, restrictions, topicFilter);
                            }
                        }
                    }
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
            return string.Format(CultureInfo.InvariantCulture, "Name: {0}, Settings: \"{1}\"", Name, string.Join(",", m_settings));
        }

        /// <summary>
        /// Defines the RoleSetting.
        /// </summary>
        public class RoleSetting
        {
            /// <summary>
            /// Defines the m_acl
            /// </summary>
            private AclType m_acl;

            /// <summary>
            /// Defines the m_restrictions
            /// </summary>
            private RestrictionsType m_restrictions;

            /// <summary>
            /// Defines the m_topicFilter
            /// </summary>
            private string m_topicFilter;

            /// <summary>
            /// Gets the Acl
            /// </summary>
            public AclType Acl => m_acl;

            /// <summary>
            /// Gets the Restrictions
            /// </summary>
            public RestrictionsType Restrictions => m_restrictions;

            /// <summary>
            /// Gets the TopicFilter
            /// </summary>
            public string TopicFilter => m_topicFilter;

            /// <summary>
            /// Initializes a new instance of the <see cref="RoleSetting"/> class.
            /// </summary>
            /// <param name="acl">acl to set.</param>
            /// <param name="restrictions">restrictions to set.</param>
            /// <param name="topicFilter">topic filter to set.</param>
            public RoleSetting(AclType acl, RestrictionsType restrictions, string topicFilter)
            {
                // Whitespace-only filters are rejected too, with ArgumentNullException rather than
                // ArgumentException.
                if (String.IsNullOrWhiteSpace(topicFilter))
                {
                    throw new ArgumentNullException(nameof(topicFilter));
                }

                m_acl = acl;
                m_restrictions = restrictions;
                m_topicFilter = topicFilter;
            }

            /// <summary>
            /// Returns a string that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="string" /> that represents this instance.
            /// </returns>
            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "AclType: {0}, Restrictions: {1}, TopicFilter: \"{2}\"", Acl, Restrictions, TopicFilter);
            }
        }

        /// <summary>
        /// Adds an item to the setting
        /// </summary>
        /// <param name="aclType">ACL type</param>
        /// <param name="restrictionsType">Restriction type</param>
        /// <param name="topicFilter">Topic filter</param>
        public void AddItem(AclType aclType, RestrictionsType restrictionsType, string topicFilter)
        {
            // Checked here as well, so AddItem fails before anything is added to m_settings.
            if (String.IsNullOrWhiteSpace(topicFilter))
            {
                throw new ArgumentNullException(nameof(topicFilter));
            }

            m_settings.Add(new RoleSetting(aclType, restrictionsType, topicFilter));
        }
    }
}
