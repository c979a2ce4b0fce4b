using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary
{
    /// <summary>
    /// Onvif user information class.
    /// </summary>
    public class OnvifUserCredentials
    {
        private string m_userName;
        private string m_password;
        private string m_nonce;
        private string m_created;

        /// <summary>
        /// Gets user name.
        /// </summary>
        public string UserName
        {
            get { return m_userName; }
        }

        /// <summary>
        /// Gets password.
        /// </summary>
        public string Password
        {
            get { return m_password; }
        }

        /// <summary>
        /// Gets nonce.
        /// </summary>
        public string Nonce
        {
            get { return m_nonce; }
        }

        /// <summary>
        /// Gets the creation time.
        /// </summary>
        public string Created
        {
            get { return m_created; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OnvifUserCredentials"/> class.
        /// </summary>
        /// <param name="userName">An user name.</param>
        /// <param name="password">A password.</param>
        /// <param name="nonce">A nonce.</param>
        /// <param name="created">A time of creation.</param>
        public OnvifUserCredentials(string userName, string password, string nonce, string created)
        {
            // Values are stored as given; Authenticate passes the Base64 digest as password, the
            // Base64 nonce and the Created literal.
            m_userName = userName;
            m_password = password;
            m_nonce = nonce;
            m_created = created;
        }
    }

    /// <summary>
    /// An authentication implemention base on Onvif protocol 2.4.
    /// </summary>
    public static class OnvifAuthentication
    {
        /// <summary>
        /// Random nonce length.
        /// </summary>
        private const int NONCE_LENGTH = 16;

        /// <summary>
        /// Authenticate username and password using time difference between client and server in WS-Security COntext Header.
        /// </summary>
        /// <param name="username">The specified username.</param>
        /// <param name="password">The specified password.</param>
        /// <param name="timeDiff">The specified timeout.</param>
        /// <returns>Onvif User credientials</returns>
        public static OnvifUserCredentials Authenticate(string username, string password, TimeSpan timeDiff)
        {
            // Stays null when password is null, so callers get no credentials rather than an empty
            // digest.
            OnvifUserCredentials securitytoken = null;
            if (password != null)
            {
                // A fresh 16-byte nonce per call, so each request carries a different digest.
                byte[] nonce = RandomNumberGenerator.GetBytes(OnvifAuthentication.NONCE_LENGTH);
                // timeDiff is local time minus camera time; subtracting it stamps Created on the
                // camera's clock, e.g. a camera 90 s behind gets a time 90 s earlier.
                DateTime createtime = DateTime.Now.Subtract(timeDiff);
                // UTC with milliseconds and a trailing Z, always 24 characters in invariant
                // culture.
                string createtimeLiteral = createtime.ToUniversalTime().ToString(@"yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff", CultureInfo.InvariantCulture) + "Z";
                // The digest covers nonce + Created + password, as the WS-Security UsernameToken
                // digest needs; the camera recomputes it from the same three values.
                byte[] hash = OnvifAuthentication.CreateHash(nonce, createtimeLiteral, password);
                if (hash != null)
                {
                    securitytoken = new OnvifUserCredentials(username, Convert.ToBase64String(hash), Convert.ToBase64String(nonce), createtimeLiteral);
                }
            }

            return securitytoken;
        }

        /// <summary>
        /// The raw SHA-1 hash for nonce + createtime + password, all parameters will not be null.
        /// </summary>
        /// <param name="nonce">A nonce.</param>
        /// <param name="createtime">The creation time.</param>
        /// <param name="password">The raw password.</param>
        /// <returns>A hash for Onvif authentication</returns>
        /// <exception cref="ArgumentNullException">Any parameter is null</exception>
        public static byte[] CreateHash(byte[] nonce, string createtime, string password)
        {
            if (nonce == null)
            {
                throw new ArgumentNullException("nonce");
            }

            if (createtime == null)
            {
                throw new ArgumentNullException("createtime");
            }

            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            byte[] hash = null;

            // Nonce bytes first, then UTF-8 of created+password; e.g. 16 nonce bytes, 24 ASCII
            // date characters and an 8-character ASCII password give a 48-byte buffer.
            byte[] buffer = new byte[nonce.Length + Encoding.UTF8.GetByteCount(createtime + password)];
            nonce.CopyTo(buffer, 0);
            Encoding.UTF8.GetBytes(createtime + password).CopyTo(buffer, nonce.Length);

            using (SHA1 sha1 = SHA1.Create())
            {
                hash = sha1.ComputeHash(buffer);
            }

            return hash;
        }
    }
}
