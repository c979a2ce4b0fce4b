namespace Ixdalin.CalnoTor.Utilities.Json
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    #endregion

    /// <summary>
    /// This class represents the authorization settings
    /// </summary>
    public class Authorizations
    {
        /// <summary>
        /// Gets or sets a value indicating whether /platform and /store are accsessible
        /// </summary>
        public bool loggedIn { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the app can be accessed
        /// </summary>
        public bool canAccessApp { get; set; }

        /// <summary>
        /// Gets the page authorizations
        /// </summary>
        public IList<PageAuthorization> pageAuthorizations { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Authorizations"/> class.
        /// </summary>
        public Authorizations()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Authorizations"/> class.
        /// </summary>
        /// <param name="loggedIn">if set to <c>true</c> if the user is logged in.</param>
        /// <param name="canAccessApp">if set to <c>true</c> if the app can be accessed.</param>
        /// <param name="pageAuthorizations">The page authorizations.</param>
        [JsonConstructor]
        public Authorizations(bool loggedIn, bool canAccessApp, IList<PageAuthorization> pageAuthorizations)
        {
            // System.Text.Json binds JSON members to these parameters by name, so renaming a
            // parameter breaks deserialization of that value.
            this.loggedIn = loggedIn;
            this.canAccessApp = canAccessApp;
            // The list is stored as given, not copied. pageAuthorizations has no setter, so only
            // this constructor sets it, and the parameterless constructor leaves it null.
            this.pageAuthorizations = pageAuthorizations;
        }
    }
}
