namespace Ixdalin.CalnoTor.Utilities.PlatformProxies
{
    #region Using Directives

    using System;
    using Ixdalin.CalnoTor.Utilities.Json;

    #endregion

    /// <summary>
    /// The themes service proxy class
    /// </summary>
    public class ThemesServiceProxy : BaseServiceProxy
    {
        #region Private fields

        /// <summary>
        /// Base URL of the REST-API
        /// </summary>
        private const string BASE_URL = "/themes/api/v1/";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ThemesServiceProxy"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="authorizationToken">An authorization token.</param>
        public ThemesServiceProxy(ILogging logger, AuthorizationToken authorizationToken)
            : base(logger, authorizationToken)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThemesServiceProxy"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="remoteHost">The remote host.</param>
        /// <param name="authorizationToken">An authorization token.</param>
        public ThemesServiceProxy(ILogging logger, Uri remoteHost, AuthorizationToken authorizationToken)
            : base(logger, remoteHost, authorizationToken)
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the available themes.
        /// </summary>
        /// <returns>A <see cref="ThemeList"/> instance.</returns>
        public ThemeList GetAvailableThemes()
        {
            // Reading and setting themes share the path "/themes/api/v1/themes". Only the base
            // method called differs.
            string url = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", BASE_URL, "themes");
            return ThemeList.Parse(GetRemoteHost(url), Logger);
        }

        /// <summary>
        /// Sets the theme.
        /// </summary>
        /// <param name="themeData">The theme data.</param>
        public void SetTheme(ThemeActivation themeData)
        {
            string url = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", BASE_URL, "themes");
            // themeData is passed on as given, and nothing here checks it for null.
            this.PutJsonRemoteHost(url, themeData);
        }

        #endregion
    }
}
