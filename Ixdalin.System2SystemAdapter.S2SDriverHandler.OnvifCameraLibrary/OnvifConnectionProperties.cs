using System;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary
{
    /// <summary>
    /// The url, username and password of an ONVIF device. Two are equal when all three are equal.
    /// </summary>
    public class OnvifConnectionProperties : IEquatable<OnvifConnectionProperties>
    {
        private readonly Uri m_connectionUrl;
        private readonly string m_username;
        private readonly string m_password;

        /// <summary>
        /// Gets the url of the device service.
        /// </summary>
        public Uri ConnectionUrl
        {
            get { return m_connectionUrl; }
        }

        /// <summary>
        /// Gets the user name.
        /// </summary>
        public string Username
        {
            get { return m_username; }
        }

        /// <summary>
        /// Gets the password.
        /// </summary>
        public string Password
        {
            get { return m_password; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OnvifConnectionProperties"/> class.
        /// </summary>
        /// <param name="connectionUrl">The url of the device service.</param>
        /// <param name="username">The user name.</param>
        /// <param name="password">The password.</param>
        public OnvifConnectionProperties(Uri connectionUrl, string username, string password)
        {
            // Only the url is required. The username and password may be null, which Equals and
            // GetHashCode both accept.
            m_connectionUrl = connectionUrl ?? throw new ArgumentNullException(nameof(connectionUrl));
            m_username = username;
            m_password = password;
        }

        /// <inheritdoc/>
        public bool Equals(OnvifConnectionProperties other)
        {
            // Username and password are compared ordinally, so names that differ only in case are
            // different connections. Two null usernames or passwords count as equal.
            return other is not null &&
                m_connectionUrl.Equals(other.m_connectionUrl) &&
                string.Equals(m_username, other.m_username, StringComparison.Ordinal) &&
                string.Equals(m_password, other.m_password, StringComparison.Ordinal);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            // An object of any other type becomes null here, so the result is false.
            return Equals(obj as OnvifConnectionProperties);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Hashes the same three fields Equals compares, so equal instances give equal hashes.
            return HashCode.Combine(m_connectionUrl, m_username, m_password);
        }
    }
}
