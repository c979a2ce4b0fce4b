namespace Ixdalin.MosquittoAdmin.Dynsec
{
    using System;

    /// <summary>
    /// base class for ACL settings
    /// </summary>
    public class AclSettings
    {
        /// <summary>
        /// Name
        /// </summary>
        private string m_name;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The Name.
        /// </value>
        public string Name
        {
            get => m_name;
            set => m_name = value;
        }

        /// <summary>
        /// Constructor for derived ACL settings.
        /// </summary>
        /// <param name="name">The name of the ACL settings.</param>
        protected AclSettings(string name)
        {
            // Names that are only whitespace are rejected as well as null or empty ones, so a
            // derived instance never starts with a blank name.
            if (String.IsNullOrWhiteSpace(name))
            {
                // ArgumentNullException is thrown even for a non-null blank string. Callers
                // catching ArgumentException still see it, because it derives from that type.
                throw new ArgumentNullException(nameof(name));
            }

            m_name = name;
        }

        /// <summary>
        /// Defines the AclTypes
        /// </summary>
        [Flags]
        public enum AclType : int
        {
            /// <summary>
            /// Enum Constant
            /// </summary>
            None = 0,

            /// <summary>
            /// Enum Constant
            /// </summary>
            publishClientSend = 1,

            /// <summary>
            /// Enum Constant
            /// </summary>
            publishClientReceive = 2,

            /// <summary>
            /// Enum Constant
            /// </summary>
            subscribeLiteral = 4,

            /// <summary>
            /// Enum Constant
            /// </summary>
            subscribePattern = 8,

            /// <summary>
            /// Enum Constant
            /// </summary>
            unsubscribeLiteral = 16,

            /// <summary>
            /// Enum Constant
            /// </summary>
            unsubscribePattern = 32
        }

        /// <summary>
        /// Defines the RestrictionsTypes
        /// </summary>
        public enum RestrictionsType : int
        {
            /// <summary>
            /// Enum Constant
            /// </summary>
            allow,

            /// <summary>
            /// Enum Constant
            /// </summary>
            deny
        }
    }
}
